using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace StickFightPlus {
public sealed class PlusFighter : MonoBehaviour {
    public int Skin;
    public int Power;
    public int WeaponChild = -1;

    private Controller me;
    private CharacterInformation info;
    private Fighting fighting;
    private HealthHandler health;
    private Transform head;
    private Transform torso;
    private Transform aim;
    private Transform leftHand;
    private Transform rightHand;
    private Rigidbody torsoRig;
    private float headR = 0.25f;
    private int layer;

    private LineRenderer[] lines;
    private SpriteRenderer[] sprites;
    private SetColorWhenDamaged[] flashers;
    private Material[] origLineMats;
    private Color[] origSpriteCols;
    private Material origMyMat;
    private bool savedOriginals;
    private Material bodyMat, hatMat, capeMat, glowMat;
    private float regrabAt;
    private int builtSkin = -999;
    private readonly List<Deco> deco = new List<Deco>();
    private GameObject capeGo;
    private LineRenderer cape;
    private Vector3[] capeP;
    private bool fistsOn;
    private float lastShot = -1f, lastPunch = 99f, lastBoom;
    private int swings;
    private Transform muzzle;

    private void Start() {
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
        LeftHand l = GetComponentInChildren<LeftHand>(); if (l) leftHand = l.transform;
        RightHand r = GetComponentInChildren<RightHand>(); if (r) rightHand = r.transform;
        layer = head ? head.gameObject.layer : gameObject.layer;
        if (head) {
            // Size the hat and the cape to the head.
            Renderer hr = head.GetComponent<Renderer>();
            if (hr && hr.bounds.extents.y > 0.01f) headR = Mathf.Clamp(hr.bounds.extents.y, 0.1f, 1f);
        }
        if (health) Traverse.Create(health).Field("canBeKilledWithoutOwnership").SetValue(true);
        Grab();
    }

    private void OnDestroy() {
        ClearDeco();
        // The copied materials are this fighter's own, so they go with it.
        if (bodyMat) Destroy(bodyMat);
        if (hatMat) Destroy(hatMat);
        if (capeMat) Destroy(capeMat);
        if (glowMat) Destroy(glowMat);
    }

    private void Grab() {
        List<LineRenderer> l = new List<LineRenderer>();
        foreach (LineRenderer x in GetComponentsInChildren<LineRenderer>(true))
            if (Body(x.transform)) l.Add(x);
        List<SpriteRenderer> s = new List<SpriteRenderer>();
        foreach (SpriteRenderer x in GetComponentsInChildren<SpriteRenderer>(true))
            if (Body(x.transform) && x.transform.tag != "DontChangeColor") s.Add(x);
        // A regrab keeps each part's own original; a new part's original is the look it came with.
        if (savedOriginals) {
            origLineMats = l.ConvertAll(x => { int o = Array.IndexOf(lines, x); return o >= 0 ? origLineMats[o] : x.sharedMaterial; }).ToArray();
            origSpriteCols = s.ConvertAll(x => { int o = Array.IndexOf(sprites, x); return o >= 0 ? origSpriteCols[o] : x.color; }).ToArray();
        }
        lines = l.ToArray(); sprites = s.ToArray();
        flashers = GetComponentsInChildren<SetColorWhenDamaged>(true);
        if (savedOriginals) return;
        savedOriginals = true;
        origLineMats = new Material[lines.Length];
        for (int i = 0; i < lines.Length; i++) origLineMats[i] = lines[i].sharedMaterial;
        origSpriteCols = new Color[sprites.Length];
        for (int i = 0; i < sprites.Length; i++) origSpriteCols[i] = sprites[i].color;
        origMyMat = info ? info.myMaterial : null;
        if (!origMyMat) foreach (Material m in origLineMats) if (m) { origMyMat = m; break; }
    }

    // Only the body takes the colour, not a weapon held in a hand.
    private bool Body(Transform t) {
        for (Transform q = t; q != null; q = q.parent)
            if (q.GetComponent<Weapons>() != null || q.GetComponent<Weapon>() != null) return false;
        return true;
    }

    public void SetSkin(int skin) {
        Skin = ((skin % PlusSkins.All.Length) + PlusSkins.All.Length) % PlusSkins.All.Length;
    }

    // --- the decoration ---

    private void Build(SkinDef s) {
        ClearDeco();
        builtSkin = Skin;
        if (bodyMat) Destroy(bodyMat);
        if (hatMat) Destroy(hatMat);
        if (capeMat) Destroy(capeMat);
        if (glowMat) Destroy(glowMat);
        Color c = PlusSkins.BodyColor(s, me ? me.playerID : 0);
        bodyMat = PlusDraw.Copy(origMyMat, c);
        hatMat = PlusDraw.Copy(origMyMat, s.HatColor);
        capeMat = PlusDraw.Copy(origMyMat, s.CapeColor);
        glowMat = PlusDraw.Copy(origMyMat, new Color(1f, 0.6f, 0.1f));
        if (Skin == 0) return;                       // default: bodyMat is all

        // A hat on the head, raised by the height its shape needs.
        if (s.Hat.Length > 0 && head) deco.Add(new Deco {
            go = PlusDraw.Piece(s.Hat, hatMat, layer), kind = 0, anchor = head,
            offY = HatHeight(s.Hat), scale = headR * 1.9f });
        // Three stars spinning round, a little apart.
        if (s.Stars && head)
            for (int i = 0; i < 3; i++) deco.Add(new Deco {
                go = PlusDraw.Piece("star", hatMat, layer), kind = 1, anchor = head,
                scale = headR * 0.9f, phase = i * 2.1f });
        // A cape off the neck, down and back, held in a line of points rather
        // than hung until it falls over, so it bobs when we land.
        if (s.Cape && torso) {
            capeGo = new GameObject("PlusCape");
            capeGo.layer = layer;
            cape = capeGo.AddComponent<LineRenderer>();
            cape.useWorldSpace = true;
            cape.positionCount = 6;
            cape.startWidth = headR * 2.3f; cape.endWidth = headR * 0.8f;
            cape.sharedMaterial = capeMat;
            cape.receiveShadows = false;
            capeP = new Vector3[6];
            for (int i = 0; i < 6; i++) capeP[i] = torso.position;
        }
    }

    // Where the brim goes, in head-radii up the straight-up direction from the
    // head joint.
    private static float HatHeight(string shape) {
        switch (shape) {
            case "tophat": return 0.95f;      // a top hat sits up off the head
            case "wizardhat": return 0.9f;    // a cone stands on its own
            case "crown": return 0.85f;
            case "horns": return 0.4f;        // come out of the head
            case "halo": return 1.95f;
            case "visor": return 0f;          // wraps across at the eyes
            case "hardhat": return 0.45f;
            case "antenna": return 0.8f;
        }
        return 1f;
    }

    private void ClearDeco() {
        foreach (Deco d in deco) if (d.go) Destroy(d.go);
        deco.Clear();
        if (capeGo) Destroy(capeGo);
        capeGo = null; cape = null; fistsOn = false;
    }

    private void LateUpdate() {
        if (!me) return;
        // Find the renderers again every two seconds, as parts can turn up late.
        if (lines == null || Time.time > regrabAt) { regrabAt = Time.time + 2f; Grab(); }
        SkinDef s = PlusSkins.Get(Skin);
        if (builtSkin != Skin) Build(s);
        Fists(s);
        Color body = PlusSkins.BodyColor(s, me.playerID);
        // Just after a hit the sprites keep the damage colour.
        bool flinch = health && health.sinceDamage < 0.12f;

        if (Skin == 0) {
            // Put back the original look.
            if (savedOriginals) {
                for (int i = 0; i < lines.Length && i < origLineMats.Length; i++)
                    if (lines[i]) lines[i].sharedMaterial = origLineMats[i];
                for (int i = 0; i < sprites.Length && i < origSpriteCols.Length; i++)
                    if (sprites[i] && !flinch) sprites[i].color = origSpriteCols[i];
                if (info) info.myMaterial = origMyMat;
                foreach (SetColorWhenDamaged f in flashers) {
                    if (!f) continue;
                    if (f.GetComponent<MeshRenderer>()) f.startMat = origMyMat;
                    else if (f.GetComponent<SpriteRenderer>()) f.startColor = OriginalColor(f.GetComponent<SpriteRenderer>());
                }
            }
        } else {
            PlusDraw.Tint(bodyMat, body);
            if (s.RainbowHat) { PlusDraw.Tint(hatMat, PlusDraw.Rainbow(0.25f, 0.4f)); PlusDraw.Tint(capeMat, PlusDraw.Rainbow(0.25f, 0.7f)); }
            else {
                if (s.Mode == 2) PlusDraw.Tint(capeMat, Color.Lerp(s.CapeColor, Color.yellow, Mathf.PerlinNoise(Time.time * 3f, 1.7f)));
                if (s.Mode == 3) PlusDraw.Tint(capeMat, Color.Lerp(s.CapeColor, Color.white, Mathf.PerlinNoise(Time.time * 2f, 4.2f) * 0.5f));
            }
            foreach (LineRenderer l in lines) if (l) l.sharedMaterial = bodyMat;
            if (!flinch) foreach (SpriteRenderer x in sprites) if (x) x.color = body;
            if (info) info.myMaterial = bodyMat;
            // And the colour the damage flash returns to, in our colour.
            foreach (SetColorWhenDamaged f in flashers) {
                if (!f) continue;
                if (f.GetComponent<MeshRenderer>()) f.startMat = bodyMat;
                else if (f.GetComponent<SpriteRenderer>() && Body(f.transform)) f.startColor = body;
            }
        }
        MoveDeco();
    }

    private Color OriginalColor(SpriteRenderer sr) {
        int n = Mathf.Min(sprites.Length, origSpriteCols.Length);
        for (int i = 0; i < n; i++) if (sprites[i] == sr) return origSpriteCols[i];
        return sr.color;
    }

    // --- the flames on two bare hands ---

    // Two flames at the fists while the fist power is on and we are alive.
    private void Fists(SkinDef s) {
        bool want = Power == PlusWeaponId.RocketFists && !info.isDead;
        if (want == fistsOn) return;
        fistsOn = want;
        if (want) {
            if (leftHand) deco.Add(new Deco {
                go = PlusDraw.Piece("flame", glowMat, layer), kind = 2, anchor = leftHand,
                scale = headR * 1.5f, phase = 0f });
            if (rightHand) deco.Add(new Deco {
                go = PlusDraw.Piece("flame", glowMat, layer), kind = 2, anchor = rightHand,
                scale = headR * 1.5f, phase = 1.6f });
        } else {
            for (int i = deco.Count - 1; i >= 0; i--)
                if (deco[i].kind == 2) { if (deco[i].go) Destroy(deco[i].go); deco.RemoveAt(i); }
        }
    }

    private Vector3 Up() {
        if (head && torso) {
            Vector3 d = head.position - torso.position;
            if (d.sqrMagnitude > 0.0004f) return d.normalized;
        }
        return Vector3.up;
    }

    // Which way this fighter faces.
    private float Facing() {
        return aim != null && aim.forward.z < 0f ? -1f : 1f;
    }

    // Put every decoration where it belongs, for this frame, and say what colour
    // the flames are this frame.
    private void MoveDeco() {
        Vector3 up = Up();
        float face = Facing();
        Quaternion hor = Quaternion.LookRotation(-Vector3.right, up);
        bool dead = info.isDead;
        PlusDraw.Tint(glowMat, Color.Lerp(new Color(1f, 0.45f, 0f), new Color(1f, 0.95f, 0.4f), Mathf.PerlinNoise(Time.time * 7f, 0.5f)));
        foreach (Deco d in deco) {
            if (!d.go || !d.anchor) continue;
            if (d.go.activeSelf == dead) d.go.SetActive(!dead);
            if (dead) continue;
            if (d.kind == 0) {
                Vector3 p = d.anchor.position + up * (headR * d.offY);
                p.x = d.anchor.position.x - 0.08f;
                d.go.transform.position = p;
                d.go.transform.rotation = hor;
                d.go.transform.localScale = new Vector3(d.scale * face, d.scale, d.scale);
            } else if (d.kind == 1) {
                // A star goes round our head in a loose circle.
                float a = Time.time * 1.5f + d.phase;
                Vector3 side = Vector3.forward * Mathf.Cos(a) + up * Mathf.Sin(a);
                Vector3 p = d.anchor.position + up * (headR * 1.3f) + side * (headR * 1.7f);
                p.x = d.anchor.position.x - 0.14f;
                d.go.transform.position = p;
                d.go.transform.rotation = hor * Quaternion.Euler(0f, 0f, Time.time * 150f + d.phase * 50f);
                float sc = d.scale * (0.75f + 0.35f * Mathf.Sin(Time.time * 6f + d.phase));
                d.go.transform.localScale = new Vector3(sc, sc, sc);
            } else {
                // The flames sit on the hands and pulse so it reads as fire.
                Vector3 p = d.anchor.position;
                p.x -= 0.08f;
                d.go.transform.position = p;
                d.go.transform.rotation = hor;
                float sc = d.scale * (0.85f + 0.3f * Mathf.Sin(Time.time * 14f + d.phase));
                d.go.transform.localScale = new Vector3(sc * face, sc, sc);
            }
        }
        Cape(up, face, dead);
    }

    // The cape hangs off the neck, down and back.  Each point runs after the one
    // in front of it, so when we land, or turn, it does not stand to attention.
    private void Cape(Vector3 up, float face, bool hide) {
        if (!cape || !torso) return;
        if (cape.enabled == hide) cape.enabled = !hide;
        if (hide) return;
        Vector3 back = Vector3.forward * face;
        Vector3 neck = torso.position + up * (headR * 0.9f) - back * (headR * 0.55f);
        neck.x = torso.position.x + 0.06f;
        float seg = headR * 1.15f;
        float dt = Time.deltaTime;
        // After a jump far from the last frame, take it there straight,
        // there is nothing in between to come from.
        if ((capeP[0] - neck).sqrMagnitude > 9f) for (int i = 0; i < capeP.Length; i++) capeP[i] = neck;
        capeP[0] = neck;
        float k = 1f - Mathf.Exp(-dt * 14f);
        for (int i = 1; i < capeP.Length; i++) {
            Vector3 want = capeP[i - 1] - back * (seg * 0.7f) + Vector3.down * (seg * 0.7f)
                         + up * (Mathf.Sin(Time.time * 7f + i * 1.1f) * seg * 0.13f);
            capeP[i] = Vector3.Lerp(capeP[i], want, k);
            // Keep each link the length of a link, or clothes stretch when we move.
            Vector3 from = capeP[i] - capeP[i - 1];
            if (from.sqrMagnitude < 1e-6f) from = Vector3.down * seg;
            capeP[i] = capeP[i - 1] + from.normalized * seg;
            capeP[i].x = neck.x;
        }
        cape.SetPositions(capeP);
    }

    // For the shots and the swings.  The game gives us nothing to say when one
    // happens, so we watch for them going by: a weapon's shot timer starting
    // again, a fresh swing of the arm.
    private void Update() {
        if (!me || !fighting) return;
        if (Power == PlusWeaponId.Off) { lastShot = -1f; lastPunch = fighting.sincePunch; return; }
        // An AI holding a power gets its control back.
        if (me.isAI && !me.HasControl) Traverse.Create(me).Field("mHasControl").SetValue(true);
        Weapon w = fighting.weapon;
        if (info.isDead) {
            // Dying ends the power.
            Power = PlusWeaponId.Off; WeaponChild = -1;
            lastShot = -1f; lastPunch = fighting.sincePunch;
            return;
        }
        if (w) {
            if (w.sinceShot < lastShot - 0.0001f) OnShot(w);
            lastShot = w.sinceShot;
        } else lastShot = -1f;
        if (fighting.sincePunch < lastPunch - 0.0001f && Time.time - lastBoom > 0.08f) {
            lastBoom = Time.time;
            if (Power == PlusWeaponId.RocketFists && w == null) RocketFists();
            else if (Power == PlusWeaponId.SuperSword && w != null && !w.isGun) SwordWave();
        }
        lastPunch = fighting.sincePunch;
    }

    // The aim direction, flattened onto the plane we fight in.
    private Vector3 Aim() {
        Vector3 a = aim ? aim.forward : Vector3.forward * Facing();
        a.x = 0f;
        return a.sqrMagnitude < 1e-4f ? Vector3.forward * Facing() : a.normalized;
    }

    // Two more shots either side of the one that was fired, from the weapon's
    // muzzle.
    private void OnShot(Weapon w) {
        if (Power != PlusWeaponId.Megablaster) return;
        if (!muzzle || !muzzle.IsChildOf(w.transform)) {
            Shoot sh = w.GetComponentInChildren<Shoot>(true);
            muzzle = sh ? sh.transform : null;
        }
        if (!muzzle) return;
        Vector3 dir = Aim();
        Vector3 origin = muzzle.position;
        for (int side = -1; side <= 1; side += 2) {
            Vector3 d = Quaternion.AngleAxis(7f * side, Vector3.right) * dir;
            w.Shoot(null, true, d, origin, ushort.MaxValue);
        }
        Shake(dir * 0.5f);
    }

    // Hard hands: a blast in front of the fist that also throws us forward.
    private void RocketFists() {
        Vector3 dir = Aim();
        Vector3 at = (torso ? torso.position : transform.position) + dir * (headR * 3f);
        Blast(at, dir, 2.1f, 26f, 42f);
        if (torsoRig) torsoRig.AddForce(dir * 6.5f + Vector3.up * 2.5f, ForceMode.VelocityChange);
        PlusFlash.Spawn("ringburst", at, Up(), headR * 2.2f, headR * 7f, 0.25f,
            PlusDraw.Copy(origMyMat, new Color(1f, 0.7f, 0.15f)), layer);
        Shake(dir * 0.6f);
    }

    // The rising sword: a wave that goes in the way we are facing, throws
    // whoever it hits up in the air and back, and every third one is bigger and
    // hits harder.
    private void SwordWave() {
        swings++;
        bool big = swings % 3 == 0;
        Vector3 dir = Aim();
        Vector3 at = (torso ? torso.position : transform.position) + dir * (headR * 2f);
        Blast(at, dir, big ? 6.5f : 3.4f, big ? 46f : 30f, big ? 80f : 52f);
        PlusFlash.Spawn("wave", at, Up(), headR * (big ? 4f : 2.4f), headR * (big ? 14f : 8f),
            big ? 0.3f : 0.2f,
            PlusDraw.Copy(origMyMat, big ? new Color(0.6f, 0.95f, 1f) : new Color(1f, 1f, 0.75f)),
            layer, dir);
        Shake(dir * (big ? 0.8f : 0.4f));
    }

    // Force on every body part round `at` in front of us, and the game's own
    // damage once per fighter, credited to us.
    private void Blast(Vector3 at, Vector3 dir, float range, float damage, float force) {
        List<Transform> hit = new List<Transform>();
        foreach (Collider c in Physics.OverlapSphere(at, range)) {
            if (!c || c.isTrigger) continue;
            BodyPart bp = c.GetComponent<BodyPart>();
            if (!bp || bp.transform.root == transform) continue;
            // OverlapSphere is a sphere and we want a wedge in front of the hand.
            Vector3 to = c.transform.position - at; to.x = 0f;
            if (to.sqrMagnitude > 0.0004f && Vector3.Angle(dir, to) > 75f) continue;
            Rigidbody r = c.attachedRigidbody;
            if (r && !r.isKinematic)
                r.AddForce(dir * force + Vector3.up * (force * 0.3f), ForceMode.VelocityChange);
            Transform root = bp.transform.root;
            if (hit.Contains(root)) continue;
            hit.Add(root);
            bp.TakeDamageWithParticle(damage, c.transform.position, dir, me, DamageType.Force);
        }
    }

    private static void Shake(Vector3 v) {
        if (ScreenshakeHandler.Instance) ScreenshakeHandler.Instance.AddShake(v);
    }

    // A decoration and what it is going to follow.  kind 0 is a hat on the
    // head, going up off it; kind 1 is a star going round the head; kind 2 is a
    // flame on a hand.
    private sealed class Deco {
        public GameObject go;
        public int kind;
        public Transform anchor;
        public float offY;
        public float scale;
        public float phase;
    }
}

// A pickup that gives one of our powers, tinted gold on copied materials.
internal sealed class PlusPickup : MonoBehaviour {
    public int Power { get; private set; }

    public void Setup(int power) {
        Power = power;
        gameObject.name += " [PLUS " + PlusWeapons.Def(power).Name + "]";
        Color gold = new Color(1f, 0.78f, 0.04f, 1f);
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) {
            Material[] ms = r.sharedMaterials;
            Material[] nm = new Material[ms.Length];
            for (int q = 0; q < ms.Length; q++) nm[q] = PlusDraw.Copy(ms[q], gold);
            r.materials = nm;
        }
    }
}
}
