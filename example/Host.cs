// The host's part: loads plug-ins the way the loader does, boots the game and feeds players' keys and pads frame by frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using InControl;
using UnityEngine;

namespace Example;

/// <summary>
/// One game session: the game folder, the loaded plug-ins, the players' devices and the frame
/// loop. Commands that act on a fighter take its playerID and run one frame so the result shows.
/// </summary>
public sealed class Host
{
    /// <summary>The game folder: loader config under BepInEx/config, persistent data under data.</summary>
    public readonly string Home;

    readonly HashSet<KeyCode> keys = new();
    readonly Dictionary<InputDevice, Dictionary<InputControlType, float>> buttons = new();
    int pads;

    public Host(string home)
    {
        Home = Path.GetFullPath(home);
        Paths.SetGamePath(Home);
        Application.persistentDataPath = Path.Combine(Home, "data");
        Directory.CreateDirectory(Paths.ConfigPath);
        Directory.CreateDirectory(Application.persistentDataPath);
    }

    /// <summary>
    /// Clears what a session leaves behind in statics (every live object, keys, pads and the
    /// host-set game flags), so the next Host starts afresh. Harmony patches stay applied.
    /// </summary>
    public static void Reset()
    {
        Engine.Reset();
        InputManager.Reset();
        MatchmakingHandler.IsNetworkMatch = false;
        ChatManager.isTyping = false;
        PauseManager.isPaused = false;
        GameManager.inFight = false;
        GameManager.stillInMenu = true;
    }

    /// <summary>
    /// Loads every [BepInPlugin] class of the assembly as the loader does: each on a GameObject of
    /// its own, kept across scenes. Awake runs at once.
    /// </summary>
    public List<BaseUnityPlugin> Load(Assembly asm)
    {
        var loaded = new List<BaseUnityPlugin>();
        foreach (var t in asm.GetTypes())
        {
            if (t.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(t)) continue;
            var info = (BepInPlugin)Attribute.GetCustomAttribute(t, typeof(BepInPlugin));
            if (info == null) continue;
            Console.WriteLine("[Info : Loader] Loading [" + info.Name + " " + info.Version + "]");
            var go = new GameObject(info.GUID);
            UnityEngine.Object.DontDestroyOnLoad(go);
            var p = (BaseUnityPlugin)go.AddComponent(t);
            loaded.Add(p);
        }
        return loaded;
    }

    /// <summary>Builds the game (lobby, camera, players' handler).</summary>
    public GameManager Boot() => GameManager.Boot();

    // ---- frames and input --------------------------------------------------

    /// <summary>
    /// Runs one frame: the keys and pad buttons queued for it are held, every other key and button
    /// is up. The queue is emptied afterwards.
    /// </summary>
    public void Frame()
    {
        foreach (var d in InputManager.Devices)
            d.Feed(buttons.TryGetValue(d, out var b) ? b : null);
        Input.Held.Clear();
        Input.Held.UnionWith(keys);
        keys.Clear(); buttons.Clear();
        Engine.Step();
    }

    public void Wait(int frames) { for (var i = 0; i < frames; i++) Frame(); }

    /// <summary>Holds the keys for one frame, then releases them for one.</summary>
    public void Key(params KeyCode[] held)
    {
        keys.UnionWith(held);
        Frame(); Frame();
    }

    /// <summary>
    /// Holds the controls on player P's pad at their values (a button 1, a stick -1 to 1) for one
    /// frame, then releases them for one; the pad becomes the active one.
    /// </summary>
    public void Pad(int player, IReadOnlyDictionary<InputControlType, float> held)
    {
        var pad = Player(player).PlayerActions?.Device;
        if (pad == null) throw new ArgumentException("player " + player + " has no pad");
        if (!buttons.TryGetValue(pad, out var b)) buttons[pad] = b = new Dictionary<InputControlType, float>();
        foreach (var (control, value) in held) b[control] = value;
        InputManager.ActiveDevice = pad;
        Frame(); Frame();
    }

    /// <summary>Presses these buttons (or pushes these sticks up or right) on player P's pad.</summary>
    public void Pad(int player, params InputControlType[] pressed)
    {
        var held = new Dictionary<InputControlType, float>();
        foreach (var p in pressed) held[p] = 1f;
        Pad(player, held);
    }

    // ---- players ------------------------------------------------------------

    public static ControllerHandler Handler => ControllerHandler.Instance;

    /// <summary>The fighter with that playerID.</summary>
    public Controller Player(int id)
    {
        if (Handler && Handler.players != null)
            foreach (var c in Handler.players) if (c && c.playerID == id) return c;
        throw new ArgumentException("no player " + id);
    }

    public Controller JoinKeyboard() => Handler.CreatePlayer(null, true);

    /// <summary>Plugs in a new pad and joins with it.</summary>
    public Controller JoinPad()
    {
        var pad = InputManager.Attach(new InputDevice("Pad " + ++pads));
        return Handler.CreatePlayer(pad, false);
    }

