// Stand-in for the host game's match flow: players joining, maps, spawns, camera and screen shake (plain stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using LevelEditor;
using UnityEngine;

/// <summary>The map to fight on: MapType 0 is the game's own stage, 1 a custom level whose folder path MapData holds (BinaryWriter string).</summary>
public class MapWrapper
{
    public int MapType;
    public byte[] MapData;
}

/// <summary>The current map's object, with its spawn points as children.</summary>
public class MapInfo : MonoBehaviour
{
    public Transform[] spawnPoints;
}

/// <summary>Whether this is an online match; the host sets it.</summary>
public static class MatchmakingHandler { public static bool IsNetworkMatch; }

/// <summary>Whether someone is typing in the chat; the host sets it.</summary>
public static class ChatManager { public static bool isTyping; }

/// <summary>Whether the game is paused; the host sets it.</summary>
public static class PauseManager { public static bool isPaused; }

/// <summary>Adds up the screen shakes asked for.</summary>
public class ScreenshakeHandler : MonoBehaviour
{
    public static ScreenshakeHandler Instance;
    /// <summary>Every shake so far, added up.</summary>
    public Vector3 shake;

    void Awake() => Instance = this;

    public void AddShake(Vector3 amount) => shake += amount;
}

/// <summary>Sizes the camera to the map: the size shown glides toward the size set.</summary>
public class AspectFix : MonoBehaviour
{
    public float targetMapSize = 10f;
    float currentMapSize = 10f;
    float mapSizeVelocity;
    Camera cam;

    const float Stiffness = 16f, Damping = 8f;

    public float CurrentMapSize => currentMapSize;

    void Awake() => cam = GetComponent<Camera>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMapSize(float aMapSize) => targetMapSize = aMapSize;

    void Update()
    {
        // A critically damped spring, settling in about a second.
        float gap = targetMapSize - currentMapSize;
        mapSizeVelocity += (gap * Stiffness - mapSizeVelocity * Damping) * Time.deltaTime;
        currentMapSize += mapSizeVelocity * Time.deltaTime;
        if (Mathf.Abs(targetMapSize - currentMapSize) < 0.001f && Mathf.Abs(mapSizeVelocity) < 0.01f)
        {
            currentMapSize = targetMapSize;
            mapSizeVelocity = 0f;
        }
        if (cam) cam.orthographicSize = currentMapSize;
    }
}

/// <summary>The players: joins them from a keyboard or pad, each a copy of the fighter prefab in its own colour.</summary>
public class ControllerHandler : MonoBehaviour
{
    public static ControllerHandler Instance;
    public List<Controller> players = new List<Controller>();
    /// <summary>The players' colours, by playerID: red, blue, yellow, green.</summary>
    public Material[] colors;
    public GameObject playerPrefab;

    void Awake() => Instance = this;

    /// <summary>A new fighter for the device (a pad), or for the keyboard; it takes the lowest free playerID.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Controller CreatePlayer(InControl.InputDevice inputDevice, bool keyBoard)
    {
        int id = 0;
        while (players.Exists(p => p && p.playerID == id)) id++;
        var go = Instantiate(playerPrefab, new Vector3(0f, 3f, -6f + 4f * (id % 4)), Quaternion.identity);
        go.name = "Player " + (id + 1);
        var c = go.GetComponent<Controller>();
        c.AssignNewDevice(inputDevice, keyBoard);
        c.playerID = id;
        c.SetCollision(true);
        var m = colors[id % colors.Length];
        foreach (var part in go.GetComponentsInChildren<BodyPart>(true))
        {
            var look = part.GetComponent<Renderer>();
            if (look is SpriteRenderer sprite) sprite.color = m.color;
            else if (look) look.sharedMaterial = m;
        }
        foreach (var f in go.GetComponentsInChildren<SetColorWhenDamaged>(true)) f.startMat = m;
        go.GetComponent<CharacterInformation>().myMaterial = m;
        players.Add(c);
        GetComponent<GameManager>().RevivePlayer(c, true);
        return c;
    }
}

