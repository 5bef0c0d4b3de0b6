using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;

namespace StickFightPlus
{
    internal sealed class PlusWeaponDef
    {
        public string Name;
        public string Blurb;
        public int Power;
        public string[] Bases;       // the game weapon used as a shape/sound to copy
        public bool Melee;
    }

    /// <summary>The PLUS weapons. Each one is a real game Weapon,
    /// so pickups, crates, throwing and other mods all treat it normally.</summary>
    internal static class PlusWeapons
    {
        public static readonly PlusWeaponDef[] All = new PlusWeaponDef[]
        {
            new PlusWeaponDef { Power = 0, Name = "No PLUS weapon", Blurb = "Normal Stick Fight weapons.", Bases = new string[0] },

            new PlusWeaponDef {
                Power = 1, Name = "Mega Blaster",
                Blurb = "The sniper, but it fires THREE huge bullets at once.",
                Bases = new string[] { "sniper", "deagle", "revolver", "pistol" } },

            new PlusWeaponDef {
                Power = 2, Name = "Rocket Fists",
                Blurb = "No gun: your punches explode and rocket you forward.",
                Bases = new string[0] },

            new PlusWeaponDef {
                Power = 3, Name = "Bouncy Gun",
                Blurb = "Fast gun whose bullets bounce off everything 10 times.",
                Bases = new string[] { "bouncer", "balllauncher", "uzi", "pistol" } },

            new PlusWeaponDef {
                Power = 4, Name = "Gravity Gun",
                Blurb = "Slow bullets that drag every other fighter towards them.",
                Bases = new string[] { "blackhole", "hole", "grenadelauncher", "pistol" } },

            new PlusWeaponDef {
                Power = 5, Name = "Super Sword",
                Blurb = "Sword with a shockwave, and a giant beam every 3rd swing.",
                Bases = new string[] { "goldensword", "lasersword", "sword", "whip" }, Melee = true },
        };

        private static bool logged;

        public static PlusWeaponDef Def(int power)
        {
            foreach (var d in All)
                if (d.Power == power) return d;
            return All[0];
        }

        // ------------------------------------------------------------
        // Tell which PLUS weapon a pickup was.

        /// <summary>Which power a weapon pickup is, judged by the name of the
        /// weapon child it points at.</summary>
        public static int PowerForPickup(int weaponId)
        {
            foreach (Controller c in Object.FindObjectsOfType<Controller>())
            {
                if (!c) continue;
                Weapons holder = c.GetComponentInChildren<Weapons>(true);
                if (!holder || weaponId < 0 || weaponId >= holder.transform.childCount) continue;

                string n = Clean(holder.transform.GetChild(weaponId).name);
                foreach (PlusWeaponDef d in All)                      // one of our clones, named by its tag
                    if (d.Power != PlusWeaponId.Off && n == Tag(d.Power).ToLower()) return d.Power;
                if (n.Contains("sniper") || n.Contains("deagle") || n.Contains("revolver")) return PlusWeaponId.Megablaster;
                if (n.Contains("bouncer") || n.Contains("balllauncher") || n.Contains("uzi")) return PlusWeaponId.BouncyGun;
                if (n.Contains("rpg")) return PlusWeaponId.RocketFists;                      // the Rocket Fists
                if (n.Contains("blackhole") || n.Contains("grenadelauncher")) return PlusWeaponId.GravityGun;
                if (n.Contains("goldensword") || n.Contains("lasersword") || n.Contains("sword")) return PlusWeaponId.SuperSword;
                return PlusWeaponId.Off;                                             // a plain game gun
            }
            return PlusWeaponId.Off;
        }

        // ------------------------------------------------------------
        // Give a fighter a PLUS weapon.

        /// <summary>Puts the chosen PLUS weapon in a fighter's hand, building it first
        /// if this fighter does not have it yet. Returns false if it cannot be done.</summary>
        public static bool Give(Controller c, int power, bool loud)
        {
            if (!c) return false;
            PlusFighter pf = c.GetComponent<PlusFighter>();
            Fighting f = c.GetComponent<Fighting>();
            if (!pf || !f) return false;

            // An AI you damage loses control and can never pick anything up again.
            if (c.isAI && !c.HasControl) new Traverse(c).Field("mHasControl").SetValue(true);

            if (power == PlusWeaponId.Off || power == PlusWeaponId.RocketFists)
            {   // punches need no new weapon: just flip the flag Update() reads
                pf.Power = power;
                pf.WeaponChild = -1;
                if (f.weapon) f.ThrowWeapon(true);
                return true;
            }

            int slot = EnsureClone(c, power);
            if (slot < 0)
            {
                if (loud) Debug.LogWarning("[Stick Fight PLUS] couldn't build " + Def(power).Name);
                return false;
            }

            pf.Power = power;
            pf.WeaponChild = slot;
            f.PickUpWeapon(slot, null);   // the game puts it in the hand
            return true;
        }

