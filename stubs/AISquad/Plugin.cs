// Stand-in for the AI Squad mod: a loader plug-in that adds and removes named AI fighters (small working replacement).
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace StickFightBuddy;

/// <summary>
/// Brings in up to four named AI fighters, one per AddSquad, and takes the newest out with
/// RemoveSquad. Other mods reach Instance, SquadCount, AddSquad and RemoveSquad by reflection.
/// </summary>
[BepInPlugin("standin.aisquad", "AI Squad", "4.0.0")]
public sealed class Plugin : BaseUnityPlugin
{
    public static Plugin Instance;

    /// <summary>The bots in the order they join.</summary>
    public static readonly string[] Names = { "Forge", "Echo", "Blaze", "Nova" };

    readonly List<Controller> squad = new();

    /// <summary>Squad fighters still in the game.</summary>
    public int SquadCount { get { Prune(); return squad.Count; } }

    void Awake()
    {
        Instance = this;
        Logger.LogInfo("AI Squad 4.0 loaded: " + string.Join(", ", Names) + " are ready to join.");
    }

    /// <summary>Joins the first bot of Names not already in, as an AI fighter with a SquadBrain.</summary>
    public void AddSquad()
    {
        Prune();
        var ch = ControllerHandler.Instance;
        if (!ch) { Logger.LogWarning("no game to join yet"); return; }
        string name = null;
        foreach (var n in Names)
            if (!squad.Exists(c => c.gameObject.name == n)) { name = n; break; }
        if (name == null) { Logger.LogInfo("the whole squad is already in"); return; }

        var bot = ch.CreatePlayer(null, false);
        if (!bot) { Logger.LogWarning(name + " could not join (no free place)"); return; }
        bot.isAI = true;
        bot.gameObject.name = name;
        bot.gameObject.AddComponent<SquadBrain>();
        // Joining set the collision up as a human's; again as AI puts the body on the AI layer.
        bot.SetCollision(true);
        squad.Add(bot);
        Logger.LogInfo(name + " joined as playerID " + bot.playerID);
    }

    /// <summary>Takes the newest squad bot out of the game.</summary>
    public void RemoveSquad()
    {
        Prune();
        if (squad.Count == 0) { Logger.LogInfo("no squad bots to remove"); return; }
        var bot = squad[squad.Count - 1];
        squad.RemoveAt(squad.Count - 1);
        var ch = ControllerHandler.Instance;
        if (ch && ch.players != null) ch.players.Remove(bot);
        Logger.LogInfo(bot.gameObject.name + " left");
        Destroy(bot.gameObject);
    }

    void Prune() => squad.RemoveAll(c => !c);
}

/// <summary>
/// Drives a squad bot in a fight: walks toward the nearest living fighter, aims at it, jumps when
/// it stands higher and attacks when it is close.
/// </summary>
public sealed class SquadBrain : MonoBehaviour
{
    public float reach = 1.6f, attackEvery = 2f, jumpEvery = 1.2f;
    Controller me;
    CharacterInformation info;
    Fighting fighting;
    Torso torso;
    AimTarget aim;
    float nextAttack, nextJump;

    void Start()
    {
        me = GetComponent<Controller>();
        info = GetComponent<CharacterInformation>();
        fighting = GetComponent<Fighting>();
        torso = GetComponentInChildren<Torso>();
        aim = GetComponentInChildren<AimTarget>(true);
    }

    void Update()
    {
        if (!me || !torso || !GameManager.inFight || info && info.isDead) return;
        var target = Nearest();
        if (!target) return;
        var to = target.position - torso.transform.position;
        if (aim && to.sqrMagnitude > 0.0001f) aim.transform.rotation = Quaternion.LookRotation(new Vector3(0f, to.y, to.z));
        if (Mathf.Abs(to.z) > reach * 0.5f) me.Move(Mathf.Sign(to.z));
        if (to.y > 1.5f && Time.time > nextJump && (!info || info.isGrounded)) { nextJump = Time.time + jumpEvery; me.Jump(false, false); }
        if (to.magnitude < reach && Time.time > nextAttack && fighting) { nextAttack = Time.time + attackEvery; fighting.Attack(); }
    }

    /// <summary>The torso of the closest other fighter still alive, or null.</summary>
    Transform Nearest()
    {
        var ch = ControllerHandler.Instance;
        if (!ch || ch.players == null) return null;
        Transform best = null;
        float bestD = float.MaxValue;
        foreach (var c in ch.players)
        {
            if (!c || c == me) continue;
            var ci = c.GetComponent<CharacterInformation>();
            if (ci && ci.isDead) continue;
            var t = c.GetComponentInChildren<Torso>();
            if (!t) continue;
            float d = (t.transform.position - torso.transform.position).sqrMagnitude;
            if (d < bestD) { bestD = d; best = t.transform; }
        }
        return best;
    }
}
