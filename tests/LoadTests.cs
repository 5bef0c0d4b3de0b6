// The load job: config, patches, the loaded line and the harness left off without its flag file.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class LoadTests
{
    [Fact]
    public void LoadWritesConfigAppliesPatchesAndLogs()
    {
        var log = new StringWriter();
        var stdout = Console.Out;
        // Console output is captured only while Start runs, so the loaded line can be checked. The
        // finally puts the real output back even if Start throws.
        Console.SetOut(log);
        Example.Host host;
        try { host = Session.Start(); } finally { Console.SetOut(stdout); }

        var cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, "dratetec.stickfightplus.cfg"));
        foreach (var (section, value) in new[] { ("Skins", 0), ("Styles", 0), ("Powers", 1) })
        {
            // part runs from the section header to the end of the file. Each of Player1 to Player4
            // must show the default: 0 for Skins and Styles, 1 for Powers.
            var part = cfg.Substring(cfg.IndexOf("[" + section + "]"));
            for (var i = 1; i <= 4; i++) Assert.Contains("Player" + i + " = " + value, part);
        }
        var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains("dratetec.stickfightplus"));
        // Only patches owned by the plugin's id count. Names are sorted ordinally and compared as
        // a list, so a name patched twice would appear twice.
        Assert.Equal(new[] { "CreatePlayer", "HitObject", "MovePlayer", "PickUpWeapon", "SetCollision", "SetMapSize", "Start", "TakeDamage" },
            patched.Select(m => m.Name).OrderBy(n => n, StringComparer.Ordinal));
        Assert.Contains("[Info : Stick Fight PLUS] Stick Fight PLUS 2.0.1 loaded", log.ToString());
        // Without the flag file, no PlusTest component is added to the plugin.
        Assert.False(Plugin.Instance.GetComponent<PlusTest>());
    }

    [Fact]
    public void ConfigValuesAreClampedToTheTables()
    {
        var home = Session.NewHome();
        Directory.CreateDirectory(Path.Combine(home, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(home, "BepInEx", "config", "dratetec.stickfightplus.cfg"),
            "[Skins]\nPlayer1 = 99\n[Styles]\nPlayer1 = -4\n");
        var host = Session.Start(home);
        host.JoinKeyboard();
        host.Wait(30);
        Assert.Equal(PlusSkins.All.Length - 1, host.Get<PlusFighter>(0).Skin);
        Assert.Equal(0, host.Get<PlusAbility>(0).Style);
    }
}
