/*
 * Runs a plugin that saves a skin number for each of four player slots, attaches a PlusFighter
 * component to every controller it finds, and in offline fights randomly upgrades some weapon
 * pickups with a PlusPickup component. Update runs the scans every 0.4 seconds of unscaled time,
 * then reads keys and controller buttons that change the selected target (P1..P4 or everyone) and
 * step skins. CycleSkin writes each change back to the config entries, and Scan reads them again
 * for controllers it has not seen before. OnGUI draws an always-on help strip, a timed toast set
 * by Toast, and a four-card menu while the menu flag is on. PlusDraw builds cached two-sided
 * meshes from simple shapes, copies and tints materials, and makes decoration objects from them.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace StickFightPlus {
    [BepInPlugin(GUID, NAME, VERSION)]
    public sealed class Plugin : BaseUnityPlugin {
        public const string GUID = "dratetec.stickfightplus";
        public const string NAME = "Stick Fight PLUS";
        public const string VERSION = "1.0.0";

        /// <summary>
        /// Set in Awake so other code in the assembly can reach the running plugin, for example to
        /// call AnnouncePower.
        /// </summary>
        internal static Plugin Instance;

        /// <summary>
        /// One entry per player slot, indexed by Controller.playerID 0..3.
        /// </summary>
        private ConfigEntry<int>[] savedSkin;
        private int who = 0;           // 0..3 = P1..P4, 4 = everyone
        private bool menu = false;
        /// <summary>
        /// Starts below zero so no toast is shown at startup, because unscaled time begins at zero.
        /// </summary>
        private float toastUntil = -10f;
        private string toast = "";
        /// <summary>
        /// Unscaled time after which the next scan may run.
        /// </summary>
        private float scanAt = 0f;
        /// <summary>
        /// Instance IDs of pickup objects that have already had their single upgrade roll.
        /// </summary>
        private readonly HashSet<int> seenPickups = new HashSet<int>();

        /// <summary>
        /// Indexed by who, so it must keep exactly five entries to match the modulo-5 cycling;
        /// index 4 means everyone.
        /// </summary>
        private static readonly string[] WhoNames = new string[] { "You (P1)", "Player 2", "Player 3", "Player 4", "Everyone" };

        private void Awake() {
            Instance = this;
            savedSkin = new ConfigEntry<int>[4];
            for (int i = 0; i < 4; i++) {
                // Binds Player1..Player4 under the Skins section with default 0, restricted to
                // valid indices into PlusSkins.All.
                savedSkin[i] = Config.Bind("Skins", "Player" + (i + 1), 0,
                    new ConfigDescription("Skin number for this player (0 = normal).",
                        new AcceptableValueRange<int>(0, PlusSkins.All.Length - 1)));
            }
            // Applies every Harmony patch class found in this assembly.
            new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo("Stick Fight PLUS loaded: M or controller View opens the style menu; PLUS weapons spawn naturally.");
        }

        private void Update() {
            // Throttles the scans: a scan at 1.0 s sets the next one for 1.4 s. Unscaled time
            // keeps this running while the game's time scale is changed.
            if (Time.unscaledTime > scanAt) {
                scanAt = Time.unscaledTime + 0.4f;
                Scan();
                ScanWorldWeapons();
            }

            // The scans above still run while chat is open, but hotkeys stop so that typed letters
            // such as M do not toggle the menu.
            if (ChatManager.isTyping) return;
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            if (Input.GetKeyDown(KeyCode.F4)) CycleWho();
            // Shift+F5 steps backward through the skins.
            if (Input.GetKeyDown(KeyCode.F5)) CycleSkin(shift ? -1 : 1);
            if (Input.GetKeyDown(KeyCode.F6)) Toast("PLUS weapons fall into the arena. Grab one!");
            if (Input.GetKeyDown(KeyCode.F7) || Input.GetKeyDown(KeyCode.M)) menu = !menu;

            // Controllers: View/Back opens this menu.
            if (Input.GetKeyDown(KeyCode.JoystickButton6)) {
                menu = !menu;
                Toast(menu ? "PLUS menu open! Pick something fun." : "Ready to fight!");
            }

            // These controls work only while the menu is open. Controller buttons 0, 2 and 1 match
            // the A, X and B cards drawn in OnGUI.
            if (menu) {
                if (Input.GetKeyDown(KeyCode.JoystickButton0)) CycleWho();
                if (Input.GetKeyDown(KeyCode.JoystickButton2)) CycleSkin(1);
                if (Input.GetKeyDown(KeyCode.JoystickButton1)) { menu = false; Toast("Ready to fight!"); }

                if (Input.GetKeyDown(KeyCode.RightArrow)) CycleWho();
                // Adds 5 before subtracting so the result never goes negative: who 0 becomes (0 +
                // 4) % 5 = 4, which is Everyone.
                if (Input.GetKeyDown(KeyCode.LeftArrow)) { who = (who + 5 - 1) % 5; Toast("Changing " + WhoNames[who] + "!"); }
                if (Input.GetKeyDown(KeyCode.UpArrow)) CycleSkin(1);
                if (Input.GetKeyDown(KeyCode.DownArrow)) CycleSkin(-1);
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) { menu = false; Toast("Ready to fight!"); }
            }
        }

        private void CycleWho() {
            // Wraps from 4 (Everyone) back to 0 (P1).
            who = (who + 1) % 5;
            Toast("Changing " + WhoNames[who] + "!");
        }

        /// <summary>
        /// Attaches PlusFighter at most once per controller, because the GetComponent check skips
        /// controllers that already have one. A player ID outside 0..3 gets skin 0 instead of a
        /// saved value.
        /// </summary>
        private void Scan() {
            ControllerHandler cm = ControllerHandler.Instance;
            if (cm == null || cm.players == null) return;
            foreach (Controller c in cm.players) {
                if (c == null) continue;
                if (c.GetComponent<PlusFighter>() != null) continue;
                PlusFighter f = c.gameObject.AddComponent<PlusFighter>();
                int skin = (c.playerID >= 0 && c.playerID < 4) ? savedSkin[c.playerID].Value : 0;
                f.SetSkin(skin);
            }
        }

        // Look for powerful weapon spawns in the arena and maybe make them PLUS versions.
        private void ScanWorldWeapons() {
            // Upgrades happen only during a fight and never in network matches.
            if (!GameManager.inFight) return;
            if (MatchmakingHandler.IsNetworkMatch) return;
            WeaponPickUp[] found = UnityEngine.Object.FindObjectsOfType<WeaponPickUp>();
            for (int i = 0; i < found.Length; i++) {
                WeaponPickUp wp = found[i];
                if (wp == null) continue;
                // Held pickups are skipped before they are marked as seen, so a weapon picked up
                // early can still get its roll after it is dropped.
                if (wp.GetComponentInParent<Controller>() != null) continue; // already held
                int key = wp.gameObject.GetInstanceID();
                // HashSet.Add returns false for an ID already present, so a spawn that lost its
                // roll is not rolled again on the next 0.4 s scan.
                if (!seenPickups.Add(key)) continue;
                if (wp.GetComponent<PlusPickup>() != null) continue;
                int power = PlusWeapons.PowerForPickup(wp.id);
                // A power of 0 means this pickup id has no PLUS version.
                if (power == PlusWeaponId.Off) continue;
                // Random.value lies in [0, 1], so about 45% of eligible spawns are upgraded.
                if (UnityEngine.Random.value > 0.45f) continue; // some spawns stay normal
                wp.gameObject.AddComponent<PlusPickup>().Setup(power);
            }
        }

        /// <summary>
        /// Returns the controllers that match who, or all of them when who is 4. Returns an empty
        /// list when there is no handler.
        /// </summary>
        private List<Controller> Targets() {
            List<Controller> list = new List<Controller>();
            ControllerHandler cm = ControllerHandler.Instance;
            if (cm == null || cm.players == null) return list;
            foreach (Controller c in cm.players) {
                if (c == null) continue;
                if (who == 4 || c.playerID == who) list.Add(c);
            }
            return list;
        }

        /// <summary>
        /// Steps every target's skin by dir, saves each result to the config, then shows a toast
        /// naming the new look.
        /// </summary>
        private void CycleSkin(int dir) {
            List<Controller> targets = Targets();
            // An empty target list stops here, so the targets[0] access below is reached only when
            // the list has at least one entry.
            if (targets.Count == 0) { Toast(WhoNames[who] + " has not joined yet!"); return; }
            string applied = "";
            foreach (Controller c in targets) {
                PlusFighter f = c.GetComponent<PlusFighter>();
                if (f == null) continue;
                // Any range handling for the new value belongs to SetSkin; the saved value is read
                // back from f.Skin afterwards.
                f.SetSkin(f.Skin + dir);
                applied = PlusSkins.Get(f.Skin).Name;
                if (c.playerID >= 0 && c.playerID < 4) savedSkin[c.playerID].Value = f.Skin;
            }
            // A fighter the 0.4 s scan has not reached yet has no PlusFighter: with none changed
            // there is nothing to tell, and under Everyone the first may still lack one.
            if (applied.Length == 0) return;
            PlusFighter firstFighter = targets[0].GetComponent<PlusFighter>();
            SkinDef first = PlusSkins.Get(firstFighter != null ? firstFighter.Skin : 0);
            // For Everyone the toast names the skin of the last controller processed; for a single
            // player it names the first target's skin.
            Toast(WhoNames[who] + " looks like " + (who == 4 ? applied : first.Name) + "!");
        }

        /// <summary>
        /// Each new toast replaces the previous one and stays visible for 4 seconds of unscaled
        /// time.
        /// </summary>
        private void Toast(string s) { toast = s; toastUntil = Time.unscaledTime + 4f; }

        internal void AnnouncePower(int power) {
            Toast("WOW! You found " + PlusWeapons.Def(power).Name + "!");
        }

        // ---------------------------------------------------------------
        // Bright little kids' menu.
        // ---------------------------------------------------------------

        private GUIStyle boxStyle, lineStyle, titleStyle, heroStyle, cardTitleStyle, cardValueStyle, hintStyle;

        /// <summary>
        /// Draws a solid rectangle by tinting the white texture through GUI.color. The old color is
        /// restored so later draws are not tinted.
        /// </summary>
        private static void Fill(Rect r, Color color) {
            Color old = GUI.color; GUI.color = color;
            GUI.DrawTexture(r, Texture2D.whiteTexture); GUI.color = old;
        }

        /// <summary>
        /// Draws a near-white frame 5 px wider on every side, then the coloured card. The button
        /// letter sits in a 64 px column on the left, with the title and value to the right of x +
        /// 92.
        /// </summary>
        private void Card(Rect r, Color color, string button, string title, string value) {
            Rect shadow = new Rect(r.x - 5f, r.y - 5f, r.width + 10f, r.height + 10f);
            Fill(shadow, new Color(1f, 1f, 1f, 0.95f));
            Fill(r, color);
            GUI.Label(new Rect(r.x + 18f, r.y + 10f, 64f, r.height - 20f), button, heroStyle);
            GUI.Label(new Rect(r.x + 92f, r.y + 12f, r.width - 106f, 34f), title, cardTitleStyle);
            GUI.Label(new Rect(r.x + 92f, r.y + 48f, r.width - 106f, r.height - 54f), value, cardValueStyle);
        }

        private void OnGUI() {
            // Styles are built lazily on the first OnGUI call, because Unity allows GUI.skin to be
            // used only inside OnGUI.
            if (boxStyle == null) {
                boxStyle = new GUIStyle(GUI.skin.box) { fontSize = 18, alignment = TextAnchor.MiddleCenter, wordWrap = true };
                lineStyle = new GUIStyle(GUI.skin.label) { fontSize = 18, alignment = TextAnchor.MiddleLeft };
                titleStyle = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                heroStyle = new GUIStyle(GUI.skin.label) { fontSize = 38, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                cardTitleStyle = new GUIStyle(GUI.skin.label) { fontSize = 20, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
                cardValueStyle = new GUIStyle(GUI.skin.label) { fontSize = 25, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
                hintStyle = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            }

            // Shows the first target's skin name, or "-" when nobody matches or the fighter
            // component is not attached yet.
            string look = "-";
            List<Controller> targets = Targets();
            if (targets.Count > 0 && targets[0].GetComponent<PlusFighter>() != null) {
                look = PlusSkins.Get(targets[0].GetComponent<PlusFighter>().Skin).Name;
            }

            // always-on tiny help strip
            Fill(new Rect(10f, 40f, 270f, 58f), new Color(0.18f, 0.10f, 0.38f, 0.88f));
            GUI.Label(new Rect(18f, 42f, 254f, 28f), "STICK FIGHT PLUS!", titleStyle);
            GUI.Label(new Rect(18f, 69f, 254f, 24f), "M / controller VIEW = style menu", hintStyle);

            if (Time.unscaledTime < toastUntil) {
                // The width is capped at 620 px but shrinks on narrow screens to keep 12 px
                // margins: a 640 px screen gives 616, centred at x = 12.
                float toastWidth = Mathf.Min(620f, Screen.width - 24f);
                Rect tr = new Rect((Screen.width - toastWidth) * 0.5f, Screen.height - 92f, toastWidth, 66f);
                Fill(tr, new Color(1f, 0.78f, 0.12f, 0.96f));
                Color oc = GUI.contentColor; GUI.contentColor = new Color(0.12f, 0.06f, 0.18f);
                GUI.Label(new Rect((Screen.width - toastWidth) * 0.5f + 12f, Screen.height - 88f, toastWidth - 24f, 58f), toast, titleStyle);
                GUI.contentColor = oc;
            }

            // Everything below draws only while the menu is open.
            if (!menu) return;

            // The panel is at most 760 x 590, always leaves at least 16 px on each side, and is
            // centred on the screen.
            float w = Mathf.Min(760f, Screen.width - 32f);
            float h = Mathf.Min(590f, Screen.height - 32f);
            float x = (Screen.width - w) * 0.5f, y = (Screen.height - h) * 0.5f;
            Fill(new Rect(x - 8f, y - 8f, w + 16f, h + 16f), new Color(1f, 0.84f, 0.18f, 0.98f));
            Fill(new Rect(x, y, w, h), new Color(0.15f, 0.07f, 0.30f, 0.98f));

            GUI.Label(new Rect(x + 18f, y + 10f, w - 36f, 48f), "STICK FIGHT PLUS!", heroStyle);
            GUI.Label(new Rect(x + 18f, y + 56f, w - 36f, 28f), "Pick a fighter and give them a funny look!", hintStyle);

            // Two columns with 18 px margins and an 18 px gap, so 3 * 18 + 2 * cardW = w; w = 760
            // gives cardW = 353. The rows start at 98 with an 18 px gap and leave 34 px for the
            // footer; h = 590 gives cardH = 220.
            float cardW = (w - 54f) * 0.5f;
            float cardH = (h - 150f) * 0.5f;
            Card(new Rect(x + 18f, y + 98f, cardW, cardH), new Color(0.12f, 0.55f, 0.95f), "A", "WHO?", WhoNames[who]);
            Card(new Rect(x + 36f + cardW, y + 98f, cardW, cardH), new Color(0.15f, 0.72f, 0.95f), "X", "FUN LOOK", look);
            Card(new Rect(x + 18f, y + 116f + cardH, cardW, cardH), new Color(1f, 0.72f, 0.08f), "!", "PLUS WEAPONS", "They fall into the arena!");
            Card(new Rect(x + 36f + cardW, y + 116f + cardH, cardW, cardH), new Color(0.92f, 0.22f, 0.28f), "B", "ALL DONE", "Back to the fight!");

            GUI.Label(new Rect(x + 16f, y + h - 34f, w - 32f, 24f), "Keyboard: M menu - Left/Right who - Up/Down look - Enter done", hintStyle);
        }
    }

    // ------------------------------------------------------------------
    // Procedurally built little meshes for hats, crowns, halos and wow colors.
    // ------------------------------------------------------------------
    internal static class PlusDraw {
        /// <summary>
        /// Keyed by shape name. The null check on cached rebuilds the entry when Unity has
        /// destroyed the mesh, because destroyed objects compare equal to null.
        /// </summary>
        private static readonly Dictionary<string, Mesh> Cache = new Dictionary<string, Mesh>();
        /// <summary>
        /// Scratch vertex and index lists that the helpers append to. They are valid only during a
        /// Shape call and are set to null afterwards.
        /// </summary>
        private static List<Vector3> v;
        private static List<int> t;

        public static Mesh Shape(string name) {
            Mesh cached;
            if (Cache.TryGetValue(name, out cached) && cached != null) return cached;

            v = new List<Vector3>();
            t = new List<int>();
            // Coordinates are local units around the origin with y up. An unknown name gets a 0.5
            // square.
            switch (name) {
                case "tophat":
                    Rect(0, 0.05f, 1.55f, 0.14f);
                    Rect(0, 0.42f, 0.95f, 0.72f);
                    break;
                case "wizardhat":
                    Rect(0, 0.05f, 1.75f, 0.13f);
                    Tri(new Vector2(-0.62f, 0.08f), new Vector2(0.62f, 0.08f), new Vector2(0.10f, 0.95f));
                    Tri(new Vector2(0f, 0.75f), new Vector2(0.28f, 0.84f), new Vector2(0.34f, 1.45f));
                    break;
                case "crown":
                    Rect(0, 0.14f, 1.10f, 0.28f);
                    // Places four spikes centred at x = -0.41, -0.135, 0.14 and 0.415, spaced
                    // 0.275 apart across the band.
                    for (int i = 0; i < 4; i++) {
                        float px = -0.41f + i * 0.275f;
                        Tri(new Vector2(px - 0.12f, 0.26f), new Vector2(px + 0.12f, 0.26f), new Vector2(px, 0.72f));
                    }
                    break;
                case "horns":
                    Tri(new Vector2(-0.52f, 0.00f), new Vector2(-0.16f, 0.06f), new Vector2(-0.78f, 0.78f));
                    Tri(new Vector2(0.52f, 0.00f), new Vector2(0.16f, 0.06f), new Vector2(0.78f, 0.78f));
                    break;
                case "halo":
                    Ring(0.60f, 0.11f, 26);
                    break;
                case "visor":
                    Quad(new Vector2(-0.78f, 0.16f), new Vector2(0.84f, 0.30f), new Vector2(0.84f, -0.02f), new Vector2(-0.78f, -0.14f));
                    break;
                case "hardhat":
                    Fan(Vector2.zero, 0.74f, 0f, 180f, 14);
                    Rect(0, -0.02f, 1.9f, 0.14f);
                    break;
                case "antenna":
                    Rect(0, 0.38f, 0.10f, 0.76f);
                    Fan(new Vector2(0, 0.84f), 0.17f, 0f, 360f, 12);
                    break;
                case "star":
                    Tri(new Vector2(0f, 0.50f), new Vector2(0.22f, 0f), new Vector2(-0.22f, 0f));
                    Tri(new Vector2(0f, -0.50f), new Vector2(-0.22f, 0f), new Vector2(0.22f, 0f));
                    break;
                case "flame":
                    Tri(new Vector2(-0.3f, -0.1f), new Vector2(0.3f, -0.1f), new Vector2(0f, 0.85f));
                    Fan(new Vector2(0f, -0.1f), 0.30f, 180f, 360f, 10);
                    break;
                case "wave":
                    Arc(0.90f, 0.20f, -70f, 70f, 16);
                    break;
                case "ringburst":
                    Ring(0.90f, 0.16f, 22);
                    break;
                default:
                    Rect(0, 0, 0.5f, 0.5f);
                    break;
            }
            Mesh m = new Mesh();
            m.name = "plus-" + name;
            m.vertices = v.ToArray();
            m.triangles = t.ToArray();
            // Every normal points along +Z, matching the flat XY layout of the shapes.
            Vector3[] normals = new Vector3[v.Count];
            for (int i = 0; i < normals.Length; i++) normals[i] = Vector3.forward;
            m.normals = normals;
            m.RecalculateBounds();
            v = null; t = null;
            Cache[name] = m;
            return m;
        }

        /// <summary>
        /// Builds an axis-aligned rectangle centred on (cx, cy).
        /// </summary>
        private static void Rect(float cx, float cy, float w, float h) {
            float hw = w * 0.5f, hh = h * 0.5f;
            Quad(new Vector2(cx - hw, cy + hh), new Vector2(cx + hw, cy + hh), new Vector2(cx + hw, cy - hh), new Vector2(cx - hw, cy - hh));
        }
        /// <summary>
        /// Splits the quad along the a-c diagonal into two triangles.
        /// </summary>
        private static void Quad(Vector2 a, Vector2 b, Vector2 c, Vector2 d) { Tri(a, b, c); Tri(a, c, d); }
        /// <summary>
        /// Adds each triangle with both windings so it shows from either side whatever the vertex
        /// order. Triangles never share vertices, so every call adds three vertices.
        /// </summary>
        private static void Tri(Vector2 a, Vector2 b, Vector2 c) {
            int i = v.Count;
            v.Add(a); v.Add(b); v.Add(c);
            t.Add(i); t.Add(i + 1); t.Add(i + 2);
            t.Add(i); t.Add(i + 2); t.Add(i + 1);
        }
        /// <summary>
        /// Builds a pie of segs wedges from centre c. The hardhat uses 0..180 degrees for an upper
        /// half disc, and the antenna tip uses 0..360 for a full disc.
        /// </summary>
        private static void Fan(Vector2 c, float r, float fromDeg, float toDeg, int segs) {
            float step = (toDeg - fromDeg) / segs;
            for (int s = 0; s < segs; s++) {
                float a0 = (fromDeg + step * s) * Mathf.Deg2Rad;
                float a1 = (fromDeg + step * (s + 1)) * Mathf.Deg2Rad;
                Tri(c, c + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * r, c + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * r);
            }
        }
        private static void Ring(float r, float thick, int segs) { Arc(r, thick, 0f, 360f, segs); }
        /// <summary>
        /// Builds a band between radius r - thick/2 and r + thick/2. The halo's 0.60 and 0.11 give
        /// 0.545..0.655 in 26 segments of about 13.85 degrees each.
        /// </summary>
        private static void Arc(float r, float thick, float fromDeg, float toDeg, int segs) {
            float step = (toDeg - fromDeg) / segs;
            float ri = r - thick * 0.5f, ro = r + thick * 0.5f;
            for (int s = 0; s < segs; s++) {
                float a0 = (fromDeg + step * s) * Mathf.Deg2Rad;
                float a1 = (fromDeg + step * (s + 1)) * Mathf.Deg2Rad;
                Vector2 d0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0));
                Vector2 d1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1));
                Quad(d0 * ro, d1 * ro, d1 * ri, d0 * ri);
            }
        }

        /// <summary>
        /// Clones the given material. When none is given, it uses the first shader that Shader.Find
        /// locates in the listed order, and returns null if none is found.
        /// </summary>
        public static Material Copy(Material from, Color c) {
            Material m;
            if (from != null) {
                m = new Material(from);
            } else {
                string[] names = { "Diffuse", "Sprites/Default", "Unlit/Color", "Standard" };
                Shader shader = null;
                for (int i = 0; i < names.Length; i++) {
                    shader = Shader.Find(names[i]);
                    if (shader != null) break;
                }
                if (shader == null) return null;
                m = new Material(shader);
            }
            m.name = "PlusMat";
            Tint(m, c);
            return m;
        }

        /// <summary>
        /// Sets only the colour properties the shader actually has. Emission gets 35% of the colour
        /// so it brightens without washing out.
        /// </summary>
        public static void Tint(Material m, Color c) {
            if (m == null) return;
            if (m.HasProperty("_Color")) m.color = c;
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", c);
            if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", c * 0.35f);
        }

        /// <summary>
        /// The mesh comes from the shared cache and the material is assigned as sharedMaterial, so
        /// tinting that material changes every piece that uses it.
        /// </summary>
        public static GameObject Piece(string shape, Material mat, int layer) {
            GameObject go = new GameObject("PlusDeco_" + shape);
            go.layer = layer;
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = Shape(shape);
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.receiveShadows = false;
            return go;
        }

        /// <summary>
        /// The hue cycles with scaled Time.time, taking 1/speed seconds per loop: speed 0.5 gives a
        /// 2 s rainbow. The offset shifts the starting hue.
        /// </summary>
        public static Color Rainbow(float speed, float offset) {
            return Color.HSVToRGB(Mathf.Repeat(Time.time * speed + offset, 1f), 0.9f, 1f);
        }
    }
}