    /// <summary>Starts a fight on the game's own stage.</summary>
    public void Fight()
    {
        GameManager.Instance.StartMatch(new MapWrapper { MapType = 0 }, false);
        Frame();
    }

    /// <summary>A loose weapon of that kind appears at the point (above the middle by default).</summary>
    public WeaponPickUp Drop(int id, Vector3? at = null)
    {
        var pu = GameManager.Instance.SpawnWeapon(id, at ?? new Vector3(0f, 4f, 0f));
        Frame();
        return pu;
    }

    /// <summary>The player touches the nearest loose weapon and so picks it up; its name, or null when there is none.</summary>
    public string Grab(int player)
    {
        var c = Player(player);
        var from = Torso(c).position;
        WeaponPickUp best = null;
        float bestD = float.MaxValue;
        foreach (var pu in UnityEngine.Object.FindObjectsOfType<WeaponPickUp>())
        {
            if (!pu || pu.GetComponentInParent<Controller>()) continue;
            float d = (pu.transform.position - from).sqrMagnitude;
            if (d < bestD) { bestD = d; best = pu; }
        }
        var name = best ? best.name : null;
        if (best) c.GetComponent<Fighting>().PickUpWeapon(best.id, best.gameObject);
        Frame();
        return name;
    }

    /// <summary>Shoots, swings or punches with what the player holds.</summary>
    public void Attack(int player)
    {
        Player(player).GetComponent<Fighting>().Attack();
        Frame();
    }

    /// <summary>The player presses jump for one frame.</summary>
    public void Jump(int player)
    {
        var a = Player(player).PlayerActions;
        a.JumpWasPressed = true;
        Frame();
        a.JumpWasPressed = false;
    }

    /// <summary>Points the player's aim left, right, up or down.</summary>
    public void Aim(int player, string dir)
    {
        var v = dir switch
        {
            "left" => Vector3.back, "right" => Vector3.forward, "up" => Vector3.up, "down" => Vector3.down,
            _ => throw new ArgumentException("aim left|right|up|down")
        };
        var aim = Player(player).GetComponentInChildren<AimTarget>(true);
        if (!aim) throw new ArgumentException("player " + player + " has no aim");
        aim.transform.rotation = Quaternion.LookRotation(v, v.y != 0f ? Vector3.forward : Vector3.up);
        Frame();
    }

    /// <summary>Moves the player's whole body so its torso is at (0, y, z), at rest.</summary>
    public void Put(int player, float z, float y)
    {
        var c = Player(player);
        var off = new Vector3(0f, y, z) - Torso(c).position;
        var rigs = c.GetComponentsInChildren<Rigidbody>(true);
        foreach (var r in rigs)
        {
            r.velocity = Vector3.zero;
            r.position += off;
            // A body part under another moved part moves with it already.
            bool under = false;
            for (var t = r.transform.parent; t && !under; t = t.parent)
                foreach (var o in rigs) if (o != r && o.transform == t) under = true;
            if (!under) r.transform.position += off;
        }
        Frame();
    }

    /// <summary>The player takes that much Default damage from nobody.</summary>
    public void Hurt(int player, float damage)
    {
        Player(player).GetComponent<HealthHandler>().TakeDamage(damage, null, DamageType.Default, true, Vector3.zero, Vector3.zero);
        Frame();
    }

    public static bool Online { get => MatchmakingHandler.IsNetworkMatch; set => MatchmakingHandler.IsNetworkMatch = value; }
    public static bool Typing { get => ChatManager.isTyping; set => ChatManager.isTyping = value; }

    // ---- what shows -------------------------------------------------------

    static Transform Torso(Controller c)
    {
        var t = c.GetComponentInChildren<Torso>(true);
        return t ? t.transform : c.transform;
    }

