// Starts a fresh game with the mod loaded as the loader loads it; the mod's patches and the
// stand-ins' state are process-wide, so every start first undoes the run before it and seeds the rolls.
using System;
using System.IO;
using BepInEx;
using Example;
using HarmonyLib;
using StickFightPlus;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

static class Session
{
    /// <summary>A new empty game folder.</summary>
    public static string NewHome() => Directory.CreateTempSubdirectory("plus-").FullName;

    /// <summary>Loads the mod (and the squad mod) into the game folder and boots the game.</summary>
    public static Host Start(string home = null, bool squad = false)
    {
        new Harmony("dratetec.stickfightplus").UnpatchAll("dratetec.stickfightplus");
        Host.Reset();
        UnityEngine.Random.InitState(1);   // the same rolls every run, so a test repeats
        StickFightBuddy.Plugin.Instance = null;
        Traverse.Create(typeof(PlusMorePlayers)).Field("matrixDone").SetValue(false);
        var host = new Host(home ?? NewHome());
        host.Load(typeof(Plugin).Assembly);
        if (squad) host.Load(typeof(StickFightBuddy.Plugin).Assembly);
        host.Boot();
        host.Frame();
        return host;
    }

    /// <summary>A player's value in a section of the mod's config file, or -1.</summary>
    public static int Saved(string section, int player)
    {
        var cfg = File.ReadAllLines(Path.Combine(Paths.ConfigPath, "dratetec.stickfightplus.cfg"));
        var inSection = false;
        foreach (var line in cfg)
        {
            if (line.StartsWith("[")) inSection = line == "[" + section + "]";
            else if (inSection && line.StartsWith("Player" + player + " = ")) return int.Parse(line.Substring(10));
        }
        return -1;
    }

    /// <summary>The toast the menu shows now.</summary>
    public static string Toast() => Traverse.Create(Plugin.Instance).Field("toast").GetValue<string>();

    public static T Get<T>(this Host host, int player) where T : Component => host.Player(player).GetComponent<T>();

    public static Transform Torso(this Host host, int player) => host.Player(player).GetComponentInChildren<Torso>().transform;

    /// <summary>Opens the menu from the keyboard and moves to the row.</summary>
    public static void Row(this Host host, int row)
    {
        if (!Plugin.Instance.menu) host.Key(KeyCode.M);
        while (Traverse.Create(Plugin.Instance).Field("row").GetValue<int>() != row) host.Key(KeyCode.DownArrow);
    }
}
