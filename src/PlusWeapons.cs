/*
 * Keeps a table of PLUS weapons keyed by Power and turns a fighter's vanilla weapon children into
 * tuned, recoloured copies. Give and PreparePickup both go through EnsureClone, which either finds
 * an earlier copy by its name tag or instantiates a base weapon as the last child of the fighter's
 * Weapons transform; Tune then rewrites that copy's Weapon numbers and DressWeapon swaps in tinted
 * materials. The chosen power and child index are stored on the fighter's PlusFighter. When a
 * bullet starts, BulletPatch checks that the held weapon's name contains "Plus" and has Dress tag
 * and reshape it, and BulletHitPatch reads that tag when the bullet lands to freeze or chain. That
 * "Plus" in a child's name is the shared marker: copies get it, base search skips it and bullet
 * dressing requires it.
 */
using System.Linq;
using UnityEngine;
using HarmonyLib;

namespace StickFightPlus
{
    /// <summary>
    /// The PLUS weapon ids and every number about what they do.
    /// </summary>
    internal static class PlusWeapons
    {
        /// <summary>
        /// Each entry's Power equals its index, but Def searches by Power, so lookups do not rely
        /// on that. Bases are substrings tried in order against cleaned child names. An empty Bases
        /// list, as on powers 0 and 2, leaves only the kind-based fallback. Melee decides which
        /// kind that fallback looks for.
        /// </summary>
        public static readonly PlusWeaponDef[] All =
        {
            new PlusWeaponDef { Power = 0, Name = "No PLUS weapon",
                Blurb = "Normal Stick Fight weapons.", Bases = new string[0] },

            new PlusWeaponDef { Power = 1, Name = "Mega Blaster",
                Blurb = "The sniper, but it fires THREE huge bullets at once.",
                Bases = new[] { "sniper", "deagle", "revolver", "pistol" } },

            new PlusWeaponDef { Power = 2, Name = "Rocket Fists",
                Blurb = "No gun: your punches explode and rocket you forward.",
                Bases = new string[0] },

            new PlusWeaponDef { Power = 3, Name = "Bouncy Gun",
                Blurb = "Fast gun whose bullets bounce off everything 10 times.",
                Bases = new[] { "bouncer", "balllauncher", "uzi", "pistol" } },

            new PlusWeaponDef { Power = 4, Name = "Gravity Gun",
                Blurb = "Slow bullets that drag every other fighter towards them.",
                Bases = new[] { "blackhole", "hole", "grenadelauncher", "pistol" } },

            new PlusWeaponDef { Power = 5, Name = "Super Sword",
                Blurb = "Sword with a shockwave, and a giant beam every 3rd swing.",
                Bases = new[] { "goldensword", "lasersword", "sword", "whip" }, Melee = true },

            new PlusWeaponDef { Power = 6, Name = "Fire Staff",
                Blurb = "Every swing throws a fireball.",
                Bases = new[] { "spear", "stick", "sword" }, Melee = true },

            new PlusWeaponDef { Power = 7, Name = "Ice Staff",
                Blurb = "Every swing shoots ice that freezes.",
                Bases = new[] { "spear", "stick", "sword" }, Melee = true },

            new PlusWeaponDef { Power = 8, Name = "Thunder Staff",
                Blurb = "Every swing shoots lightning that jumps to the next guy.",
                Bases = new[] { "spear", "stick", "sword" }, Melee = true },

            new PlusWeaponDef { Power = 9, Name = "Wind Staff",
                Blurb = "Every swing blows people far away.",
                Bases = new[] { "spear", "stick", "sword" }, Melee = true },

            new PlusWeaponDef { Power = 10, Name = "Freeze Ray",
                Blurb = "Bullets freeze whoever they hit.",
                Bases = new[] { "pistol", "revolver" } },

            new PlusWeaponDef { Power = 11, Name = "Zapper",
                Blurb = "Fast bullets with chain lightning.",
                Bases = new[] { "uzi", "pistol" } },

            new PlusWeaponDef { Power = 12, Name = "Splitter",
                Blurb = "Every shot splits into FIVE bullets.",
                Bases = new[] { "shotgun", "pistol" } },
        };

