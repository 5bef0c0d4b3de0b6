/*
 * Attaches per-fighter state that restyles the body and adds powers. Start caches the body parts.
 * LateUpdate regrabs the body's renderers every two seconds and rebuilds the hats, stars and cape
 * whenever Skin changes. It then reapplies colours and positions the decorations. Update watches
 * the game's weapon and punch timers, and when one drops it fires the extra volley, rocket punch,
 * sword wave or staff bolt for the current Power. Skin and Power are plain fields, so a change
 * takes effect on the next frame, and SetSkin wraps any integer into the skin table's range.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace StickFightPlus
{
    // ---------------------------------------------------------------- per-player stick

    public sealed class PlusFighter : MonoBehaviour
    {
        /// <summary>
        /// Skin indexes PlusSkins.All, and 0 keeps the game's own look. Power selects the branch in
        /// Update, and 0 means no power.
        /// </summary>
        public int Skin, Power;
        /// <summary>
        /// In this class it is only cleared to -1 when the fighter dies.
        /// </summary>
        public int WeaponChild = -1;

        Controller me;
        CharacterInformation info;
        Fighting fighting;
        HealthHandler health;
        Transform head, torso, aim, leftHand, rightHand;
        Rigidbody torsoRig;
        int layer;
        /// <summary>
        /// Head radius in world units. Start replaces it with the head renderer's half-height, and
        /// every decoration size and offset is a multiple of it.
        /// </summary>
        float headR = 0.25f;

        // body recolour
        LineRenderer[] lines;
        SpriteRenderer[] sprites;
        SetColorWhenDamaged[] flashers;
        /// <summary>
        /// These hold each part's look from the Grab that first found it, parallel to lines and
        /// sprites. They restore Skin 0 exactly, and origMyMat is the base every copied material is
        /// made from.
        /// </summary>
        Material[] origLineMats;
        Color[] origSpriteCols;
        Material origMyMat;
        bool savedOriginals;
        Material bodyMat, hatMat, capeMat, glowMat;
        /// <summary>
        /// -999 matches no skin, so the first LateUpdate always runs Build.
        /// </summary>
        int builtSkin = -999;
        /// <summary>
        /// These are Time.time deadlines: regrabAt limits Grab to once every 2 s, and normalAt
        /// limits the Skin 0 restore to once every 0.5 s.
        /// </summary>
        float regrabAt, normalAt;
        /// <summary>
        /// Parallel to flashers and filled in Grab: whether each one has a MeshRenderer, its
        /// SpriteRenderer, and whether it sits on the body rather than a weapon.
        /// </summary>
        bool[] flashMesh, flashBody;
        SpriteRenderer[] flashSprite;

        // decoration objects
        readonly List<Deco> deco = new List<Deco>();
        GameObject capeGo;
        LineRenderer cape;
        Vector3[] capeP;
        /// <summary>
        /// Lets Fists add or remove the gauntlets only when the wanted state changes.
        /// </summary>
        bool fistsOn;

        // powers
        float lastShot = -1f, lastPunch = 99f, lastBoom;
        /// <summary>
        /// Counts sword waves; every third one is heavy.
        /// </summary>
        int swings;
        /// <summary>
        /// Cached Shoot transform of the held weapon, looked up again in OnShot when the weapon
        /// changes.
        /// </summary>
        Transform muzzle;

        void Start()
        {
            me = GetComponent<Controller>();
            info = GetComponent<CharacterInformation>();
            fighting = GetComponent<Fighting>();
            health = GetComponent<HealthHandler>();
            Head h = GetComponentInChildren<Head>();
            Torso t = GetComponentInChildren<Torso>();
            if (h) head = h.transform;
            if (t) { torso = t.transform; torsoRig = t.GetComponent<Rigidbody>(); }
            AimTarget a = GetComponentInChildren<AimTarget>();
            if (a) aim = a.transform;
            LeftHand l = GetComponentInChildren<LeftHand>();
            if (l) leftHand = l.transform;
            RightHand r = GetComponentInChildren<RightHand>();
            if (r) rightHand = r.transform;
            // Decorations use the head's layer so they render with the body.
            layer = head ? head.gameObject.layer : gameObject.layer;

            if (head)
            {
                Renderer hr = head.GetComponent<Renderer>();
                // A head extending 0.3 up gives headR 0.3, while an extent of 5 is clamped to 1.
                if (hr && hr.bounds.extents.y > 0.01f) headR = Mathf.Clamp(hr.bounds.extents.y, 0.1f, 1f);
            }
            // detached-body powers kill this stick if the game guards HealthHandler damage; off it goes
            if (health) Traverse.Create(health).Field("canBeKilledWithoutOwnership").SetValue(true);

            // The first Grab also saves the original materials and colours.
            Grab();
        }

        void OnDestroy()
        {
            ClearDeco();
            // The copied materials belong to this fighter alone, so they go with it.
            if (bodyMat) Destroy(bodyMat);
            if (hatMat) Destroy(hatMat);
            if (capeMat) Destroy(capeMat);
            if (glowMat) Destroy(glowMat);
        }

        void Grab()
        {
            // Body parts only: weapons are full of LineRenderers and sprites too.
            List<LineRenderer> ls = new List<LineRenderer>();
            foreach (LineRenderer l in GetComponentsInChildren<LineRenderer>(true))
                if (Body(l.transform)) ls.Add(l);
            List<SpriteRenderer> ss = new List<SpriteRenderer>();
            foreach (SpriteRenderer s in GetComponentsInChildren<SpriteRenderer>(true))
                if (Body(s.transform) && s.transform.tag != "DontChangeColor") ss.Add(s);
            // A regrab can find the parts in another order, or new ones: each part keeps its own
            // original, and a new part's original is the look it came with.
            if (savedOriginals)
            {
                origLineMats = ls.ConvertAll(l => { int o = System.Array.IndexOf(lines, l); return o >= 0 ? origLineMats[o] : l.sharedMaterial; }).ToArray();
                origSpriteCols = ss.ConvertAll(x => { int o = System.Array.IndexOf(sprites, x); return o >= 0 ? origSpriteCols[o] : x.color; }).ToArray();
            }
            lines = ls.ToArray();
            sprites = ss.ToArray();

            // This set includes weapon flashers; flashBody records which ones belong to the body.
            flashers = GetComponentsInChildren<SetColorWhenDamaged>(true);
            flashMesh = new bool[flashers.Length];
            flashSprite = new SpriteRenderer[flashers.Length];
            flashBody = new bool[flashers.Length];
            for (int i = 0; i < flashers.Length; i++)
            {
                flashMesh[i] = flashers[i].GetComponent<MeshRenderer>() != null;
                flashSprite[i] = flashers[i].GetComponent<SpriteRenderer>();
                flashBody[i] = Body(flashers[i].transform);
            }

            // The originals are captured once, so later regrabs never store the skin's own
            // materials as the originals.
            if (!savedOriginals)
            {
                savedOriginals = true;
                origLineMats = new Material[lines.Length];
                for (int i = 0; i < lines.Length; i++) origLineMats[i] = lines[i].sharedMaterial;
                origSpriteCols = new Color[sprites.Length];
                for (int i = 0; i < sprites.Length; i++) origSpriteCols[i] = sprites[i].color;
                origMyMat = info ? info.myMaterial : null;
                // Falls back to the first non-null line material when CharacterInformation has no
                // material.
                if (!origMyMat)
                    foreach (Material m in origLineMats) if (m) { origMyMat = m; break; }
            }
        }

        // True if the transform is the stickman's own body: not inside any Weapon/Weapons hierarchy.
        bool Body(Transform t)
        {
            // Walks up to the root, and any ancestor with a Weapons or Weapon component marks the
            // transform as part of a weapon.
            for (Transform x = t; x != null; x = x.parent)
                if (x.GetComponent<Weapons>() || x.GetComponent<Weapon>()) return false;
            return true;
        }

        public void SetSkin(int skin)
        {
            // The double modulo wraps negatives too: with 10 skins, -1 gives ((-1 % 10) + 10) % 10
            // = 9, and 23 gives 3.
            Skin = ((skin % PlusSkins.All.Length) + PlusSkins.All.Length) % PlusSkins.All.Length;
        }

        // ------------------------------------------------------------ decorations

        void Build(SkinDef s)
        {
            // Build runs only when Skin has changed, so the old decorations and materials are
            // destroyed first.
            ClearDeco();
            builtSkin = Skin;
            if (bodyMat) Destroy(bodyMat);
            if (hatMat) Destroy(hatMat);
            if (capeMat) Destroy(capeMat);
            if (glowMat) Destroy(glowMat);
            // The body colour may depend on the player ID, and 0 is used when there is no
            // controller.
            Color c = PlusSkins.BodyColor(s, me ? me.playerID : 0);
            bodyMat = PlusDraw.Copy(origMyMat, c);
            hatMat = PlusDraw.Copy(origMyMat, s.HatColor);
            capeMat = PlusDraw.Copy(origMyMat, s.CapeColor);
            glowMat = PlusDraw.Copy(origMyMat, new Color(1f, 0.6f, 0.1f));
            // Skin 0 still gets materials, since glowMat feeds the flame gauntlets, but it gets no
            // hats, stars or cape.
            if (Skin == 0) return;

            if (s.Hat.Length > 0 && head)
                deco.Add(new Deco { go = PlusDraw.Piece(s.Hat, hatMat, layer), kind = 0, anchor = head,
                    offY = HatHeight(s.Hat), scale = headR * 1.9f });

            if (s.Stars && head)
                for (int i = 0; i < 3; i++)
                    deco.Add(new Deco { go = PlusDraw.Piece("star", hatMat, layer), kind = 1, anchor = head,
                        scale = headR * 0.9f, phase = i * 2.1f });

            if (s.Cape && torso)
            {
                capeGo = new GameObject("PlusCape");
                capeGo.layer = layer;
                cape = capeGo.AddComponent<LineRenderer>();
                cape.useWorldSpace = true;
                // Six points, matching the capeP chain that Cape fills.
                cape.positionCount = 6;
                cape.startWidth = headR * 2.3f;
                cape.endWidth = headR * 0.8f;
                cape.sharedMaterial = capeMat;
                cape.receiveShadows = false;
                capeP = new Vector3[6];
                // Every point starts at the torso so the first frame does not stretch the cape
                // from the origin.
                for (int i = 0; i < 6; i++) capeP[i] = torso.position;
            }
        }

        // Height of each hat shape above the head's centre, in head radii.
        static float HatHeight(string shape)
        {
            switch (shape)
            {
                case "tophat":    return 0.95f;
                case "wizardhat": return 0.9f;
                case "crown":     return 0.85f;
                case "horns":     return 0.4f;
                case "halo":      return 1.95f;
                case "visor":     return 0f;
                case "hardhat":   return 0.45f;
                case "antenna":   return 0.8f;
                case "headband":  return 0.35f;
                case "helmet":    return 0.25f;
                case "pirate":    return 0.75f;
                case "spark":     return 1.6f;
                default:          return 1f;
            }
        }

        void ClearDeco()
        {
            // This also removes the flame gauntlets, and resetting fistsOn lets Fists recreate
            // them on the next frame if they are still wanted.
            foreach (Deco d in deco) if (d.go) Destroy(d.go);
            deco.Clear();
            if (capeGo) Destroy(capeGo);
            capeGo = null;
            cape = null;
            fistsOn = false;
        }

        void LateUpdate()
        {
            if (!me) return;
            // Visuals live in the same LateUpdate as the game's own colour updates so theirs cannot win.
            if (lines == null || Time.time > regrabAt) { regrabAt = Time.time + 2f; Grab(); }
            SkinDef s = PlusSkins.Get(Skin);
            if (builtSkin != Skin) Build(s);
            Fists(s);

            Color c = PlusSkins.BodyColor(s, me.playerID);
            // For 0.12 s after damage, the sprites are left alone so the game's hit flash shows.
            bool flashing = health && health.sinceDamage < 0.12f;

            if (Skin == 0)
            {
                // Put the original materials back so the default look is pixel identical.
                if (savedOriginals && Time.time > normalAt)
                {
                    normalAt = Time.time + 0.5f;
                    for (int i = 0; i < lines.Length && i < origLineMats.Length; i++)
                        if (lines[i]) lines[i].sharedMaterial = origLineMats[i];
                    for (int i = 0; i < sprites.Length && i < origSpriteCols.Length; i++)
                        if (sprites[i] && !flashing) sprites[i].color = origSpriteCols[i];
                    if (info) info.myMaterial = origMyMat;
                    for (int i = 0; i < flashers.Length; i++)
                    {
                        SetColorWhenDamaged f = flashers[i];
                        if (!f) continue;
                        // The flashers get their original start material or colour back, so a hit
                        // flash returns to the default look.
                        if (flashMesh[i]) f.startMat = origMyMat;
                        else if (flashSprite[i]) f.startColor = OriginalColor(flashSprite[i]);
                    }
                }
            }
            else
            {
                // Tinting runs every frame so colours that change over time, such as the rainbow,
                // keep moving.
                PlusDraw.Tint(bodyMat, c);
                if (s.RainbowHat) PlusDraw.Tint(hatMat, PlusDraw.Rainbow(0.25f, 0.4f));
                if (s.RainbowHat) PlusDraw.Tint(capeMat, PlusDraw.Rainbow(0.25f, 0.7f));
                else if (s.Mode == 2) PlusDraw.Tint(capeMat, Color.Lerp(s.CapeColor, Color.yellow, Mathf.PerlinNoise(Time.time * 3f, 1.7f)));
                else if (s.Mode == 3) PlusDraw.Tint(capeMat, Color.Lerp(s.CapeColor, Color.white, Mathf.PerlinNoise(Time.time * 2f, 4.2f) * 0.5f));

                foreach (LineRenderer l in lines) if (l) l.sharedMaterial = bodyMat;
                if (!flashing) foreach (SpriteRenderer sr in sprites) if (sr) sr.color = c;
                if (info) info.myMaterial = bodyMat;
                for (int i = 0; i < flashers.Length; i++)
                {
                    SetColorWhenDamaged f = flashers[i];
                    if (!f) continue;
                    if (flashMesh[i]) f.startMat = bodyMat;
                    else if (flashSprite[i] && flashBody[i]) f.startColor = c;
                }
            }

            MoveDeco();
        }

        Color OriginalColor(SpriteRenderer sr)
        {
            // Returns the saved colour of a sprite in the body list, or its current colour if the
            // sprite is not in the list.
            int n = Mathf.Min(sprites.Length, origSpriteCols.Length);
            for (int i = 0; i < n; i++) if (sprites[i] == sr) return origSpriteCols[i];
            return sr.color;
        }

        // Flame gauntlet trails at both wrists while the fists are the weapon.
        void Fists(SkinDef s)
        {
            // Power 2 is the rocket-fist power, so the gauntlets show only with it and only while
            // alive.
            bool want = Power == PlusWeaponId.RocketFists && !info.isDead;
            if (want == fistsOn) return;
            fistsOn = want;
            if (want)
            {
                if (leftHand) deco.Add(new Deco { go = PlusDraw.Piece("flame", glowMat, layer), kind = 2, anchor = leftHand, scale = headR * 1.5f, phase = 0f });
                if (rightHand) deco.Add(new Deco { go = PlusDraw.Piece("flame", glowMat, layer), kind = 2, anchor = rightHand, scale = headR * 1.5f, phase = 1.6f });
            }
            else
                for (int i = deco.Count - 1; i >= 0; i--)
                    if (deco[i].kind == 2) { if (deco[i].go) Destroy(deco[i].go); deco.RemoveAt(i); }
        }

        // ------------------------------------------------------------- positions

        Vector3 Up()
        {
            if (head && torso)
            {
                Vector3 u = head.position - torso.position;
                // When head and torso are within 0.02 units (0.0004 squared), the direction is
                // unreliable, so world up is used.
                if (u.sqrMagnitude > 0.0004f) return u.normalized;
            }
            return Vector3.up;
        }

        float Facing()
        {
            // Play happens in the Y–Z plane, so the sign of the aim's z gives facing 1 or -1.
            return aim && aim.forward.z < 0f ? -1f : 1f;
        }

        // Positions every decoration relative to the stick's head, wrists and facing.
        void MoveDeco()
        {
            Vector3 up = Up();
            float face = Facing();
            // All decorations share one rotation that looks along -X with the stick's up, which
            // keeps them flat in the play plane.
            Quaternion rot = Quaternion.LookRotation(-Vector3.right, up);
            bool dead = info.isDead;
            // Perlin noise makes the shared glow material flicker between orange and pale yellow.
            PlusDraw.Tint(glowMat, Color.Lerp(new Color(1f, 0.45f, 0f), new Color(1f, 0.95f, 0.4f), Mathf.PerlinNoise(Time.time * 7f, 0.5f)));

            foreach (Deco d in deco)
            {
                if (!d.go || !d.anchor) continue;
                // Active state is switched only when it differs, hiding every decoration while the
                // body is dead.
                if (d.go.activeSelf == dead) d.go.SetActive(!dead);
                if (dead) continue;

                if (d.kind == 0)
                {
                    Vector3 p = d.anchor.position + up * (headR * d.offY);
                    //The limb sits a little behind the head's centre, so line the hat up on its face.
                    p.x = d.anchor.position.x - 0.08f;
                    d.go.transform.position = p;
                    d.go.transform.rotation = rot;
                    // Multiplying the x scale by face mirrors the hat when the stick turns around.
                    d.go.transform.localScale = new Vector3(d.scale * face, d.scale, d.scale);
                }
                else if (d.kind == 1)
                {
                    // The angle advances 1.5 rad/s around a circle in the Z–up plane, centred 1.3
                    // head radii above the head with a radius of 1.7 head radii.
                    float a = Time.time * 1.5f + d.phase;
                    Vector3 orbit = Vector3.forward * Mathf.Cos(a) + up * Mathf.Sin(a);
                    Vector3 p = d.anchor.position + up * (headR * 1.3f) + orbit * (headR * 1.7f);
                    p.x = d.anchor.position.x - 0.14f;
                    d.go.transform.position = p;
                    d.go.transform.rotation = rot * Quaternion.Euler(0f, 0f, Time.time * 150f + d.phase * 50f);
                    // The pulse swings between 0.4 and 1.1 times the base scale.
                    float pulse = d.scale * (0.75f + 0.35f * Mathf.Sin(Time.time * 6f + d.phase));
                    d.go.transform.localScale = new Vector3(pulse, pulse, pulse);
                }
                else if (d.kind == 2)
                {
                    Vector3 p = d.anchor.position;
                    p.x -= 0.08f;
                    d.go.transform.position = p;
                    d.go.transform.rotation = rot;
                    // The flicker swings between 0.55 and 1.15 times the base scale and is
                    // mirrored by facing.
                    float wig = d.scale * (0.85f + 0.3f * Mathf.Sin(Time.time * 14f + d.phase));
                    d.go.transform.localScale = new Vector3(wig * face, wig, wig);
                }
            }

            Cape(up, face, dead);
        }

        // Chain pinned at the torso, always in the cartoon plane; it trails behind and hangs down.
        void Cape(Vector3 up, float face, bool hide)
        {
            if (!cape || !torso) return;
            if (cape.enabled == hide) cape.enabled = !hide;
            if (hide) return;

            // Subtracting back from the anchor and from each target makes the chain trail away
            // from the facing direction.
            Vector3 back = Vector3.forward * face;
            Vector3 anchor = torso.position + up * (headR * 0.9f) - back * (headR * 0.55f);
            anchor.x = torso.position.x + 0.06f;

            // Each link is 1.15 head radii long.
            float seg = headR * 1.15f;
            float dt = Time.deltaTime;
            // Teleport (respawn) resets the chain instead of dragging it across the map.
            if ((capeP[0] - anchor).sqrMagnitude > 9f) for (int i = 0; i < capeP.Length; i++) capeP[i] = anchor;

            capeP[0] = anchor;
            // This smoothing does not depend on frame rate; at 60 fps, k = 1 - e^(-14/60) ≈ 0.21
            // of the gap is closed each frame.
            float k = 1f - Mathf.Exp(-dt * 14f);
            for (int i = 1; i < capeP.Length; i++)
            {
                Vector3 target = capeP[i - 1] - back * (seg * 0.7f) + Vector3.down * (seg * 0.7f)
                               + up * (Mathf.Sin(Time.time * 7f + i * 1.1f) * seg * 0.13f);
                capeP[i] = Vector3.Lerp(capeP[i], target, k);
                Vector3 d = capeP[i] - capeP[i - 1];
                if (d.sqrMagnitude < 1e-6f) d = Vector3.down * seg;
                // Renormalising keeps every link exactly seg long, and a zero-length link falls
                // straight down.
                capeP[i] = capeP[i - 1] + d.normalized * seg;
                capeP[i].x = anchor.x; // the cartoon plane never rotates
            }
            cape.SetPositions(capeP);
        }

        // ------------------------------------------------------------------ power

        void Update()
        {
            if (!me || !fighting) return;
            // With no power, the punch timer is kept current and the shot timer cleared to -1, which
            // no weapon's timer falls below, so a power granted later reads no fresh shot or punch.
            if (Power == PlusWeaponId.Off) { lastShot = -1f; lastPunch = fighting.sincePunch; return; }

            // AI only moves or shoots while it holds control.
            if (me.isAI && !me.HasControl) Traverse.Create(me).Field("mHasControl").SetValue(true);
            Weapon w = fighting.weapon;
            // The checks below expect info to be present whenever fighting is.
            if (info.isDead)
            {
                // A dead body loses its power.
                Power = PlusWeaponId.Off; WeaponChild = -1;
                lastShot = -1f; lastPunch = fighting.sincePunch;
                return;
            }

            if (w)
            {
                // A drop in sinceShot from one frame to the next is taken as a new shot.
                if (w.sinceShot < lastShot - 0.0001f) OnShot(w);
                lastShot = w.sinceShot;
            }
            else lastShot = -1f;

            // Punch powers fire at most once every 0.08 s.
            if (fighting.sincePunch < lastPunch - 0.0001f && Time.time - lastBoom > 0.08f)
            {
                lastBoom = Time.time;
                if (Power == PlusWeaponId.RocketFists && !w) RocketFists();
                else if (Power == PlusWeaponId.SuperSword && w && !w.isGun) SwordWave();
                else if (PlusWeapons.IsStaff(Power) && w && !w.isGun) PlusBolt.Fire(me,
                     (torso ? torso.position : transform.position) + Aim() * 1.3f, Aim(), Power - 6, layer, origMyMat);
            }
            lastPunch = fighting.sincePunch;
        }

        Vector3 Aim()
        {
            Vector3 f = aim ? aim.forward : Vector3.forward * Facing();
            // Dropping x keeps the aim in the play plane; a near-zero result falls back to
            // straight ahead by facing.
            f.x = 0f;
            return f.sqrMagnitude < 1e-4f ? Vector3.forward * Facing() : f.normalized;
        }

        void OnShot(Weapon w)
        {
            if (Power != PlusWeaponId.Megablaster && Power != 12) return;
            // The muzzle is looked up again when it is missing or belongs to a different weapon.
            if (!muzzle || !muzzle.IsChildOf(w.transform))
            {
                Shoot s = w.GetComponentInChildren<Shoot>(true);
                muzzle = s ? s.transform : null;
            }
            if (!muzzle) return;
            Vector3 dir = Aim();
            Vector3 from = muzzle.position;
            //Extra volleys off the muzzle.
            float[] spread = Power == 12 ? new[] { -20f, -10f, 10f, 20f } : new[] { -7f, 7f };
            foreach (float a in spread)
                w.Shoot(null, true, Quaternion.AngleAxis(a, Vector3.right) * dir, from, ushort.MaxValue);
            Shake(dir * 0.5f);
        }

        void RocketFists()
        {
            Vector3 dir = Aim();
            // The blast centre is 3 head radii ahead of the torso along the aim.
            Vector3 at = (torso ? torso.position : transform.position) + dir * (headR * 3f);
            Blast(at, dir, 2.1f, 26f, 42f);
            // The recoil throws the puncher forward and up as an instant velocity change.
            if (torsoRig) torsoRig.AddForce(dir * 6.5f + Vector3.up * 2.5f, ForceMode.VelocityChange);
            PlusFlash.Spawn("ringburst", at, Up(), headR * 2.2f, headR * 7f, 0.25f,
                PlusDraw.Copy(origMyMat, new Color(1f, 0.7f, 0.15f)), layer);
            Shake(dir * 0.6f);
        }

        void SwordWave()
        {
            swings++;
            // Swings 3, 6, 9 and so on are heavy: range 6.5, damage 46 and force 80, against 3.4,
            // 30 and 52 for a normal swing.
            bool heavy = swings % 3 == 0;
            Vector3 dir = Aim();
            Vector3 at = (torso ? torso.position : transform.position) + dir * (headR * 2f);
            Blast(at, dir, heavy ? 6.5f : 3.4f, heavy ? 46f : 30f, heavy ? 80f : 52f);
            PlusFlash.Spawn("wave", at, Up(), headR * (heavy ? 4f : 2.4f), headR * (heavy ? 14f : 8f),
                heavy ? 0.3f : 0.2f,
                PlusDraw.Copy(origMyMat, heavy ? new Color(0.6f, 0.95f, 1f) : new Color(1f, 1f, 0.75f)), layer, dir);
            Shake(dir * (heavy ? 0.8f : 0.4f));
        }

        // Pushes every other fighter's body parts in a cone ahead and hurts each fighter once.
        void Blast(Vector3 at, Vector3 dir, float range, float damage, float force)
        {
            List<Transform> done = new List<Transform>();
            foreach (Collider c in Physics.OverlapSphere(at, range))
            {
                if (!c || c.isTrigger) continue;
                BodyPart bp = c.GetComponent<BodyPart>();
                // Parts whose root is this fighter are skipped, so a blast never hits its owner.
                if (!bp || bp.transform.root == transform) continue;
                Vector3 off = c.transform.position - at; off.x = 0f;
                // The cone has a 75° half-angle in the play plane, and a part within 0.02 units of
                // the centre always counts.
                if (off.sqrMagnitude > 0.0004f && Vector3.Angle(dir, off) > 75f) continue;
                Rigidbody r = c.attachedRigidbody;
                // The push adds an upward part equal to 30% of the force.
                if (r && !r.isKinematic) r.AddForce(dir * force + Vector3.up * (force * 0.3f), ForceMode.VelocityChange);
                Transform root = bp.transform.root;
                // Every collider in the cone is pushed, but damage is applied once per root
                // because done is checked after the push.
                if (done.Contains(root)) continue;
                done.Add(root);
                bp.TakeDamageWithParticle(damage, c.transform.position, dir, me, DamageType.Explosion);
            }
        }

        static void Shake(Vector3 v)
        {
            // Shaking is skipped when there is no ScreenshakeHandler instance.
            if (ScreenshakeHandler.Instance) ScreenshakeHandler.Instance.AddShake(v);
        }

        // One piece of a decoration, anchored to the head or a wrist.
        sealed class Deco
        {
            public GameObject go;
            public int kind; // 0 worn, 1 orbiting, 2 at a wrist
            public Transform anchor;
            /// <summary>
            /// offY is in head radii above the anchor for worn pieces, scale is in world units, and
            /// phase offsets each piece's animation.
            /// </summary>
            public float offY, scale, phase;
        }
    }
}