/// <summary>Starts fights on maps, revives fighters and puts them at the spawn points, drops weapons.</summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public static bool inFight;
    /// <summary>In the lobby, before the first fight.</summary>
    public static bool stillInMenu = true;
    public MapInfo currentMapInfo;

    /// <summary>When the next weapon falls into the fight.</summary>
    float nextDrop;
    const float DropEvery = 4f;

    /// <summary>The game's own stage: its size and spawn points (z across, y up).</summary>
    const float StageSize = 10f;
    static readonly Vector3[] StageSpawns = { new(0f, 2f, -6f), new(0f, 2f, 6f), new(0f, 2f, -2f), new(0f, 2f, 2f) };

    void Awake() => Instance = this;

    /// <summary>Every few seconds of a fight a random weapon falls into the arena, somewhere between two spawn points.</summary>
    void Update()
    {
        if (!inFight || Time.time < nextDrop || !currentMapInfo) return;
        nextDrop = Time.time + DropEvery;
        var weapons = GetComponent<ControllerHandler>().playerPrefab.GetComponentInChildren<Weapons>(true).transform;
        var spawns = currentMapInfo.spawnPoints;
        var from = spawns[UnityEngine.Random.Range(0, spawns.Length)].position;
        var to = spawns[UnityEngine.Random.Range(0, spawns.Length)].position;
        SpawnWeapon(UnityEngine.Random.Range(0, weapons.childCount), Vector3.Lerp(from, to, UnityEngine.Random.value) + Vector3.up * 6f);
    }

    /// <summary>
    /// Builds the game once: the object holding ControllerHandler (colours, fighter prefab) and
    /// GameManager, the main camera with AspectFix, and the ScreenshakeHandler. Starts in the lobby.
    /// </summary>
    public static GameManager Boot()
    {
        if (Instance) return Instance;
        inFight = false;
        stillInMenu = true;
        // A fighter's parts never collide with each other.
        for (var layer = 8; layer <= 12; layer++) Physics.IgnoreLayerCollision(layer, layer, true);
        Physics.gravity = new Vector3(0f, -30f, 0f);

        var go = new GameObject("GameManager");
        var handler = go.AddComponent<ControllerHandler>();
        handler.colors = new[]
        {
            Prefabs.Colour("Red", new Color(0.9f, 0.2f, 0.2f)), Prefabs.Colour("Blue", new Color(0.2f, 0.4f, 0.95f)),
            Prefabs.Colour("Yellow", new Color(0.95f, 0.8f, 0.15f)), Prefabs.Colour("Green", new Color(0.25f, 0.75f, 0.3f))
        };
        handler.playerPrefab = Prefabs.Fighter();
        var gm = go.AddComponent<GameManager>();

        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.transform.position = new Vector3(30f, 4f, 0f);
        cam.AddComponent<Camera>().orthographicSize = StageSize;
        cam.AddComponent<AspectFix>();
        new GameObject("Screenshake").AddComponent<ScreenshakeHandler>();
        return gm;
    }

    /// <summary>
    /// Loads the map, revives every player and puts player i at spawn i % n, then the fight is on.
    /// Throws when a custom level can't be read.
    /// </summary>
    public void StartMatch(MapWrapper map, bool localMatch)
    {
        var info = map.MapType == 1 ? LoadLevel(map.MapData, out var size) : Stage(out size);
        if (currentMapInfo) Destroy(currentMapInfo.gameObject);
        currentMapInfo = info;
        var fix = FindObjectOfType<AspectFix>();
        if (fix) fix.SetMapSize(size);
        foreach (var pickup in FindObjectsOfType<WeaponPickUp>())
            if (pickup && !pickup.GetComponentInParent<Controller>()) Destroy(pickup.gameObject);

        var handler = GetComponent<ControllerHandler>();
        var n = info.spawnPoints.Length;
        for (var i = 0; i < handler.players.Count; i++)
        {
            var c = handler.players[i];
            if (!c) continue;
            RevivePlayer(c, true);
            var torso = c.GetComponentInChildren<Torso>(true);
            if (torso) MovePlayer(torso.GetComponent<Rigidbody>(), info.spawnPoints[i % n].position);
        }
        inFight = true;
        stillInMenu = false;
        nextDrop = Time.time + DropEvery;
    }

    static MapInfo Stage(out float size)
    {
        size = StageSize;
        return MakeMap("Stage", StageSpawns);
    }

    /// <summary>A custom level: its folder's Level.bin, spawn points from game (x across, y up) to world (z, y).</summary>
    static MapInfo LoadLevel(byte[] data, out float size)
    {
        if (data == null || data.Length == 0) throw new ArgumentException("a custom map needs its folder");
        string folder;
        using (var reader = new BinaryReader(new MemoryStream(data))) folder = reader.ReadString();
        var level = EditorLoadSave.DeserializeLevel(Path.Combine(folder, "Level.bin"))
                    ?? throw new IOException("can't read the level in " + folder);
        var spawns = new List<Vector3>();
        if (level.SpawnPoints != null)
            foreach (var p in level.SpawnPoints) spawns.Add(new Vector3(0f, p.Y, p.X));
        size = level.MapSize;
        return MakeMap(Path.GetFileName(folder.TrimEnd('/', '\\')), spawns.Count > 0 ? spawns.ToArray() : StageSpawns);
    }

    static MapInfo MakeMap(string name, Vector3[] spawns)
    {
        var go = new GameObject("Map " + name);
        var info = go.AddComponent<MapInfo>();
        info.spawnPoints = new Transform[spawns.Length];
        for (var i = 0; i < spawns.Length; i++)
        {
            var t = new GameObject("Spawn " + (i + 1)).transform;
            t.SetParent(go.transform, false);
            t.localPosition = spawns[i];
            info.spawnPoints[i] = t;
        }
        return info;
    }

    /// <summary>Brings the fighter back: full health, in control, standing; clearWeapon empties its hands.</summary>
    public void RevivePlayer(Controller player, bool clearWeapon)
    {
        if (!player) return;
        player.GetComponent<HealthHandler>().Revive();
        if (clearWeapon) player.GetComponent<Fighting>().Dissarm();
    }

    /// <summary>Moves the whole fighter so that this body (its torso) is at the target, at rest.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MovePlayer(Rigidbody player, Vector3 targetPosition)
    {
        if (!player) return;
        var off = targetPosition - player.position;
        var root = player.transform.root;
        foreach (var r in root.GetComponentsInChildren<Rigidbody>(true))
        {
            r.position += off;
            r.transform.position += off;
            r.velocity = Vector3.zero;
        }
        var movement = root.GetComponent<Movement>();
        if (movement) movement.Pose();
    }

    /// <summary>A loose weapon of kind id (a child index of the fighter's Weapons) at the point; null for no such weapon.</summary>
    public WeaponPickUp SpawnWeapon(int id, Vector3 at)
    {
        var handler = GetComponent<ControllerHandler>();
        var weapons = handler && handler.playerPrefab ? handler.playerPrefab.GetComponentInChildren<Weapons>(true) : null;
        if (!weapons || id < 0 || id >= weapons.transform.childCount) return null;
        return WeaponPickUp.Create(weapons.transform.GetChild(id).gameObject, id, at);
    }
}