        /// <summary>
        /// Static, so the child-name dump in EnsureClone happens once per process, not once per
        /// fighter.
        /// </summary>
        private static bool logged;

        /// <summary>Staff ids.</summary>
        public static bool IsStaff(int power) => power >= 6 && power <= 9;

        /// <summary>
        /// Linear scan. An unknown power returns All[0], so for example Tag(99) gives the no-weapon
        /// tag and Tune and DressWeapon treat it like power 0.
        /// </summary>
        public static PlusWeaponDef Def(int power)
        {
            foreach (var w in All) if (w.Power == power) return w;
            return All[0];
        }

        // ---- a random PLUS weapon for ammo boxes -------------------------------------------

        /// <summary>
        /// What weapon is in this pickup, and what kind of PLUS weapon suits it. Judged by the
        /// weapon child the pickup points at on a fighter.
        /// </summary>
        public static int PowerForPickup(int weaponId)
        {
            // The first live Controller whose Weapons has a child at weaponId decides the result,
            // since every path inside the loop returns. Fighters without Weapons, or with too few
            // children, are skipped.
            foreach (var c in Object.FindObjectsOfType<Controller>())
            {
                if (!c) continue;
                var ws = c.GetComponentInChildren<Weapons>(true);
                if (!ws || weaponId < 0 || weaponId >= ws.transform.childCount) continue;

                var t = ws.transform.GetChild(weaponId);
                // For example "7 Golden Sword" becomes "goldensword", so the checks below are
                // case- and space-free substring tests.
                var n = Clean(t.name);
                var w = t.GetComponent<Weapon>();
                // A child without a Weapon component ends the search with 0. Other fighters are
                // not tried.
                if (!w) return PlusWeaponId.Off;

                if (n.Contains("rpg")) return PlusWeaponId.RocketFists;   // RPG: the weapon becomes the Rocket Fists
                if (!w.isGun)
                {
                    // Written as a negation so a NaN swingTime also yields 0. A melee weapon that
                    // never swings gets no PLUS weapon.
                    if (!(w.swingTime > 0f)) return PlusWeaponId.Off;
                    // Random.Range with ints excludes the upper bound, so indices 0 to 4 give an
                    // even pick among the Super Sword and the four staffs.
                    return new[] { 5, 6, 7, 8, 9 }[Random.Range(0, 5)];
                }
                if (!w.projectile) return PlusWeaponId.Off;
                // These two names always map to the Gravity Gun. Any other projectile gun gets an
                // even pick from the six gun powers via indices 0 to 5.
                if (n.Contains("blackhole") || n.Contains("grenadelauncher")) return PlusWeaponId.GravityGun;
                return new[] { 1, 3, 4, 10, 11, 12 }[Random.Range(0, 6)];
            }
            // Reached only when no fighter has a child at weaponId.
            return PlusWeaponId.Off;
        }

        /// <summary>
        /// Equips immediately and returns false when the fighter lacks a PlusFighter or Fighting.
        /// Powers 0 and 2 build nothing: they clear WeaponChild to -1 and throw away any held
        /// weapon. Every other power gets a copy built from FindBase, because baseIdx is -1.
        /// </summary>
        public static bool Give(Controller c, int power, bool loud)
        {
            if (!c) return false;
            var pf = c.GetComponent<PlusFighter>();
            var fight = c.GetComponent<Fighting>();
            if (!pf || !fight) return false;

            // Sets the private control flag through reflection on an AI fighter that currently
            // lacks control, before any weapon change.
            if (c.isAI && !c.HasControl)
                Traverse.Create(c).Field("mHasControl").SetValue(true);

            if (power == PlusWeaponId.Off || power == PlusWeaponId.RocketFists)
            {
                pf.Power = power;
                pf.WeaponChild = -1;
                if (fight.weapon) fight.ThrowWeapon(true);
                return true;
            }

            int idx = EnsureClone(c, power, -1);
            // On failure PlusFighter keeps its previous Power and WeaponChild. loud only decides
            // whether a warning is logged.
            if (idx < 0) { if (loud) Debug.LogWarning($"[Stick Fight PLUS] couldn't build {Def(power).Name}"); return false; }
            pf.Power = power;
            pf.WeaponChild = idx;

            // PlusFighter already names the copy when the pickup runs, so anything reacting to the
            // new weapon sees the PLUS power.
            fight.PickUpWeapon(idx, null);

            return true;
        }

