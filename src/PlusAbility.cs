/*
 * Gives every fighter a per-frame controller that rewrites its movement and punch multipliers from
 * its style, reads the extra-jump and Super inputs, and runs the chosen Super. Supers act through
 * three shared paths. Boost forces body velocity during FixedUpdate. PlusBlast.Hit applies area
 * knockback and damage. PlusBolt carries a projectile that calls PlusBlast.Hit when it pops.
 * Shield, freeze and cooldown are kept as Time.time deadlines that other fighters and the damage
 * hook read, and a Harmony prefix on HealthHandler.TakeDamage blocks damage while shielded and
 * scales it by style armour and hit values.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using InControl;
using UnityEngine;

namespace StickFightPlus
{
    /// <summary>One instance per fighter: style passives, the extra-jump/Super input, and their animations.</summary>
    public sealed class PlusAbility : MonoBehaviour
    {
        /// <summary>
        /// Style and Super are indices passed to PlusStyles.Style and PlusStyles.Super; a Super of
        /// 0 turns the Super input off entirely.
        /// </summary>
        public int Style, Super;
        /// <summary>
        /// Each is an absolute Time.time deadline: shield and freeze are active while Time.time is
        /// below them, and a Super can fire once Time.time reaches Ready.
        /// </summary>
        public float ShieldUntil, FrozenUntil, Ready;

        Controller me;
        CharacterInformation info;
        Fighting fighting;
        Movement move;
        Transform torso, head, aim;
        Rigidbody[] rigs;
        /// <summary>
        /// baseForce starts at -1 as a marker that the unmodified multipliers have not been
        /// captured yet.
        /// </summary>
        float baseForce = -1f, baseJump, basePunch;
        float[] baseRigForce;
        /// <summary>
        /// Refilled to the style's AirJumps on every grounded frame and spent one per mid-air jump.
        /// </summary>
        int airJumpsLeft;
        /// <summary>
        /// Next Time.time at which a bot may consider using its Super.
        /// </summary>
        float botNext;
        /// <summary>
        /// Layer for spawned effects, taken from the head when there is one.
        /// </summary>
        int layer;
        bool slamming;
        float slamStart;
        Vector3 boost;
        float boostUntil;
        /// <summary>
        /// Filled lazily by Boost with every child rigidbody except those under a weapon; null
        /// until the first boost.
        /// </summary>
        Rigidbody[] body;
        GameObject shieldGo, iceGo;
        Material shieldMat, iceMat, fxMat;
        /// <summary>
        /// Counts Super uses by AI fighters across all instances.
        /// </summary>
        internal static int BotUses;

        void Start()
        {
            me = GetComponent<Controller>();
            info = GetComponent<CharacterInformation>();
            fighting = GetComponent<Fighting>();
            move = GetComponent<Movement>();
            var t = GetComponentInChildren<Torso>();
            if (t) torso = t.transform;
            var h = GetComponentInChildren<Head>();
            if (h) head = h.transform;
            var a = GetComponentInChildren<AimTarget>();
            if (a) aim = a.transform;
            layer = head ? head.gameObject.layer : gameObject.layer;
            // Prefers the Movement component's own private rigidbody list, so air jumps and
            // freezing touch the bodies it drives; falls back to all child rigidbodies.
            rigs = move ? Traverse.Create(move).Field("rigidbodies").GetValue<Rigidbody[]>() : null;
            if (rigs == null || rigs.Length == 0) rigs = GetComponentsInChildren<Rigidbody>();
            // The first bot Super waits 3 to 6 seconds.
            botNext = Time.time + UnityEngine.Random.Range(3f, 6f);
            var sk = info ? info.myMaterial : null;
            // The shield and ice materials are tinted copies of the skin material, while fxMat is
            // the skin material itself; only the copies are destroyed in OnDestroy.
            shieldMat = PlusDraw.Copy(sk, new Color(0.45f, 0.65f, 1f));
            iceMat = PlusDraw.Copy(sk, new Color(0.7f, 0.95f, 1f));
            fxMat = sk;
        }

        void OnDestroy()
        {
            if (shieldGo) Destroy(shieldGo);
            if (iceGo) Destroy(iceGo);
            if (shieldMat) Destroy(shieldMat);
            if (iceMat) Destroy(iceMat);
        }

        void ApplyStyle()
        {
            if (!move || !fighting) return;
            // Captured once, so the style is always applied to the original values rather than
            // compounding every frame.
            if (baseForce < 0f)
            {
                baseForce = move.forceMultiplier;
                baseJump = move.jumpForceMultiplier;
                basePunch = fighting.punchForce;
                baseRigForce = new float[move.rigsToMove != null ? move.rigsToMove.Length : 0];
                for (int i = 0; i < baseRigForce.Length; i++) baseRigForce[i] = move.rigsToMove[i].forceMultiplier;
            }
            StyleDef s = PlusStyles.Style(Style);
            // Freeze cuts movement to a quarter and jump to half; for example a base force of 10
            // with style speed 1.2 gives 12 normally and 3 while frozen.
            float freeze = Time.time < FrozenUntil ? 0.25f : 1f;
            move.forceMultiplier = baseForce * s.Speed * freeze;
            move.jumpForceMultiplier = baseJump * s.Jump * (freeze < 1f ? 0.5f : 1f);
            fighting.punchForce = basePunch * s.Punch;
            // Per-limb force multipliers get the same speed and freeze scaling as the whole body.
            for (int i = 0; i < baseRigForce.Length && i < move.rigsToMove.Length; i++) move.rigsToMove[i].forceMultiplier = baseRigForce[i] * s.Speed * freeze;
        }

        /// <summary>
        /// True only for a player-controlled fighter with an action set, so bots never read the
        /// keyboard or pad.
        /// </summary>
        bool Human { get { return me && !me.isAI && me.HasControl && me.PlayerActions != null; } }

        void Update()
        {
            if (!me || !info) return;
            // Style and visuals run before the death and menu checks, so they keep updating for
            // dead fighters and in menus.
            ApplyStyle();
            Visuals();
            // Dying cancels a pending slam so its blast doesn't fire later.
            if (info.isDead) { slamming = false; return; }
            if (!GameManager.inFight && !GameManager.stillInMenu) return;
            if (PauseManager.isPaused || ChatManager.isTyping) return;
            StyleDef s = PlusStyles.Style(Style);

            if (info.isGrounded) airJumpsLeft = s.AirJumps;
            // The 0.12 second wait after leaving the ground keeps the press that made the ordinary
            // jump from also spending an air jump.
            if (Human && s.AirJumps > 0 && !info.isGrounded && info.sinceGrounded > 0.12f && airJumpsLeft > 0 && me.PlayerActions.JumpWasPressed)
            {
                airJumpsLeft--;
                foreach (Rigidbody r in rigs)
                    if (r)
                    {
                        // Vertical velocity is zeroed first so the jump height doesn't depend on
                        // how fast the fighter was falling; the impulse uses the already
                        // style-scaled jump multiplier.
                        r.velocity = new Vector3(r.velocity.x, 0f, r.velocity.z);
                        r.AddForce(Vector3.up * move.jumpForceMultiplier * 1.05f, ForceMode.VelocityChange);
                    }
                Flash("ringburst", Pos(), 0.3f, 1.4f, 0.2f, Color.white);
            }

            if (slamming)
            {
                // The slam ends on landing, but not within 0.08 seconds of starting so the fighter
                // can leave the ground first, or after 0.9 seconds, which matches the boost
                // length.
                if ((info.isGrounded && Time.time - slamStart > 0.08f) || Time.time - slamStart > 0.9f)
                {
                    slamming = false;
                    // Clearing boostUntil stops FixedUpdate from forcing downward velocity after
                    // impact.
                    boostUntil = 0f;
                    SlamBoom();
                }
            }

            if (Super == 0) return;
            bool pressed = false;
            if (Human)
            {
                // Keyboard players use E or Q; pads use the right bumper or Action2.
                if (me.PlayerActions.InputType == InputType.Keyboard)
                    pressed = Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.Q);
                else
                {
                    InputDevice d = me.PlayerActions.Device;
                    if (d != null) pressed = d.RightBumper.WasPressed || d.Action2.WasPressed;
                }
            }
            else if (me.isAI && GameManager.inFight && Time.time > botNext)
            {
                // Bots roll again every 6 to 12 seconds and only fire when an enemy torso is
                // within 12 units; the roll is spent even when nobody is near.
                botNext = Time.time + UnityEngine.Random.Range(6f, 12f);
                pressed = Nearest(12f) != null;
            }
            // Ready gates every input, human or bot, on the cooldown.
            if (pressed && Time.time >= Ready) Use();
        }

        Vector3 Pos() { return torso ? torso.position : transform.position; }
        /// <summary>
        /// -1 only when the aim target points along negative z, otherwise 1.
        /// </summary>
        float Facing() { return aim && aim.forward.z < 0f ? -1f : 1f; }

        /// <summary>
        /// Builds a unit direction in the Y-Z plane: the aim target's forward for players, or the
        /// line to the nearest enemy within 30 units for bots, falling back to plain facing when
        /// the result is nearly zero.
        /// </summary>
        Vector3 AimDir()
        {
            Vector3 d = aim ? aim.forward : Vector3.forward * Facing();
            // x is dropped so aim and hits stay in the Y-Z plane the fighters act in.
            d.x = 0f;
            if (me.isAI)
            {
                Transform e = Nearest(30f);
                if (e) { d = e.position - Pos(); d.x = 0f; }
            }
            return d.sqrMagnitude < 0.0001f ? Vector3.forward * Facing() : d.normalized;
        }

        internal void Use()
        {
            if (me.isAI) BotUses++;
            SuperDef sd = PlusStyles.Super(Super);
            // The cooldown starts before the effect runs, so every branch inherits it unless it
            // overrides Ready.
            Ready = Time.time + sd.Cooldown;
            Vector3 d = AimDir();
            if (me.isAI && !me.HasControl) Traverse.Create(me).Field("mHasControl").SetValue(true);
            switch (Super)
            {
                case 1: // dash
                    // The dash is horizontal only: it takes the aim's z sign when the aim clearly
                    // points left or right, else the facing.
                    float zz = Mathf.Abs(d.z) > 0.1f ? Mathf.Sign(d.z) : Facing();
                    d = new Vector3(0f, 0f, zz);
                    Boost(new Vector3(0f, 4f, zz * 42f), 0.25f);
                    Flash("ringburst", Pos(), 0.4f, 2.4f, 0.25f, sd.Col);
                    // The dash blast is deferred 0.2 seconds so FixedUpdate strikes after the
                    // fighter has moved, as a 100 degree cone along the dash.
                    dashHitAt = Time.time + 0.2f; dashDir = d;
                    break;
                case 2: // skyrocket
                    Boost(new Vector3(0f, 50f, 0f), 0.2f);
                    Flash("ringburst", Pos() - Vector3.up, 0.5f, 3f, 0.3f, sd.Col);
                    break;
                case 3: // shield
                    ShieldUntil = Time.time + 2.5f;
                    Flash("ringburst", Pos(), 0.5f, 2.5f, 0.25f, sd.Col);
                    break;
                case 4: // slam
                    // Slamming from the ground explodes at once; in the air the fighter is driven
                    // down at 60 until Update sees the landing.
                    if (info.isGrounded) SlamBoom();
                    else
                    {
                        slamming = true;
                        slamStart = Time.time;
                        Boost(new Vector3(0f, -60f, 0f), 0.9f);
                    }
                    break;
                case 5: // blink
                    {
                        float range = 8f;
                        RaycastHit wall;
                        // The single raycast only decides whether a full scan is needed; the scan
                        // then shortens range to the nearest solid hit that isn't part of this
                        // fighter.
                        if (Physics.Raycast(Pos(), d, out wall, range))
                            foreach (RaycastHit hh in Physics.RaycastAll(Pos(), d, range))
                                if (!hh.collider.isTrigger && hh.transform.root != transform.root && hh.distance < range) range = hh.distance;
                        // 0.8 units are kept back from the obstacle; for example a wall 5 units
                        // away gives a 4.2 unit blink, and a wall closer than 0.8 gives no move.
                        range = Mathf.Max(0f, range - 0.8f);
                        Flash("spark", Pos(), 0.5f, 2.2f, 0.25f, sd.Col);
                        Vector3 off = d * range;
                        // Every rigidbody, weapons included, is moved by both its physics position
                        // and its transform so the whole body arrives together, and its velocity
                        // is cut to 30 percent.
                        foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>())
                            if (r) { r.position += off; r.transform.position += off; r.velocity *= 0.3f; }
                        Flash("spark", Pos(), 0.5f, 2.2f, 0.25f, sd.Col);
                        break;
                    }
                case 6: // ember
                    // The ember spawns 1.3 units ahead along the aim as projectile kind 0.
                    PlusBolt.Fire(me, Pos() + d * 1.3f, d, 0, layer, fxMat);
                    break;
                case 7: // frost
                    Flash("spark", Pos(), 1f, 7f, 0.4f, sd.Col);
                    // Only enemies carrying a PlusAbility can be frozen; others in range are
                    // skipped.
                    foreach (Controller o in Enemies(7f)) { PlusAbility pa = o.GetComponent<PlusAbility>(); if (pa) pa.Freeze(2.5f); }
                    break;
                case 8: // bolt
                    Transform tg = Nearest(25f);
                    if (tg)
                    {
                        Flash("bolt", tg.position + Vector3.up * 2f, 1.5f, 4f, 0.35f, sd.Col);
                        PlusBlast.Hit(me, tg.position, Vector3.up, 2f, 40f, 30f, 360f);
                    }
                    else Ready = Time.time + 0.5f;
                    break;
            }
            Shake(d * 0.4f);
        }

        /// <summary>
        /// Stores a target velocity for FixedUpdate to hold for secs seconds; the rigidbody list
        /// skips anything with a Weapons or Weapon component on itself or a parent, so held weapons
        /// aren't flung.
        /// </summary>
        void Boost(Vector3 v, float secs)
        {
            if (body == null)
            {
                var list = new List<Rigidbody>();
                foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>(true))
                {
                    bool skip = false;
                    for (Transform t = r.transform; t; t = t.parent)
                        if (t.GetComponent<Weapons>() || t.GetComponent<Weapon>()) skip = true;
                    if (!skip) list.Add(r);
                }
                body = list.ToArray();
            }
            boost = v;
            boostUntil = Time.time + secs;
        }

        /// <summary>
        /// Runs the deferred dash hit, then re-applies the boost on every physics step until it
        /// expires.
        /// </summary>
        void FixedUpdate()
        {
            if (dashHitAt > 0f && Time.time > dashHitAt)
            {
                dashHitAt = 0f;
                PlusBlast.Hit(me, Pos() + dashDir * 1.2f, dashDir, 2.6f, 25f, 45f, 100f);
            }
            if (Time.time >= boostUntil || body == null || (info && info.isDead)) return;
            foreach (Rigidbody r in body)
            {
                if (!r || r.isKinematic) continue;
                Vector3 v = r.velocity;
                // Only nonzero boost components are forced, so a straight-up boost keeps the
                // existing sideways speed and the dash keeps some vertical freedom only when its y
                // is zero.
                r.velocity = new Vector3(v.x, boost.y != 0f ? boost.y : v.y, boost.z != 0f ? boost.z : v.z);
            }
        }

        float dashHitAt;
        Vector3 dashDir;

        /// <summary>
        /// Radial blast of radius 5.5 around the torso, dealing 35 damage with force 55, plus a
        /// downward screen shake.
        /// </summary>
        void SlamBoom()
        {
            Flash("ringburst", Pos(), 1f, 8f, 0.35f, PlusStyles.Supers[4].Col);
            PlusBlast.Hit(me, Pos(), Vector3.up, 5.5f, 35f, 55f, 360f);
            Shake(Vector3.down * 0.9f);
        }

        void Push(Vector3 v, bool reset)
        {
            foreach (Rigidbody r in rigs)
            {
                if (!r) continue;
                if (reset) r.velocity = new Vector3(r.velocity.x, v.y != 0f ? 0f : r.velocity.y, v.z != 0f ? 0f : r.velocity.z);
                r.AddForce(v, ForceMode.VelocityChange);
            }
        }

        public void Freeze(float secs)
        {
            // Max keeps a shorter freeze from cutting a longer one short; velocity is still cut to
            // 20 percent on every call.
            FrozenUntil = Mathf.Max(FrozenUntil, Time.time + secs);
            foreach (Rigidbody r in rigs) if (r) r.velocity *= 0.2f;
        }

        /// <summary>
        /// Lists living fighters other than this one whose torso is strictly within range, compared
        /// by squared distance so no square root is needed.
        /// </summary>
        List<Controller> Enemies(float range)
        {
            var list = new List<Controller>();
            ControllerHandler h = ControllerHandler.Instance;
            if (!h || h.players == null) return list;
            foreach (Controller o in h.players)
            {
                if (!o || o == me) continue;
                CharacterInformation ci = o.GetComponent<CharacterInformation>();
                if (!ci || ci.isDead) continue;
                Torso t = o.GetComponentInChildren<Torso>();
                if (!t || (t.transform.position - Pos()).sqrMagnitude >= range * range) continue;
                list.Add(o);
            }
            return list;
        }

        Transform Nearest(float range)
        {
            Transform best = null;
            // Starting at range squared means only torsos inside range can be chosen; the result
            // is null when none is.
            float bd = range * range;
            foreach (Controller o in Enemies(range))
            {
                Torso t = o.GetComponentInChildren<Torso>();
                if (!t) continue;
                float d = (t.transform.position - Pos()).sqrMagnitude;
                if (d < bd) { bd = d; best = t.transform; }
            }
            return best;
        }

        void Visuals()
        {
            bool shielded = Time.time < ShieldUntil && !info.isDead;
            bool frozen = Time.time < FrozenUntil && !info.isDead;
            // The shield halo spins at 90 degrees per second; the ice marker doesn't spin.
            Hold(ref shieldGo, "halo", shieldMat, shielded, 1.9f, Time.time * 90f);
            Hold(ref iceGo, "spark", iceMat, frozen, 1.6f, 0f);
        }

        /// <summary>
        /// Creates the marker on first need and hides it rather than destroying it when off. Each
        /// frame it is placed 0.15 units off the torso in x, faced along negative x with the given
        /// spin, and pulsed in scale by 8 percent.
        /// </summary>
        void Hold(ref GameObject go, string shape, Material mat, bool on, float size, float spin)
        {
            if (!on)
            {
                if (go && go.activeSelf) go.SetActive(false);
                return;
            }
            if (!go) go = PlusDraw.Piece(shape, mat, layer);
            if (!go.activeSelf) go.SetActive(true);
            Vector3 p = Pos();
            p.x -= 0.15f;
            go.transform.position = p;
            go.transform.rotation = Quaternion.LookRotation(-Vector3.right, Vector3.up) * Quaternion.Euler(0f, 0f, spin);
            float s = size * (1f + 0.08f * Mathf.Sin(Time.time * 10f));
            go.transform.localScale = new Vector3(s, s, s);
        }

        void Flash(string shape, Vector3 at, float from, float to, float life, Color c)
        {
            // Each flash gets its own tinted copy of the skin material.
            PlusFlash.Spawn(shape, at, Vector3.up, from, to, life, PlusDraw.Copy(fxMat, c), layer);
        }

        static void Shake(Vector3 v) { if (ScreenshakeHandler.Instance) ScreenshakeHandler.Instance.AddShake(v); }

        // ---- damage hooks ----------------------------------------------------------------

        [HarmonyPatch(typeof(HealthHandler), "TakeDamage", typeof(float), typeof(Controller), typeof(DamageType), typeof(bool), typeof(Vector3), typeof(Vector3))]
        internal static class DamagePatch
        {
            /// <summary>
            /// Returning false skips the original TakeDamage, so a shielded fighter takes no damage
            /// of any kind. Otherwise the victim's style Armour scales every hit, while the
            /// attacker's style Hit scales only Default damage, so Super blasts, which use
            /// Unclipable, aren't raised by Hit; for example Default damage 20 with Armour 0.8 and
            /// Hit 1.5 lands as 24.
            /// </summary>
            static bool Prefix(HealthHandler __instance, ref float damage, Controller damager, DamageType dmgType)
            {
                PlusAbility me = __instance.GetComponent<PlusAbility>();
                if (me)
                {
                    if (Time.time < me.ShieldUntil) return false;
                    damage *= PlusStyles.Style(me.Style).Armour;
                }
                if (damager && dmgType == DamageType.Default)
                {
                    PlusAbility attacker = damager.GetComponent<PlusAbility>();
                    if (attacker) damage *= PlusStyles.Style(attacker.Style).Hit;
                }
                return true;
            }
        }
    }

    /// <summary>Knockback AoE shared by the supers and the projectiles.</summary>
    internal static class PlusBlast
    {
        /// <summary>
        /// Pushes every non-trigger body part of other fighters inside range and damages each
        /// fighter once, returning how many fighters were hit. An angle below 360 makes a cone
        /// around dir with half that angle on each side, so the dash's 100 covers 50 degrees either
        /// way; 360 is radial.
        /// </summary>
        public static int Hit(Controller owner, Vector3 at, Vector3 dir, float range, float damage, float force, float angle)
        {
            var done = new List<Transform>();
            foreach (Collider c in Physics.OverlapSphere(at, range))
            {
                if (!c || c.isTrigger) continue;
                BodyPart p = c.GetComponent<BodyPart>();
                if (!p || (owner && p.transform.root == owner.transform.root)) continue;
                Vector3 to = c.transform.position - at;
                to.x = 0f;
                // Parts almost at the centre skip the cone test, so a point-blank target is always
                // included.
                if (angle < 360f && to.sqrMagnitude > 0.0004f && Vector3.Angle(dir, to) > angle * 0.5f) continue;
                // Radial hits push outward from the centre, or straight up when dead centre; cone
                // hits push along dir.
                Vector3 v = angle >= 360f ? (to.sqrMagnitude > 0.0004f ? to.normalized : Vector3.up) : dir;
                Rigidbody r = c.attachedRigidbody;
                // Every part gets the push plus an upward lift of 30 percent of the force, even
                // after its fighter has already been damaged.
                if (r && !r.isKinematic) r.AddForce(v * force + Vector3.up * (force * 0.3f), ForceMode.VelocityChange);
                Transform fighter = p.transform.root;
                // done is keyed by root transform, so several overlapping limbs deal damage only
                // once.
                if (done.Contains(fighter)) continue;
                done.Add(fighter);
                if (damage > 0f) p.TakeDamageWithParticle(damage, c.transform.position, v, owner, DamageType.Unclipable);
            }
            return done.Count;
        }
    }

    /// <summary>Straight-line projectile fired by a Super.</summary>
    public sealed class PlusBolt : MonoBehaviour
    {
        /// <summary>
        /// Default speed and lifetime, overridden for kinds 2 and 3 in Fire.
        /// </summary>
        float speed = 22f, life = 1.6f;
        Controller owner;
        Vector3 dir;
        float t;
        int kind;
        Material mat;
        int layer;
        /// <summary>
        /// kind indexes both Cols and Shapes, so the two arrays must keep the same length and
        /// order.
        /// </summary>
        static readonly Color[] Cols = { new Color(1f, 0.45f, 0.1f), new Color(0.6f, 0.95f, 1f), new Color(1f, 0.95f, 0.3f), new Color(0.85f, 1f, 0.9f) };
        static readonly string[] Shapes = { "flame", "spark", "bolt", "ringburst" };

        public static void Fire(Controller owner, Vector3 at, Vector3 dir, int kind, int layer, Material baseMat)
        {
            // Each projectile owns its tinted material copy and destroys it in Pop.
            Material m = PlusDraw.Copy(baseMat, Cols[kind]);
            GameObject go = PlusDraw.Piece(Shapes[kind], m, layer);
            // The start point is pinned just off the owner's torso in x, so the projectile travels
            // in the fighter's plane.
            at.x = owner ? owner.GetComponentInChildren<Torso>().transform.position.x - 0.12f : at.x;
            go.transform.position = at;
            PlusBolt b = go.AddComponent<PlusBolt>();
            b.owner = owner;
            b.dir = dir;
            b.kind = kind;
            b.mat = m;
            b.layer = layer;
            if (kind == 3) { b.speed = 26f; b.life = 0.9f; }
            if (kind == 2) b.speed = 34f;
        }

        void Update()
        {
            t += Time.deltaTime;
            float step = speed * Time.deltaTime;
            Vector3 from = transform.position;
            // Don't fly through walls.
            foreach (RaycastHit h in Physics.RaycastAll(from, dir, step))
                if (!h.collider.isTrigger && !h.collider.GetComponent<BodyPart>() && !h.collider.GetComponentInParent<Controller>()) { Pop(h.point); return; }
            transform.position = from + dir * step;
            // Angle of travel in the Y-Z plane, used to point kind 0 along its path; other kinds
            // spin at 600 degrees per second, and kind 3 grows by 2 per second from 1.2.
            float ang = Mathf.Atan2(dir.y, dir.z) * Mathf.Rad2Deg;
            float s = kind == 3 ? 1.2f + t * 2f : 1.1f;
            transform.rotation = Quaternion.LookRotation(-Vector3.right, Vector3.up) * Quaternion.Euler(0f, 0f, kind == 0 ? ang - 90f : t * 600f);
            transform.localScale = new Vector3(s, s, s);
            // Any body part of another fighter within 0.7 units, or 1.2 for kind 3, pops the
            // projectile where it is.
            foreach (Collider c in Physics.OverlapSphere(transform.position, kind == 3 ? 1.2f : 0.7f))
            {
                BodyPart p = c.GetComponent<BodyPart>();
                if (p && (!owner || p.transform.root != owner.transform.root)) { Pop(transform.position); return; }
            }
            // A projectile that hits nothing still explodes at the end of its life.
            if (t > life) Pop(transform.position);
        }

        void Pop(Vector3 at)
        {
            switch (kind)
            {
                case 0:
                    PlusBlast.Hit(owner, at, dir, 2.4f, 38f, 40f, 360f);
                    break;
                case 1:
                    // Kind 1 adds a 2 second freeze on every PlusAbility within 2.2 units except
                    // the owner's, on top of a small blast.
                    PlusBlast.Hit(owner, at, dir, 2f, 14f, 8f, 360f);
                    foreach (Collider c in Physics.OverlapSphere(at, 2.2f))
                    {
                        PlusAbility pa = c.GetComponentInParent<PlusAbility>();
                        if (pa && (!owner || pa.transform.root != owner.transform.root)) pa.Freeze(2f);
                    }
                    break;
                case 2:
                    PlusBlast.Hit(owner, at, dir, 2f, 24f, 15f, 360f);
                    // Kind 2 arcs once to the first other fighter's body part between 2 and 6
                    // units away, since a squared distance of 4 is 2 units, and strikes it with a
                    // smaller blast.
                    foreach (Collider c in Physics.OverlapSphere(at, 6f))
                    {
                        BodyPart p = c.GetComponent<BodyPart>();
                        if (p && (!owner || p.transform.root != owner.transform.root) && (p.transform.position - at).sqrMagnitude >= 4f)
                        {
                            PlusFlash.Spawn("bolt", p.transform.position, Vector3.up, 1f, 2.5f, 0.25f, PlusDraw.Copy(mat, Cols[2]), layer);
                            PlusBlast.Hit(owner, p.transform.position, dir, 1.2f, 14f, 10f, 360f);
                            break;
                        }
                    }
                    break;
                case 3:
                    PlusBlast.Hit(owner, at, dir, 2.6f, 6f, 70f, 360f);
                    break;
            }
            // Each pop makes its own material copy for the flash, then destroys the projectile's
            // copy and its object.
            PlusFlash.Spawn(kind == 2 ? "bolt" : "ringburst", at, Vector3.up, 0.6f, 3f, 0.25f, PlusDraw.Copy(mat, Cols[kind]), layer);
            if (mat) Destroy(mat);
            Destroy(gameObject);
        }
    }
}