        /// <summary>Pick a weapon up without changing it in hand: used by the crate mode,
        /// which drops it in instead. Returns the child slot, or -1.</summary>
        public static int PreparePickup(Controller c, int power)
        {
            if (!c || power == PlusWeaponId.Off || power == PlusWeaponId.RocketFists) return -1;
            PlusFighter pf = c.GetComponent<PlusFighter>();
            if (!pf) return -1;
            int slot = EnsureClone(c, power);
            if (slot < 0) return -1;
            pf.Power = power;
            pf.WeaponChild = slot;
            return slot;
        }

        private static string Tag(int power) { return "Plus" + Def(power).Name.Replace(" ", ""); }

        /// <summary>Builds one PLUS weapon for one fighter and returns its child slot.
        /// It copies a weapon already in the fighter, never one of our own clones,
        /// and puts the copy in a new last slot.</summary>
        private static int EnsureClone(Controller c, int power)
        {
            Weapons holder = c.GetComponentInChildren<Weapons>(true);
            if (!holder) return -1;
            Transform root = holder.transform;
            string tag = Tag(power);

            for (int i = 0; i < root.childCount; i++)                 // already made?
                if (root.GetChild(i).name.EndsWith(tag)) return i;

            // The first build lists the fighter's weapon children once.
            if (!logged)
            {
                logged = true;
                System.Text.StringBuilder sb = new System.Text.StringBuilder("[Stick Fight PLUS] weapons on the fighter: ");
                for (int i = 0; i < root.childCount; i++) sb.Append(i + "=" + root.GetChild(i).name + "  ");
                Debug.Log(sb.ToString());
            }

            PlusWeaponDef def = Def(power);
            GameObject baseWeapon = FindBase(root, def);
            if (!baseWeapon) return -1;

            GameObject clone = Object.Instantiate(baseWeapon);
            clone.transform.SetParent(root, false);
            clone.transform.localPosition = baseWeapon.transform.localPosition;
            clone.transform.localRotation = baseWeapon.transform.localRotation;
            clone.transform.localScale = baseWeapon.transform.localScale;
            clone.SetActive(false);

            int slot = root.childCount - 1;                           // the clone sits last
            clone.name = slot + " " + tag;

            Weapon w = clone.GetComponent<Weapon>();
            if (!w) { Object.Destroy(clone); return -1; }
            Tune(w, power);
            DressWeapon(clone, power);
            Debug.Log("[Stick Fight PLUS] built " + def.Name + " from '" + baseWeapon.name + "' as child " + slot);
            return slot;
        }

        /// <summary>Puts the PLUS weapon's own colours on it.</summary>
        private static void DressWeapon(GameObject weapon, int power)
        {
            Color[] cols;
            switch (power)
            {
                case PlusWeaponId.Megablaster:
                    cols = new Color[] { new Color(1f, 0.58f, 0.03f), new Color(1f, 0.90f, 0.18f), new Color(0.35f, 0.12f, 0.02f) };
                    break;
                case PlusWeaponId.BouncyGun:
                    cols = new Color[] { new Color(0.25f, 1f, 0.08f), new Color(0.02f, 0.8f, 1f), new Color(0.06f, 0.2f, 0.55f) };
                    break;
                case PlusWeaponId.GravityGun:
                    cols = new Color[] { new Color(0.52f, 0.05f, 1f), new Color(0.02f, 1f, 1f), new Color(0.14f, 0.01f, 0.3f) };
                    break;
                case PlusWeaponId.SuperSword:
                    cols = new Color[] { new Color(0.05f, 0.95f, 1f), Color.white, new Color(0.05f, 0.25f, 0.85f) };
                    break;
                default:
                    return;   // Rocket Fists never goes through here
            }
            int i = 0;
            foreach (Renderer r in weapon.GetComponentsInChildren<Renderer>(true))
            {
                Material[] mats = r.sharedMaterials;
                Material[] next = new Material[mats.Length];
                for (int m = 0; m < mats.Length; m++) next[m] = PlusDraw.Copy(mats[m], cols[i++ % cols.Length]);
                r.sharedMaterials = next;   // our own copies, so the stock weapon keeps its look
            }
        }

        private static string Clean(string childName)
        {
            string[] head = childName.Split(' ');                     // "12 plusSniper"
            string rest = head.Length > 1 ? childName.Substring(head[0].Length) : childName;
            return rest.Trim().Replace(" ", "").ToLower();
        }