        /// <summary>
        /// For the two-step flow: build our weapon now, and report the child where the game will
        /// find it.
        /// </summary>
        public static int PreparePickup(Controller c, int power, int baseIdx)
        {
            // Unlike Give, this never picks the weapon up; the caller's flow does that with the
            // returned index. It returns -1 for powers 0 and 2, for a missing PlusFighter, or when
            // no copy can be built, and in that case leaves PlusFighter untouched.
            if (!c || power == PlusWeaponId.Off || power == PlusWeaponId.RocketFists) return -1;
            var pf = c.GetComponent<PlusFighter>();
            if (!pf) return -1;
            int idx = EnsureClone(c, power, baseIdx);
            if (idx < 0) return -1;
            pf.Power = power;
            pf.WeaponChild = idx;
            return idx;
        }

        /// <summary>
        /// Power 3 gives "PlusBouncyGun". Def's fallback means an unknown power gets the entry-0
        /// name.
        /// </summary>
        private static string Tag(int power) => "Plus" + Def(power).Name.Replace(" ", string.Empty);

        /// <summary>
        /// Finds or builds a live copy of a vanilla weapon as a new child of the fighter's
        /// weapons, tuned and coloured for this PLUS weapon.
        /// </summary>
        private static int EnsureClone(Controller c, int power, int baseIdx)
        {
            var ws = c.GetComponentInChildren<Weapons>(true);
            if (!ws) return -1;
            var t = ws.transform;

            // An index past the last child, or one naming a PLUS copy, falls back to -1 so a copy
            // is never made from a copy. Negative values pass through and count as no base.
            if (baseIdx >= t.childCount || (baseIdx >= 0 && t.GetChild(baseIdx).name.Contains("Plus")))
                baseIdx = -1;
            // The base index is part of the tag, so each base gets its own copy. Power 1 from
            // child 4 is "PlusMegaBlaster_4", and from FindBase it is "PlusMegaBlaster". EndsWith
            // matches the name after its leading index, so an existing copy is reused instead of
            // rebuilt.
            string tag = Tag(power) + (baseIdx >= 0 ? "_" + baseIdx : "");
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).name.EndsWith(tag)) return i;

            var def = Def(power);

            // Logged once, the first time anyone asks.
            if (!logged)
            {
                logged = true;
                var list = new System.Text.StringBuilder("[Stick Fight PLUS] weapons on the fighter: ");
                for (int i = 0; i < t.childCount; i++) list.Append(i + "=" + t.GetChild(i).name + "  ");
                Debug.Log(list.ToString());
            }

            // A caller-given child is used only if it carries a Weapon. Otherwise FindBase chooses
            // by name and kind.
            GameObject baseGo = baseIdx >= 0 && t.GetChild(baseIdx).GetComponent<Weapon>() != null
                ? t.GetChild(baseIdx).gameObject : FindBase(t, def);
            if (!baseGo) return -1;

            // The copy is parented without keeping world position, and then the base's local
            // transform is copied, so it sits on the fighter exactly like the original. It is made
            // inactive until picked up.
            var go = Object.Instantiate(baseGo);
            go.transform.SetParent(t, false);
            go.transform.localPosition = baseGo.transform.localPosition;
            go.transform.localRotation = baseGo.transform.localRotation;
            go.transform.localScale = baseGo.transform.localScale;
            go.SetActive(false);

            // The copy was just appended, so its index is the last one. The name "idx tag", for
            // example "13 PlusMegaBlaster", has the same leading-index form that Clean strips.
            int idx = t.childCount - 1;
            go.name = idx + " " + tag;                            // the name tags it

            var w = go.GetComponent<Weapon>();
            // A copy without a Weapon is destroyed and -1 is returned, so callers never get an
            // index they cannot equip.
            if (!w) { Object.Destroy(go); return -1; }
            Tune(w, power);
            DressWeapon(go, power);