    static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
    static string V(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
    static string C(Color c) => "(" + F(c.r) + ", " + F(c.g) + ", " + F(c.b) + ", " + F(c.a) + ")";

    static string Show(object v) => v switch
    {
        null => "null",
        UnityEngine.Object o => o ? o.name : "null",
        float f => F(f),
        Vector3 p => V(p),
        Color c => C(c),
        string s => "\"" + s + "\"",
        Array a => Type(a) + "[" + a.Length + "]",
        System.Collections.ICollection l => Type(l) + "(" + l.Count + ")",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString()
    };

    static string Type(object o) => o.GetType().IsArray ? o.GetType().GetElementType().Name : o.GetType().Name;

    /// <summary>
    /// Every fighter (id, name, human or AI, health, dead, held weapon, torso position and
    /// velocity, body colour and layer, then the public fields of each component on its root),
    /// the loose pickups, the camera's map size and the screen shake.
    /// </summary>
    public string State()
    {
        var sb = new StringBuilder();
        var players = Handler && Handler.players != null ? Handler.players : new List<Controller>();
        sb.Append("fighters ").Append(players.Count).Append(GameManager.inFight ? ", in a fight" : "")
          .Append(GameManager.stillInMenu ? ", in the lobby" : "").Append('\n');
        foreach (var c in players)
        {
            if (!c) continue;
            var info = c.GetComponent<CharacterInformation>();
            var health = c.GetComponent<HealthHandler>();
            var fighting = c.GetComponent<Fighting>();
            var torso = c.GetComponentInChildren<Torso>(true);
            var body = torso ? torso.GetComponent<Rigidbody>() : null;
            sb.Append("player ").Append(c.playerID).Append(' ').Append(c.gameObject.name)
              .Append(c.isAI ? " AI" : " human")
              .Append(c.PlayerActions != null && !c.isAI ? " (" + c.PlayerActions.InputType + ")" : "")
              .Append(" health ").Append(health ? F(health.health) : "?")
              .Append(info && info.isDead ? " DEAD" : " alive")
              .Append(" holding ").Append(fighting && fighting.weapon ? fighting.weapon.name : "nothing")
              .Append('\n');
            sb.Append("  torso ").Append(torso ? V(torso.transform.position) : "?")
              .Append(" velocity ").Append(body ? V(body.velocity) : "?")
              .Append(" colour ").Append(info && info.myMaterial ? C(info.myMaterial.color) : "?")
              .Append(" layer ").Append(torso ? torso.gameObject.layer : c.gameObject.layer)
              .Append(" limbs ").Append(Show(torso && torso.GetComponent<LineRenderer>() ? torso.GetComponent<LineRenderer>().sharedMaterial : null))
              .Append('\n');
            // What each part shows after a hit flash: a sprite's colour and start colour, else the start material.
            sb.Append("  flashers");
            foreach (var f in c.GetComponentsInChildren<SetColorWhenDamaged>(true))
            {
                var sprite = f.GetComponent<SpriteRenderer>();
                sb.Append(' ').Append(f.name).Append(sprite ? " sprite " + C(sprite.color) + " start " + C(f.startColor) : " start " + Show(f.startMat)).Append(';');
            }
            sb.Append('\n');
            var shown = new List<Component>(c.GetComponents<Component>());
            // The held weapon's numbers too, so a tuned copy shows.
            if (fighting && fighting.weapon) shown.Add(fighting.weapon);
            foreach (var comp in shown)
            {
                if (!comp || comp is Transform) continue;
                var fields = comp.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                sb.Append("  ").Append(comp.GetType().Name).Append(':');
                foreach (var f in fields) sb.Append(' ').Append(f.Name).Append('=').Append(Show(f.GetValue(comp)));
                sb.Append('\n');
            }
        }
        var loose = new List<string>();
        foreach (var pu in UnityEngine.Object.FindObjectsOfType<WeaponPickUp>())
            if (pu && !pu.GetComponentInParent<Controller>()) loose.Add(pu.name + " " + V(pu.transform.position));
        sb.Append("pickups ").Append(loose.Count == 0 ? "none" : string.Join("; ", loose)).Append('\n');
        var fix = UnityEngine.Object.FindObjectOfType<AspectFix>();
        sb.Append("map size ").Append(fix ? F(fix.CurrentMapSize) + " (target " + F(fix.targetMapSize) + ")" : "?");
        var shake = ScreenshakeHandler.Instance;
        sb.Append(", screen shake ").Append(shake ? V(shake.shake) : "?");
        return sb.ToString();
    }

    /// <summary>The GUI text drawn in the last frame, in draw order, one line each.</summary>
    public string Screen()
    {
        var sb = new StringBuilder();
        foreach (var d in GUI.Drawn)
        {
            if (d.Text == null || d.Text.Length == 0) continue;
            if (sb.Length > 0) sb.Append('\n');
            sb.Append(d.Text);
        }
        return sb.Length == 0 ? "(no text)" : sb.ToString();
    }

    /// <summary>Live objects whose name holds the text (inactive ones too), with position, active and layer.</summary>
    public string Objects(string text)
    {
        var sb = new StringBuilder();
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>(true))
        {
            if (!t || !t.gameObject.name.Contains(text)) continue;
            if (sb.Length > 0) sb.Append('\n');
            sb.Append(t.gameObject.name).Append(' ').Append(V(t.position))
              .Append(t.gameObject.activeInHierarchy ? " active" : " inactive").Append(" layer ").Append(t.gameObject.layer);
            // A line is drawn where its points are, and a hidden renderer draws nothing.
            var line = t.GetComponent<LineRenderer>();
            if (line && line.useWorldSpace && line.positionCount > 0) sb.Append(" from ").Append(V(line.GetPosition(0)));
            var r = t.GetComponent<Renderer>();
            if (r && !r.enabled) sb.Append(" hidden");
        }
        return sb.Length == 0 ? "(none)" : sb.ToString();
    }
}