        /// <summary>The first game weapon wanted, excluding our clones.</summary>
        private static GameObject FindBase(Transform root, PlusWeaponDef def)
        {
            // 1. A weapon whose name matches one of the wanted bases, in order.
            foreach (string want in def.Bases)
            {
                for (int i = 0; i < root.childCount; i++)
                {
                    Transform ch = root.GetChild(i);
                    if (ch.name.StartsWith("Plus") || ch.name.Contains(" Plus")) continue;
                    if (Clean(ch.name).Contains(want) && ch.GetComponent<Weapon>()) return ch.gameObject;
                }
            }
            // 2. Any gun that fires, or any swung melee weapon.
            for (int i = 0; i < root.childCount; i++)
            {
                Weapon w = root.GetChild(i).GetComponent<Weapon>();
                if (!w || root.GetChild(i).name.Contains("Plus")) continue;
                if (def.Melee && !w.isGun && w.swingTime > 0f) return w.gameObject;
                if (!def.Melee && w.isGun && w.projectile) return w.gameObject;
            }
            return null;
        }

        /// <summary>Settings that have to be right for a weapon to be worth using.</summary>
        private static void Tune(Weapon w, int power)
        {
            w.isBossOnly = false;
            w.loseWeaponAfter = 0f;
            w.loseWeaponOnReload = false;
            w.switchToWeaponOnDisable = -1;
            w.cantShootNextFor = 0f;
            w.isCharged = false;
            w.isEnergyBased = false;
            w.secondsOfUse = 9999f;
            w.shotsBeforeReload = 0;
            w.shootAllBullets = false;

            switch (power)
            {
                case PlusWeaponId.Megablaster:
                    w.cd = 0.50f;
                    w.spread = 0.015f;
                    w.startBullets = 14;
                    w.fullAuto = false;
                    w.screenShakeAmount = 16f;
                    w.recoil *= 0.55f;                    // so it does not hurl its owner
                    w.torsoRecoil *= 0.55f;
                    break;

                case PlusWeaponId.BouncyGun:
                    w.cd = 0.14f;
                    w.spread = 0.06f;
                    w.startBullets = 30;
                    w.fullAuto = true;
                    w.screenShakeAmount = 3f;
                    w.recoil *= 0.5f;                     // so it does not hurl its owner
                    w.torsoRecoil *= 0.5f;
                    break;

                case PlusWeaponId.GravityGun:
                    w.cd = 1.10f;
                    w.spread = 0f;
                    w.startBullets = 8;
                    w.fullAuto = false;
                    w.screenShakeAmount = 8f;
                    break;

                case PlusWeaponId.SuperSword:
                    w.cd = 0.30f;
                    w.startBullets = 9999;
                    w.swingForceMultiplier *= 1.5f;
                    w.movementMultiplier = Mathf.Max(w.movementMultiplier, 1.1f);
                    if (w.swingTime > 0f) w.swingTime *= 0.85f;
                    break;
            }
        }

        // ------------------------------------------------------------
        // Bullet changes are applied after the bullet's own Start.

        [HarmonyPatch(typeof(ProjectileCollision), "Start")]
        internal static class BulletPatch
        {
            private static void Postfix(ProjectileCollision __instance)
            {
                Controller owner = __instance.damager;
                if (!owner) return;
                PlusFighter pf = owner.GetComponent<PlusFighter>();
                if (!pf || pf.Power == PlusWeaponId.Off) return;

                Fighting f = owner.GetComponent<Fighting>();
                if (!f || !f.weapon) return;
                if (!f.weapon.gameObject.name.Contains("Plus")) return;   // a held game gun keeps stock bullets

                try { Dress(pf.Power, __instance); }
                catch (System.Exception e) { Debug.LogWarning("[Stick Fight PLUS] bullet: " + e.Message); }
            }
        }

        /// <summary>Applies a PLUS weapon's bullet changes: bigger, harder-hitting
        /// Mega Blaster bullets, bouncing Bouncy Gun bullets, or slow Gravity Gun
        /// bullets that pull fighters in.</summary>
        public static void Dress(int power, ProjectileCollision pc)
        {
            GameObject go = pc.gameObject;
            RayCastForward fwd = go.GetComponent<RayCastForward>();
            switch (power)
            {
                case PlusWeaponId.Megablaster:
                    pc.damage *= 2.2f;
                    pc.force *= 1.8f;
                    pc.torsoForce *= 1.8f;
                    if (fwd) fwd.speed *= 1.15f;
                    Grow(go, 1.7f);
                    break;
                case PlusWeaponId.BouncyGun:
                    pc.damage *= 0.8f;
                    if (fwd) fwd.speed *= 1.1f;
                    Bouncy(pc, fwd, 10);
                    break;
                case PlusWeaponId.GravityGun:
                    pc.damage *= 0.4f;
                    pc.force *= 0.3f;
                    pc.torsoForce *= 0.3f;
                    if (fwd) fwd.speed *= 0.3f;
                    Bouncy(pc, fwd, 99);
                    Grow(go, 1.6f);
                    go.AddComponent<PlusGravityWell>().Owner = pc.damager;
                    Object.Destroy(go, 3.5f);                     // so they don't pile up
                    break;
            }
        }