            Debug.Log($"[Stick Fight PLUS] built {def.Name} from '{baseGo.name}' as child {idx}");
            return idx;
        }

        /// <summary>
        /// Each weapon gets its own colours, copied into fresh materials so the real weapon
        /// keeps its own.
        /// </summary>
        private static void DressWeapon(GameObject weapon, int power)
        {
            // Each power has three colours. Powers 0, 2 and unknown values fall through to default
            // and keep the base materials.
            Color[] c;
            switch (power)
            {
                case PlusWeaponId.Megablaster: c = new[] { new Color(1f, .58f, .03f),
                                                           new Color(1f, .9f, .18f),
                                                           new Color(.35f, .12f, .02f) }; break;
                case PlusWeaponId.BouncyGun: c = new[] { new Color(.25f, 1f, .08f),
                                                         new Color(.02f, .8f, 1f),
                                                         new Color(.06f, .2f, .55f) }; break;
                case PlusWeaponId.GravityGun: c = new[] { new Color(.52f, .05f, 1f),
                                                          new Color(.02f, 1f, 1f),
                                                          new Color(.14f, .01f, .3f) }; break; // dark core
                case PlusWeaponId.SuperSword: c = new[] { new Color(.05f, .95f, 1f),
                                                          Color.white,
                                                          new Color(.05f, .25f, .85f) }; break;
                case 6: c = new[] { new Color(1f, .35f, .05f),
                                    new Color(1f, .85f, .2f),
                                    new Color(.4f, .1f, .02f) }; break;
                case 7: c = new[] { new Color(.6f, .95f, 1f),
                                    Color.white,
                                    new Color(.2f, .5f, .9f) }; break;
                case 8: c = new[] { new Color(1f, .95f, .2f),
                                    new Color(.35f, .2f, .8f),
                                    Color.white }; break;
                case 9: c = new[] { new Color(.75f, 1f, .85f),
                                    new Color(.3f, .8f, .55f),
                                    Color.white }; break;
                case 10: c = new[] { new Color(.55f, .9f, 1f),
                                     Color.white,
                                     new Color(.1f, .4f, .8f) }; break;
                case 11: c = new[] { new Color(1f, .92f, .15f),
                                     new Color(.15f, .15f, .2f),
                                     new Color(.6f, .9f, 1f) }; break;
                case 12: c = new[] { new Color(1f, .3f, .6f),
                                     new Color(1f, .75f, .9f),
                                     new Color(.4f, .05f, .25f) }; break;
                default: return;                                  // punches
            }

            // n runs across every renderer, not per renderer, so the colours cycle over all
            // material slots in order. With four slots, slot 3 wraps back to the first colour.
            int n = 0;
            foreach (var r in weapon.GetComponentsInChildren<Renderer>(true))
            {
                var mats = r.sharedMaterials;
                var fresh = new Material[mats.Length];
                for (int i = 0; i < mats.Length; i++)
                    fresh[i] = PlusDraw.Copy(mats[i], c[n++ % c.Length]);
                // A new array of copies replaces this renderer's list. The copy's renderers share
                // nothing with the base afterwards.
                r.sharedMaterials = fresh;
            }
        }

        /// <summary>'3 Mega Blaster' -> 'megablaster': drops the leading index and the spaces.</summary>
        private static string Clean(string childName)
        {
            // "12 Laser Sword" splits into three parts, and cutting the first part's length leaves
            // " Laser Sword", which becomes "lasersword". Any multi-word name loses its first word
            // whether or not it is an index, so "Laser Sword" alone becomes "sword". A one-word
            // name is only lower-cased.
            var parts = childName.Split(' ');
            // with more than one word the first one is dropped
            return ((parts.Length > 1 ? childName.Substring(parts[0].Length) : childName).Trim()
                .Replace(" ", string.Empty)).ToLower();
        }

        /// <summary>
        /// Names first, in the order the def lists them; then any vanilla weapon of the right
        /// kind. A child that is itself called 'Plus...' is one of ours and is never copied.
        /// </summary>
        private static GameObject FindBase(Transform root, PlusWeaponDef def)
        {
            // Outer order is the def's Bases, so an earlier wanted name wins even if a later one
            // sits at a lower child index. Copies are named "idx Plus...", which the " Plus" test
            // catches.
            foreach (var wanted in def.Bases)
                for (int i = 0; i < root.childCount; i++)
                {
                    var t = root.GetChild(i);
                    if (!t.name.StartsWith("Plus") && !t.name.Contains(" Plus"))
                        if (Clean(t.name).Contains(wanted) && t.GetComponent<Weapon>())
                            return t.gameObject;
                }

            // Fallback takes the lowest-index vanilla weapon of the right kind: for melee, a
            // non-gun that swings; otherwise, a gun with a projectile. It returns null when there
            // is none, and EnsureClone then returns -1.
            for (int i = 0; i < root.childCount; i++)
            {
                var w = root.GetChild(i).GetComponent<Weapon>();
                if (!w || root.GetChild(i).name.Contains("Plus")) continue;
                if (def.Melee && !w.isGun && w.swingTime > 0f) return w.gameObject;
                if (!def.Melee && w.isGun && w.projectile != null) return w.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Every change is a change to the Weapon's own numbers.
        /// </summary>
        private static void Tune(Weapon w, int power)
        {
            // These resets apply to every power, lifting boss-only, timed loss, weapon switching,
            // charging and energy use from whatever the base had.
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

            // cd, spread, ammo and fire mode are set outright. Recoil is scaled from the base, so
            // a base recoil of 10 becomes 5.5 on the Mega Blaster.
            switch (power)
            {
                case PlusWeaponId.Megablaster:
                    w.cd = .5f; w.spread = .015f; w.startBullets = 14; w.fullAuto = false;
                    w.screenShakeAmount = 16f;
                    w.recoil *= .55f; w.torsoRecoil *= .55f;
                    break;
                case PlusWeaponId.BouncyGun:
                    w.cd = .14f; w.spread = .06f; w.startBullets = 30; w.fullAuto = true;
                    w.screenShakeAmount = 3f;
                    w.recoil *= .5f; w.torsoRecoil *= .5f;
                    break;
                case PlusWeaponId.GravityGun:
                    w.cd = 1.1f; w.spread = 0f; w.startBullets = 8; w.fullAuto = false;
                    w.screenShakeAmount = 8f;
                    break;
                case PlusWeaponId.SuperSword:
                    w.cd = .3f; w.startBullets = 9999;
                    w.swingForceMultiplier *= 1.5f;
                    // Max keeps a base movementMultiplier above 1.1. swingTime shrinks only when
                    // positive, so .4 becomes .34.
                    w.movementMultiplier = Mathf.Max(w.movementMultiplier, 1.1f);
                    if (w.swingTime > 0f) w.swingTime *= .85f;
                    break;
                case 6:
                case 7:
                case 8:
                case 9:     // the staffs
                    w.cd = .45f; w.startBullets = 9999;
                    break;
                case 10:    // Freeze Ray
                    w.cd = .4f; w.spread = .02f; w.startBullets = 16; w.fullAuto = false;
                    break;
                case 11:    // Zapper
                    w.cd = .11f; w.spread = .05f; w.startBullets = 45; w.fullAuto = true;
                    w.recoil *= .5f; w.torsoRecoil *= .5f;
                    break;
                case 12:    // Splitter
                    w.cd = .6f; w.spread = .02f; w.startBullets = 12; w.fullAuto = false;
                    break;
                // Powers 0, 2 and unknown values keep only the shared resets above.
                default:    // the rocket fists shoot nothing
                    break;
            }
        }

        // ---- fired: tag the bullet so its hit can be identified --------------------------

        /// <summary>Tags a fresh bullet and changes its numbers for the PLUS weapon that fired it.</summary>
        public static void Dress(int power, ProjectileCollision pc)
        {
            // fwd may be missing; then every speed change is skipped but the rest still applies.
            // The tag is added before any scaling, so a bullet is tagged even if a later step
            // throws into BulletPatch's catch.
            var go = pc.gameObject;
            var fwd = pc.GetComponent<RayCastForward>();
            go.AddComponent<PlusBulletTag>().Power = power;

            // Powers 2 and 5 to 9 only get the tag. The multipliers compound on the prefab's
            // values: a base damage of 50 becomes 110 on the Mega Blaster and 20 on the Gravity
            // Gun.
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
                    pc.damage *= .8f;
                    if (fwd) fwd.speed *= 1.1f;
                    Bouncy(pc, fwd, 10);
                    break;
                case PlusWeaponId.GravityGun:
                    pc.damage *= .4f;
                    pc.force *= .3f;
                    pc.torsoForce *= .3f;
                    if (fwd) fwd.speed *= .3f;
                    Bouncy(pc, fwd, 99);
                    Grow(go, 1.6f);
                    // The well's Owner is the firer, whom PlusGravityWell never pulls. The timed
                    // Destroy bounds the bullet's life whatever its 99 bounces would allow.
                    go.AddComponent<PlusGravityWell>().Owner = pc.damager;
                    Object.Destroy(go, 3.5f);
                    break;
                case 10:    // Freeze Ray
                    pc.damage *= .6f;
                    Grow(go, 1.3f);
                    break;
                case 11:    // Zapper
                    pc.damage *= .7f;
                    if (fwd) fwd.speed *= 1.3f;
                    break;
                case 12:    // Splitter
                    pc.damage *= .55f;
                    Grow(go, .8f);
                    break;
            }
        }

        /// <summary>
        /// Scales the bullet's first child, not its root. A bullet with no children is unchanged,
        /// and a k below 1, as with the Splitter's .8, shrinks it.
        /// </summary>
        private static void Grow(GameObject go, float k)
        {
            if (go.transform.childCount > 0)
                go.transform.GetChild(0).localScale *= k;
        }

        /// <summary>
        /// Reuses the prefab's ProjectileBounce or adds one. A freshly added component has none of
        /// its private links, so the ray caster, collision and bounce event are filled through
        /// reflection. The collision's own bounce field is then pointed at it.
        /// </summary>
        private static void Bouncy(ProjectileCollision pc, RayCastForward fwd, int bounces)
        {
            var bounce = pc.GetComponent<ProjectileBounce>();
            if (!bounce) bounce = pc.gameObject.AddComponent<ProjectileBounce>();
            bounce.bounces = bounces;
            bounce.loseTeamOnBounce = false;

            var tr = Traverse.Create(bounce);
            tr.Field("rayCaster").SetValue(fwd);
            tr.Field("collision").SetValue(pc);
            if (tr.Field("bounceEvent").GetValue() == null)
                tr.Field("bounceEvent").SetValue(new UnityEngine.Events.UnityEvent());
            Traverse.Create(pc).Field("bounce").SetValue(bounce);
        }

        [HarmonyPatch(typeof(ProjectileCollision), "Start")]
        internal static class BulletPatch
        {
            /// <summary>
            /// Runs after ProjectileCollision.Start, once the bullet knows its damager.
            /// </summary>
            private static void Postfix(ProjectileCollision __instance)
            {
                var c = __instance.damager;
                if (!c) return;

                // a player past four gets a mask that skips only their own layer
                if (c.playerID >= 4 && !MatchmakingHandler.IsNetworkMatch)
                {
                    var fwd = __instance.GetComponent<RayCastForward>();
                    if (fwd && !fwd.dontChangeMask)
                        fwd.mask = ~(1 << PlusMorePlayers.LayerFor(c.playerID));
                }

                // Fighters without PlusFighter, or with power 0, fire plain bullets.
                var pf = c.GetComponent<PlusFighter>();
                if (!pf || pf.Power == PlusWeaponId.Off) return;

                // Only a PLUS-built weapon counts. Vanilla weapons fire
                // these same bullet prefabs.
                var fight = c.GetComponent<Fighting>();
                if (!fight || !fight.weapon ||
                    !fight.weapon.gameObject.name.Contains("Plus")) return;

                // A failure is logged as a warning and does not escape the postfix. The tag may
                // already be on the bullet.
                try { Dress(pf.Power, __instance); }
                catch (System.Exception e) { Debug.LogWarning($"[Stick Fight PLUS] bullet: {e.Message}"); }
            }
        }
    }

    /// <summary>Lets the hit-side patches tell one of mine from every other bullet prefab.</summary>
    public sealed class PlusBulletTag : MonoBehaviour { public int Power; }

    /// <summary>
    /// Bullet effects happen at HIT time: the bullet is tagged while it is alive, then
    /// __instance is acted on when it lands.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileCollision), "HitObject")]
    internal static class BulletHitPatch
    {
        /// <summary>
        /// As a prefix this acts before the game's own hit handling. Untagged bullets and hits with
        /// no transform do nothing.
        /// </summary>
        private static void Prefix(ProjectileCollision __instance, RaycastHit hit)
        {
            var tag = __instance.GetComponent<PlusBulletTag>();
            if (!tag || !hit.transform) return;

            // Freeze Ray finds a PlusAbility on the hit object or its parents and freezes it.
            // Roots are compared so the firer is never frozen by their own shot. A bullet with no
            // damager freezes whoever it hits.
            if (tag.Power == 10)
            {
                var ability = hit.transform.GetComponentInParent<PlusAbility>();
                if (ability && (!__instance.damager ||
                    ability.transform.root != __instance.damager.transform.root))
                    ability.Freeze(1.6f);
            }
            else if (tag.Power == 11)
            {
                // a miss is a dud: no chain from the wall it flew into
                var body = hit.transform.GetComponent<BodyPart>();
                // self is the fighter that was hit, so the chain jumps to someone else. It takes
                // the first body part of a third fighter in OverlapSphere's result array, which is
                // not sorted by distance. After one strike it breaks, so each hit chains once.
                var self = hit.transform.GetComponentInParent<Controller>();
                if (body)
                    foreach (var h in Physics.OverlapSphere(hit.point, 6f))
                    {
                        var t = h.GetComponent<BodyPart>();
                        var o = t ? t.GetComponentInParent<Controller>() : null;
                        if (!o || o == self || o == __instance.damager) continue;
                        PlusBlast.Hit(__instance.damager, t.transform.position, Vector3.up,
                            1f, 10f, 8f, 360f);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Rides on a gravity bullet and pulls the limbs of every other fighter near it towards it.
    /// </summary>
    public sealed class PlusGravityWell : MonoBehaviour
    {
        /// <summary>
        /// Owner's own body parts are excluded. Radius and Pull are public and can be changed per
        /// bullet after it is added.
        /// </summary>
        public Controller Owner;
        public float Radius = 6f;
        public float Pull = 55f;

        private void FixedUpdate()
        {
            foreach (var h in Physics.OverlapSphere(transform.position, Radius))
            {
                // Trigger colliders, non-body colliders, the owner's body and kinematic bodies are
                // skipped.
                if (!h || h.isTrigger) continue;
                var body = h.GetComponent<BodyPart>();
                if (!body || (Owner && body.transform.root == Owner.transform)) continue;
                var rb = h.attachedRigidbody;
                if (!rb || rb.isKinematic) continue;

                // The x part is zeroed so the pull stays in the y–z play plane. dist is clamped to
                // between .6 and Radius, so the acceleration Pull/dist runs from 55/6 ≈ 9.2 to
                // 55/.6 ≈ 91.7. A limb 2 units away gets 27.5.
                var dir = transform.position - rb.worldCenterOfMass;
                dir.x = 0f;
                float dist = Mathf.Clamp(dir.magnitude, .6f, Radius);
                // A near-zero direction is skipped because it has no usable normal.
                if (dir.sqrMagnitude < .0001f) continue;
                // Acceleration mode ignores mass, so light and heavy limbs move alike.
                rb.AddForce(dir.normalized * (Pull / dist), ForceMode.Acceleration);
            }
        }
    }

    internal static class PlusWeaponId
    {
        public const int Off = 0, Megablaster = 1, RocketFists = 2, BouncyGun = 3, GravityGun = 4, SuperSword = 5;
    }
}
