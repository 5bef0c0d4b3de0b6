/*
 * Adds a player-options menu and bonus weapon powers on top of the game. Awake binds four config
 * slots per setting and applies the Harmony patch classes. Update rescans the players every 0.4 s,
 * giving each new controller a PlusFighter and a PlusAbility, and rolls a bonus power on loose
 * weapons. While the menu is open, Update reads menu input and routes it through Change to the
 * selected row. The fields who, row, weaponPick and mapPick are shared by input and drawing, so
 * OnGUI always shows what the next key press will change. Scan must attach the two components
 * before ForTargets or the menu can show or edit a player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using InControl;
using UnityEngine;

namespace StickFightPlus;

// One-screen power menu for up to four players plus a bot squad. Saved choices
// remember which skin, style and superpower you used last for each player
// number, so you do not have to rebuild your team every time you relaunch.
// The toast line at the bottom of the screen shows what just happened so
// nobody has to guess whether their click did anything.
[BepInPlugin(Id, "Stick Fight PLUS", Version)]
public sealed class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Id serves as the BepInEx plugin GUID and as the Harmony instance id.
    /// </summary>
    const string Id = "dratetec.stickfightplus", Version = "2.0.1";

    /// <summary>
    /// Assigned in Awake so other code in the assembly can reach the live plugin.
    /// </summary>
    internal static Plugin Instance;

    /// <summary>
    /// Four slots per setting, indexed by playerID 0–3; only human players in that range are saved
    /// or restored.
    /// </summary>
    ConfigEntry<int>[] savedSkin, savedStyle, savedSuper;
    /// <summary>
    /// who runs from 0 to Everyone, where the value Everyone means all players; row indexes Rows,
    /// 0–6.
    /// </summary>
    int who, row;
    /// <summary>
    /// Everyone is both the player count and the "all players" value of who, so who == Everyone
    /// selects every controller.
    /// </summary>
    static int Everyone => PlusMorePlayers.Max;
    /// <summary>
    /// For example, w = 2 gives "Player 3"; any w at or above Everyone gives "Everyone".
    /// </summary>
    static string WhoName(int w) => w < Everyone ? "Player " + (w + 1) : "Everyone";
    int mapPick;                               // index into the list of selectable maps
    internal bool menu;
    /// <summary>
    /// Both hold Time.unscaledTime deadlines, so they keep running when the game's time scale is
    /// changed.
    /// </summary>
    float toastUntil, scanAt;
    string toast = "";
    /// <summary>
    /// Change keeps this between 1 and PlusWeapons.All.Length - 1, so entry 0 is never offered.
    /// </summary>
    int weaponPick = 1;                        // what "WEAPON" row hands out
    GUIStyle titleStyle, heroStyle, rowName, rowValue, rowBlurb, hintStyle, smallStyle;

    void Awake()
    {
        Instance = this;
        savedSkin = new ConfigEntry<int>[4]; savedStyle = new ConfigEntry<int>[4]; savedSuper = new ConfigEntry<int>[4];
        for (var i = 0; i < 4; i++)
        {
            // The acceptable range makes the config reject numbers outside the skin table.
            savedSkin[i] = Config.Bind("Skins", "Player" + (i + 1), 0, new ConfigDescription(
                "Skin number (0 = normal).", new AcceptableValueRange<int>(0, PlusSkins.All.Length - 1)));
            savedStyle[i] = Config.Bind("Styles", "Player" + (i + 1), 0, new ConfigDescription(
                "Style number (0 = normal).", new AcceptableValueRange<int>(0, PlusStyles.Styles.Length - 1)));
            // Powers default to 1 rather than 0, so a new player starts with a superpower.
            savedSuper[i] = Config.Bind("Powers", "Player" + (i + 1), 1, new ConfigDescription(
                "Super power number (0 = none).", new AcceptableValueRange<int>(0, PlusStyles.Supers.Length - 1)));
        }

        // Each attributed class is patched on its own, so a class that throws is logged and
        // skipped while the rest still apply.
        var harmony = new Harmony(Id);
        foreach (var t in typeof(Plugin).Assembly.GetTypes())
            if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length != 0)
                try { harmony.CreateClassProcessor(t).Patch(); }
                catch (Exception e) { Logger.LogWarning("PLUS patch " + t.Name + " skipped: " + e.Message); }

        PlusMaps.Install();

        // The test component is added only when its flag file exists.
        if (File.Exists(PlusTest.Flag)) gameObject.AddComponent<PlusTest>();
        Logger.LogInfo("Stick Fight PLUS " + Version + " loaded: M or controller View opens the PLUS menu; RB / E = super power.");
    }

    void Update()
    {
        // The scans run before the typing and menu checks, so new fighters and dropped weapons are
        // handled even while chat is open or the menu is closed.
        if (Time.unscaledTime > scanAt) { scanAt = Time.unscaledTime + 0.4f; Scan(); ScanWorldWeapons(); }
        if (ChatManager.isTyping) return;   // don't hijack "m" or arrow keys while someone is typing

        var device = InputManager.ActiveDevice;
        // InControl returns InputDevice.Null when no device is active; pad is false in that case,
        // so the pad reads below are skipped.
        bool pad = device != null && device != InputDevice.Null;
        bool keyM = Input.GetKeyDown(KeyCode.F7) || Input.GetKeyDown(KeyCode.M);   // F7 is the backup key

        // F4 picks who, F5 (Shift+F5 back) steps their skin, menu open or closed.
        if (Input.GetKeyDown(KeyCode.F4)) { who = (who + 1) % (Everyone + 1); Toast("Changing " + WhoName(who) + "!"); }
        if (Input.GetKeyDown(KeyCode.F5))
        {
            int dir = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? -1 : 1;
            string look = null;
            // For Everyone the toast names the last fighter's skin; otherwise the first's.
            ForTargets(p => { p.SetSkin(p.Skin + dir); if (look == null || who >= Everyone) look = PlusSkins.Get(p.Skin).Name; }, a => { });
            if (look != null) Toast(WhoName(who) + " looks like " + look + "!");
        }
        if (Input.GetKeyDown(KeyCode.F6)) Toast("PLUS weapons fall into the arena. Grab one!");

        // JoystickButton6 is a raw Unity button read, checked alongside InControl's Back control,
        // so either can toggle the menu.
        if (keyM || Input.GetKeyDown(KeyCode.JoystickButton6) || (pad && device.GetControl(InputControlType.Back).WasPressed))
        {
            menu = !menu;
            // Opening the menu jumps to the LOOK row and picks the player whose keyboard or pad
            // pressed the toggle.
            if (menu) { WhoIsMe(keyM ? null : device, keyM); row = 1; }
            Toast(menu ? "PLUS menu! Up/Down = pick, Left/Right = change" : "Ready to fight!");
        }
        if (!menu) return;   // one press toggles

        // The stick counts as a press only past 0.7, which keeps a small drift from moving the
        // cursor.
        bool up = Input.GetKey(KeyCode.UpArrow) || (pad && (device.DPadUp.IsPressed || device.LeftStickY.Value > 0.7f));
        bool down = Input.GetKey(KeyCode.DownArrow) || (pad && (device.DPadDown.IsPressed || device.LeftStickY.Value < -0.7f));
        bool left = Input.GetKey(KeyCode.LeftArrow) || (pad && (device.DPadLeft.IsPressed || device.LeftStickX.Value < -0.7f));
        bool right = Input.GetKey(KeyCode.RightArrow) || (pad && (device.DPadRight.IsPressed || device.LeftStickX.Value > 0.7f));
        bool set = Input.GetKey(KeyCode.Return) || (pad && device.Action1.IsPressed);
        bool back = Input.GetKey(KeyCode.Escape) || (pad && device.Action2.IsPressed);
        // Keys are read as held states; the loop keeps only presses that were up last frame, so
        // holding a key acts once.
        var now = new[] { up, down, left, right, set, back };
        var edge = new bool[6];
        for (var i = 0; i < 6; i++) { edge[i] = now[i] && !held[i]; held[i] = now[i]; }
        up = edge[0]; down = edge[1]; left = edge[2]; right = edge[3]; set = edge[4]; back = edge[5];
        // Back is left out, so only navigation and confirm trigger the 0.15 s highlight flash in
        // OnGUI.
        if (up || down || left || right || set) pressedAt = Time.unscaledTime;

        // Adding Rows.Length - 1 keeps the value non-negative: pressing up on row 0 gives (0 + 7 -
        // 1) % 7 = 6, the MAP row.
        if (up) row = (row + Rows.Length - 1) % Rows.Length;
        if (down) row = (row + 1) % Rows.Length;
        if (left) Change(-1);
        if (right) Change(1);
        // Confirm starts the map on row 6 and gives the weapon on row 4; on any other row it acts
        // like Right.
        if (set && row == 6) PlayMap();
        else if (set && row == 4) GiveWeapon();
        else if (set) Change(1);
        if (back) { menu = false; Toast("Ready to fight!"); }
    }

    void Change(int dir)
    {
        switch (row)
        {
            // The range is Everyone + 1 values wide so "Everyone" is reachable: with Everyone = 4,
            // pressing right from 4 gives (4 + 4 + 1 + 1) % 5 = 0.
            case 0: who = (who + Everyone + 1 + dir) % (Everyone + 1); break;
            // Unlike style and power, the skin number is not wrapped here; p.Skin + dir is passed
            // straight to SetSkin.
            case 1: ForTargets(p => p.SetSkin(p.Skin + dir), a => { }); break;
            // Adding Length before the modulo makes -1 wrap: with 6 styles, style 0 and dir -1
            // give (0 + 6 - 1) % 6 = 5.
            case 2: ForTargets(p => { }, a => a.Style = (a.Style + PlusStyles.Styles.Length + dir) % PlusStyles.Styles.Length); break;
            case 3: ForTargets(p => { }, a => a.Super = (a.Super + PlusStyles.Supers.Length + dir) % PlusStyles.Supers.Length); break;
            // The pick is shifted to 0-based, wrapped over Length - 1 slots and shifted back. With
            // 5 weapons, pick 1 and dir -1 give (0 + 5 - 1 - 1) % 4 + 1 = 4.
            case 4: weaponPick = (weaponPick - 1 + PlusWeapons.All.Length - 1 + dir) % (PlusWeapons.All.Length - 1) + 1; break;
            case 5: Bots(dir); break;
            case 6: mapPick = (mapPick + PlusMaps.All.Count + dir) % PlusMaps.All.Count; break;
        }
    }

    // Apply to one player, or to all of them for the "Everyone" choice.
    void ForTargets(Action<PlusFighter> look, Action<PlusAbility> ab)
    {
        // Under "Everyone" this includes bots, so their looks change as well, but they are not
        // saved below.
        var targets = Targets();
        if (targets.Count == 0) { Toast(WhoName(who) + " has not joined yet!"); return; }
        foreach (var c in targets)
        {
            var f = c.GetComponent<PlusFighter>(); var a = c.GetComponent<PlusAbility>();
            // Controllers that Scan has not yet reached have no components and are skipped without
            // a message.
            if (!f || !a) continue;
            look(f); ab(a);
            // The whole current set of picks is saved, not just the changed field, so the three
            // config values stay in step.
            if (c.playerID >= 0 && c.playerID < 4 && !c.isAI)  // save this person's picks for next time
            {
                savedSkin[c.playerID].Value = f.Skin;
                savedStyle[c.playerID].Value = a.Style;
                savedSuper[c.playerID].Value = a.Super;
            }
        }
    }

    // Bots come from the AI Squad mod when it is installed. It is reached by
    // reflection, and its bot count property tells whether it is new enough
    // for the add/remove controls to work.
    object squadMod;
    Type squadType;
    /// <summary>
    /// Finds the squad plugin type by full name in the loaded assemblies and caches its static
    /// Instance. The first assembly holding the type ends the search. While Instance is still null
    /// it returns false, and later calls search again.
    /// </summary>
    bool FindSquad()
    {
        if (squadMod != null) return true;
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            var t = asm.GetType("StickFightBuddy.Plugin");
            if (t == null) continue;
            squadType = t;
            squadMod = AccessTools.Field(t, "Instance").GetValue(null);
            return squadMod != null;
        }
        return false;
    }

    /// <summary>
    /// A missing get_SquadCount is treated as too old a version. Otherwise Right calls AddSquad and
    /// Left calls RemoveSquad, both with no arguments.
    /// </summary>
    internal void Bots(int dir)
    {
        if (!FindSquad()) { Toast("Install the AI Squad mod to add bots!"); return; }
        if (AccessTools.Method(squadType, "get_SquadCount") == null)
        { Toast("Update the AI Squad mod to 4.0!"); return; }
        AccessTools.Method(squadType, dir > 0 ? "AddSquad" : "RemoveSquad").Invoke(squadMod, null);
    }

    MethodInfo countGetter;
    /// <summary>
    /// Runs on every menu frame, so the property lookup is cached. A null result is not cached, so
    /// the lookup is retried on later frames.
    /// </summary>
    string BotText()
    {
        if (!FindSquad()) return "(needs AI Squad mod)";
        countGetter ??= AccessTools.Method(squadType, "get_SquadCount");
        return countGetter != null ? countGetter.Invoke(squadMod, null) + " AI fighters" : "-";
    }

    /// <summary>
    /// playerID of whoever last opened the menu, or -1; OnGUI uses it to tag that row with "(YOU)".
    /// </summary>
    int meId = -1;
    void WhoIsMe(InputDevice pad, bool keyboard)
    {
        var ch = ControllerHandler.Instance;
        // With no controller handler the earlier who and meId are kept unchanged.
        if (!ch || ch.players == null) return;
        meId = -1;
        Controller fallback = null;
        foreach (var pc in ch.players)
        {
            if (!pc || pc.isAI || pc.PlayerActions == null) continue;
            // The lowest-numbered human is kept as a fallback in case no controller matches the
            // input that opened the menu.
            if (!fallback || pc.playerID < fallback.playerID) fallback = pc;
            // A keyboard toggle matches the keyboard player; a pad toggle matches the controller
            // bound to that device.
            if (keyboard ? pc.PlayerActions.InputType == InputType.Keyboard : pad != null && pc.PlayerActions.Device == pad)
            {
                who = pc.playerID; meId = pc.playerID; return;
            }
        }
        // When any human exists the method returns here, so the check below runs only when no
        // human controller is present.
        if (fallback) { who = fallback.playerID; meId = fallback.playerID; return; }
        // Fall back to "Everyone" if whoever was picked has not joined.
        if (who < Everyone)
        {
            bool present = false;
            foreach (var c in ch.players) if (c && c.playerID == who) present = true;
            if (!present) who = Everyone;
        }
    }

    void GiveWeapon()
    {
        // Checks run in order: network match, then fight state; neither gives out a weapon.
        if (MatchmakingHandler.IsNetworkMatch) { Toast("PLUS weapons are for local games."); return; }
        if (!GameManager.inFight) { Toast("Start a fight first, then grab a weapon!"); return; }
        var targets = Targets();
        int got = 0;
        foreach (var c in targets)
        {
            if (!c) continue;
            var info = c.GetComponent<CharacterInformation>();
            if (info && info.isDead) continue;                      // nothing for the dead to wield
            // Each target's failure is caught and logged on its own, so the other players still
            // get the weapon.
            try { if (PlusWeapons.Give(c, weaponPick, true)) got++; }
            catch (Exception e) { Logger.LogWarning("give: " + e.Message); }
        }
        var def = PlusWeapons.Def(weaponPick);
        if (got == 0) { Toast(WhoName(who) + " can't hold it right now!"); return; }
        Toast(def.Name + "! " + def.Blurb);
        // The menu closes only after at least one player actually got the weapon.
        menu = false;
    }

    void PlayMap()
    {
        // The map entry is read before the network check, and its name is reused for the toast.
        var map = PlusMaps.All[mapPick];
        if (MatchmakingHandler.IsNetworkMatch) { Toast("PLUS maps are for local games."); return; }
        bool ok = false;
        try { ok = PlusMaps.Play(map); }
        catch (Exception e) { Logger.LogWarning("map: " + e.Message); }
        // The "PLUS " prefix is removed from the displayed name; the menu stays open if the start
        // fails.
        Toast(ok ? "Next stop: " + map.Name.Replace("PLUS ", "") + "!"
                 : "Couldn't start that map right now.");
        if (ok) menu = false;
    }

    void Scan()
    {
        var ch = ControllerHandler.Instance;
        if (!ch || ch.players == null) return;
        foreach (var c in ch.players)
        {
            // An existing PlusFighter marks a controller as already set up, so each player is set
            // up once.
            if (!c || c.GetComponent<PlusFighter>()) continue;
            var f = c.gameObject.AddComponent<PlusFighter>();
            var a = c.gameObject.AddComponent<PlusAbility>();
            // Humans in slots 0–3 get their saved picks back; everyone else takes the bot branch.
            if (!c.isAI && c.playerID >= 0 && c.playerID < 4)     // remember picks for this player number
            {
                f.SetSkin(savedSkin[c.playerID].Value);
                a.Style = savedStyle[c.playerID].Value;
                a.Super = savedSuper[c.playerID].Value;
            }
            else                                                  // bots still get something fun
            {
                // Named squad bots get a fixed skin. Others get a random one; Random.Range
                // excludes its int upper bound, so 1 to Length - 1 never rolls skin 0.
                int skin = c.gameObject.name.Contains("Forge") ? PlusSkins.IndexOf("Forge")
                         : c.gameObject.name.Contains("Echo") ? PlusSkins.IndexOf("Echo")
                         : c.gameObject.name.Contains("Blaze") ? PlusSkins.IndexOf("Blaze")
                         : c.gameObject.name.Contains("Nova") ? PlusSkins.IndexOf("Nova")
                         : UnityEngine.Random.Range(1, PlusSkins.All.Length);
                f.SetSkin(skin);
                a.Style = c.gameObject.name.Contains("Echo") ? 1 : c.gameObject.name.Contains("Forge") ? 3 : c.gameObject.name.Contains("Blaze") ? 4 : c.gameObject.name.Contains("Nova") ? 5 : UnityEngine.Random.Range(0, PlusStyles.Styles.Length);
                // Random supers start at 1, so an unnamed bot never gets "none".
                a.Super = c.gameObject.name.Contains("Forge") ? 4 : c.gameObject.name.Contains("Echo") ? 2 : c.gameObject.name.Contains("Blaze") ? 5 : c.gameObject.name.Contains("Nova") ? 6 : UnityEngine.Random.Range(1, PlusStyles.Supers.Length);
            }
        }
    }

    // Every fresh weapon lying in the world gets an even chance to carry a
    // superpower, if its kind has one.
    readonly HashSet<int> seenPickups = new();
    /// <summary>
    /// Gives each loose weapon one roll. A weapon that is held is skipped before it is marked, so
    /// it gets its roll after it is dropped.
    /// </summary>
    void ScanWorldWeapons()
    {
        if (!GameManager.inFight || MatchmakingHandler.IsNetworkMatch) return;
        foreach (var pu in FindObjectsOfType<WeaponPickUp>())
        {
            if (!pu || pu.GetComponentInParent<Controller>()) continue;   // held weapons are not fair game
            int key = pu.gameObject.GetInstanceID();
            if (!seenPickups.Add(key) || pu.GetComponent<PlusPickup>()) continue;   // `Add` doubles as a test-and-mark
            int power = PlusWeapons.PowerForPickup(pu.id);
            // Kinds with power 0 never get a bonus; the rest skip when Random.value is above 0.5,
            // so roughly half get one.
            if (power == PlusWeaponId.Off || UnityEngine.Random.value > 0.5f) continue;  // half of weapons stay ordinary
            pu.gameObject.AddComponent<PlusPickup>().Setup(power);
        }
    }

    /// <summary>
    /// Returns every controller, bots included, for "Everyone", or else the one whose playerID
    /// equals who. The list is empty when that player has not joined.
    /// </summary>
    List<Controller> Targets()
    {
        var list = new List<Controller>();
        var ch = ControllerHandler.Instance;
        if (!ch || ch.players == null) return list;
        foreach (var c in ch.players)
            if (c && (who >= Everyone || c.playerID == who)) list.Add(c);
        return list;
    }

    /// <summary>
    /// Each new message replaces the old one and resets the four-second display time.
    /// </summary>
    void Toast(string s) { toast = s; toastUntil = Time.unscaledTime + 4f; }

    internal void AnnouncePower(int power)
    {
        // The power number is looked up in the weapon definitions for both its name and its blurb.
        Toast("WOW! You found the " + PlusWeapons.Def(power).Name + "! " + PlusWeapons.Def(power).Blurb);
    }

    // ---- GUI ----------------------------------------------------------------

    static readonly string[] Rows = { "WHO", "LOOK", "STYLE", "POWER", "WEAPON", "BOTS", "MAP" };
    /// <summary>
    /// Five colours; OnGUI clamps who to the last one, so "Everyone" and any higher index share it.
    /// </summary>
    static readonly Color[] PlayerCols = { new Color(1f,0.85f,0.2f), new Color(0.3f,0.6f,1f), new Color(1f,0.35f,0.35f), new Color(0.4f,0.9f,0.4f), new Color(0.85f,0.5f,1f) };

    /// <summary>
    /// Built lazily from GUI.skin, which Unity only allows inside OnGUI; the null check makes this
    /// run once.
    /// </summary>
    void Styles()
    {
        if (titleStyle != null) return;
        titleStyle = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
        heroStyle = new GUIStyle(GUI.skin.label) { fontSize = 40, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
        rowName = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
        rowValue = new GUIStyle(GUI.skin.label) { fontSize = 28, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
        rowBlurb = new GUIStyle(GUI.skin.label) { fontSize = 15, alignment = TextAnchor.MiddleCenter, wordWrap = true };
        hintStyle = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
        smallStyle = new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
    }

    /// <summary>
    /// Tints the white texture, then restores GUI.color so later labels are not tinted.
    /// </summary>
    static void Fill(Rect r, Color color)
    {
        var old = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = old;
    }

    void OnGUI()
    {
        Styles();
        Badges();

        // Always-on help: what to press plus the toast of the last thing that happened.
        Fill(new Rect(10, 40, 270, 58), new Color(0.18f, 0.10f, 0.38f, 0.88f));
        GUI.Label(new Rect(18, 42, 254, 28), "STICK FIGHT PLUS " + Version, titleStyle);
        GUI.Label(new Rect(18, 69, 254, 24), "M / VIEW = menu   RB / E = power", hintStyle);

        if (Time.unscaledTime < toastUntil)
        {
            // The toast is at most 760 px wide, with 12 px margins on narrow screens.
            float tw = Mathf.Min(760f, Screen.width - 24f);
            Fill(new Rect((Screen.width - tw) * 0.5f, Screen.height - 92f, tw, 66f), new Color(1f, 0.78f, 0.12f, 0.96f));
            var c = GUI.contentColor; GUI.contentColor = new Color(0.12f, 0.06f, 0.18f);
            GUI.Label(new Rect((Screen.width - tw) * 0.5f + 12f, Screen.height - 88f, tw - 24f, 58f), toast, titleStyle);
            GUI.contentColor = c;
        }
        if (!menu) return;

        float w = Mathf.Min(820f, Screen.width - 32f);
        float h = Mathf.Min(640f, Screen.height - 32f);
        float left = (Screen.width - w) * 0.5f, top = (Screen.height - h) * 0.5f;

        Fill(new Rect(left - 8, top - 8, w + 16, h + 16), new Color(1f, 0.84f, 0.18f, 0.98f));   // gold frame
        Fill(new Rect(left, top, w, h), new Color(0.13f, 0.06f, 0.28f, 0.98f));

        GUI.Label(new Rect(left, top + 8, w, 50), "STICK FIGHT PLUS " + Version, heroStyle);

        var targets = Targets();
        // The menu shows the first target's values, so under "Everyone" it displays the first
        // controller's picks.
        var f = targets.Count > 0 ? targets[0].GetComponent<PlusFighter>() : null;
        var a = targets.Count > 0 ? targets[0].GetComponent<PlusAbility>() : null;
        var skin = f ? PlusSkins.Get(f.Skin) : null;
        var style = a ? PlusStyles.Style(a.Style) : null;
        var power = a ? PlusStyles.Super(a.Super) : null;
        var map = PlusMaps.All[mapPick];

        // The player row adds "(YOU)" for the opener, "(not here)" when nobody matches, and
        // "(bot)" when the single match is AI.
        string[] shown = { WhoName(who) + (who == meId ? "  (YOU)" : "") + (targets.Count == 0 ? "  (not here)" : targets.Count == 1 && targets[0].isAI ? "  (bot)" : ""),
            skin != null ? skin.Name : "-", style != null ? style.Name : "-", power != null ? power.Name : "-", PlusWeapons.Def(weaponPick).Name, BotText(), map.Name.Replace("PLUS ", "") };
        string[] blurbs = { "Who are you changing?", skin != null ? skin.Blurb : "Join the game first!", style != null ? style.Blurb : "", power != null ? power.Blurb + "  (RB / E to use)" : "", PlusWeapons.Def(weaponPick).Blurb + "   Press A / Enter to get it!", "Right = add Forge, Echo, Blaze or Nova.  Left = remove one.", map.Blurb + "   Press A / Enter to play it!" };
        Color pc = PlayerCols[Mathf.Min(who, PlayerCols.Length - 1)];
        Color[] tint = { pc, new Color(0.15f,0.72f,0.95f), new Color(0.30f,0.85f,0.45f), new Color(1f,0.55f,0.15f), new Color(0.95f,0.80f,0.10f), new Color(0.55f,0.45f,0.95f), new Color(0.92f,0.30f,0.55f) };

        // Rows share the height left after the title and footer: h = 640 gives (640 - 130) / 7,
        // about 72.9 px each.
        float rowH = (h - 130f) / Rows.Length;
        for (var i = 0; i < Rows.Length; i++)
        {
            var r = new Rect(left + 20, top + 66 + i * rowH, w - 40, rowH - 10f);
            bool sel = (i == row);
            // The selected row's border flashes yellow for 0.15 s after a press, then turns white.
            if (sel) Fill(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), Time.unscaledTime - pressedAt < 0.15f ? new Color(1f, 0.9f, 0.2f) : Color.white);
            Fill(r, sel ? tint[i] : tint[i] * new Color(0.55f, 0.55f, 0.55f, 1f));
            GUI.Label(new Rect(r.x + 16, r.y, 120, r.height), Rows[i], rowName);
            GUI.Label(new Rect(r.x + 130, r.y + 2, 40, r.height * 0.6f), sel ? "<" : "", rowValue);
            GUI.Label(new Rect(r.x + 170, r.y + 2, r.width - 340, r.height * 0.6f), shown[i], rowValue);
            GUI.Label(new Rect(r.x + r.width - 170, r.y + 2, 40, r.height * 0.6f), sel ? ">" : "", rowValue);
            GUI.Label(new Rect(r.x + 130, r.y + r.height * 0.55f, r.width - 260, r.height * 0.45f), blurbs[i], rowBlurb);
        }

        GUI.Label(new Rect(left + 16, top + h - 56, w - 32, 22), "Controller: D-pad Up/Down pick  -  Left/Right change  -  A get weapon / play map  -  B done", hintStyle);
        GUI.Label(new Rect(left + 16, top + h - 32, w - 32, 22), "Keyboard: arrows pick + change  -  Enter get weapon / play map  -  Esc / M done", hintStyle);
    }

    /// <summary>
    /// Draws a "ready!" label above each living human whose superpower has cooled down, only during
    /// a fight.
    /// </summary>
    void Badges()
    {
        var cam = Camera.main;
        var ch = ControllerHandler.Instance;
        if (!cam || !ch || ch.players == null || !GameManager.inFight) return;
        foreach (var c in ch.players)
        {
            if (!c) continue;
            var a = c.GetComponent<PlusAbility>();
            var info = c.GetComponent<CharacterInformation>();
            var head = c.GetComponentInChildren<Head>();
            if (!a || !head || !info || info.isDead || a.Super == 0 || c.isAI) continue;
            var sp = cam.WorldToScreenPoint(head.transform.position + Vector3.up * 0.9f);
            // A negative z means the point is behind the camera, so no label is drawn.
            if (sp.z < 0) continue;
            // Screen y runs upward but GUI y runs downward, hence the flip.
            float x = sp.x - 40, y = Screen.height - sp.y - 10f;
            var power = PlusStyles.Super(a.Super);
            // Ready is the time the power can be used again. With Cooldown 10 and Ready 2.5 s
            // away, cd = 1 - 0.25 = 0.75; it reaches 1 once Time.time passes Ready.
            float cd = Mathf.Clamp01(1f - (a.Ready - Time.time) / power.Cooldown);
            if (cd >= 1f && !c.isAI) GUI.Label(new Rect(x - 20, y + 10, 120, 18), power.Name + " ready!", smallStyle);
        }
    }

    /// <summary>
    /// Last frame's state of up, down, left, right, confirm and back, in that order, for the edge
    /// check in Update.
    /// </summary>
    bool[] held = new bool[6];
    /// <summary>
    /// Unscaled time of the last navigation or confirm press, which drives the row flash.
    /// </summary>
    float pressedAt;
}