        private static void Grow(GameObject go, float k)
        {
            if (go.transform.childCount > 0) go.transform.GetChild(0).localScale *= k;
        }

        /// <summary>Gives a bullet a ProjectileBounce, adding one if it has none,
        /// and wires it to the bullet's ray caster and collision.</summary>
        private static void Bouncy(ProjectileCollision pc, RayCastForward fwd, int bounces)
        {
            ProjectileBounce b = pc.GetComponent<ProjectileBounce>();
            if (!b) b = pc.gameObject.AddComponent<ProjectileBounce>();
            b.bounces = bounces;
            b.loseTeamOnBounce = false;                 // keeps its team after a bounce
            Traverse t = Traverse.Create(b);            // its fields are all non-public
            t.Field("rayCaster").SetValue(fwd);
            t.Field("collision").SetValue(pc);
            if (t.Field("bounceEvent").GetValue() == null) t.Field("bounceEvent").SetValue(new UnityEvent());
            Traverse.Create(pc).Field("bounce").SetValue(b);
        }
    }

    /// <summary>Pulls every fighter towards the bullet it is flying with.</summary>
    public sealed class PlusGravityWell : MonoBehaviour
    {
        public Controller Owner;
        public float Radius = 6f;
        public float Pull = 55f;

        private void FixedUpdate()
        {
            foreach (Collider col in Physics.OverlapSphere(transform.position, Radius))
            {
                if (!col || col.isTrigger) continue;
                BodyPart bp = col.GetComponent<BodyPart>();
                if (!bp) continue;
                if (Owner && bp.transform.root == Owner.transform) continue;   // not the shooter
                Rigidbody rb = col.attachedRigidbody;
                if (!rb || rb.isKinematic) continue;

                Vector3 toward = transform.position - rb.worldCenterOfMass;
                toward.x = 0f;                                    // the game plays in the y-z plane
                float d = Mathf.Clamp(toward.magnitude, 0.6f, Radius);
                if (toward.sqrMagnitude < 1e-4f) continue;
                rb.AddForce(toward.normalized * (Pull / d), ForceMode.Acceleration);
            }
        }
    }

    /// <summary>A short-lived shape that grows, fades and then removes itself.</summary>
    public sealed class PlusFlash : MonoBehaviour
    {
        public static void Spawn(string shape, Vector3 at, Vector3 up, float from, float to,
                                 float life, Material mat, int layer)
        {
            Spawn(shape, at, up, from, to, life, mat, layer, Vector3.forward);
        }

        public static void Spawn(string shape, Vector3 at, Vector3 up, float from, float to,
                                 float life, Material mat, int layer, Vector3 dir)
        {
            GameObject go = PlusDraw.Piece(shape, mat, layer);
            at.x -= 0.1f;                         // towards the camera
            go.transform.position = at;
            // Turned to point along the given direction.
            float ang = Mathf.Atan2(dir.y, dir.z) * Mathf.Rad2Deg;
            go.transform.rotation = Quaternion.LookRotation(-Vector3.right, Vector3.up)
                                  * Quaternion.Euler(0f, 0f, ang);
            go.transform.localScale = Vector3.one * from;

            PlusFlash f     = go.AddComponent<PlusFlash>();
            f.from          = from;
            f.to            = to;
            f.life          = Mathf.Max(life, 0.05f);
            f.mat           = mat;
            f.start         = mat ? mat.color : Color.white;
        }

        private float t;
        private float life;
        private float from;
        private float to;
        private Material mat;
        private Color start;

        private void Update()
        {
            // Grows from 'from' towards 'to' while shrinking away and fading out
            // over its life, then removes itself.
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            float s = Mathf.Lerp(from, to, k) * (1f - k * k);
            transform.localScale = new Vector3(s, s, s);

            if (mat && mat.HasProperty("_Color"))
            {
                Color c = start;
                c.a = 1f - k;
                mat.color = c;
            }

            if (k < 1f) return;
            if (mat) Object.Destroy(mat);
            Object.Destroy(gameObject);
        }
    }
}
