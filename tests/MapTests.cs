// PLUS maps: installing them as custom levels, playing one and the camera snap.
using System;
using System.IO;
using System.Linq;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class MapTests
{
    /// <summary>
    /// The paths are sorted, so Files and Times line up index by index, which the rewrite check
    /// relies on.
    /// </summary>
    static string[] Files(string home) => Directory.GetFiles(Path.Combine(home, "data", "CustomLevels"), "*", SearchOption.AllDirectories).OrderBy(f => f).ToArray();
    static DateTime[] Times(string home) => Files(home).Select(File.GetLastWriteTimeUtc).ToArray();

    [Fact]
    public void InstallWritesEachMapOnceAndRewritesOnlyWhatIsMissingOrOld()
    {
        var home = Session.NewHome();
        Session.Start(home);
        // A fresh home gets 21 files in all under CustomLevels.
        Assert.Equal(21, Files(home).Length);
        var png = File.ReadAllBytes(Files(home).First(f => f.EndsWith("ScreenShot.png")));
        // In a PNG, bytes 16 to 23 hold the IHDR width and height, big-endian, after the 8-byte
        // signature and the chunk's length and type. The screenshot must be 320 by 180.
        Assert.Equal((320, 180), ((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]));

        // Every file gets the same old timestamp, so any file written later stands out. A second
        // start on an intact install must touch none of them.
        foreach (var f in Files(home)) File.SetLastWriteTimeUtc(f, new DateTime(2020, 1, 1));
        var times = Times(home);
        Session.Start(home);
        Assert.Equal(times, Times(home));

        var ice = Path.Combine(home, "data", "CustomLevels", "PLUS Ice Rink");
        var lava = Path.Combine(home, "data", "CustomLevels", "PLUS Lava Tower");
        File.Delete(Path.Combine(ice, "Level.bin"));
        // Ice Rink loses its Level.bin, and Lava Tower gets an old version stamp. Exactly four
        // files are then rewritten, two of them Level.bin; Lava Tower's stamp becomes
        // PlusMaps.Version, and its screenshot keeps the old time.
        File.WriteAllText(Path.Combine(lava, "plus-version.txt"), "plus-1.0.0-maps-1");
        Session.Start(home);
        times = Times(home);
        var rewritten = Files(home).Where((f, i) => times[i] != new DateTime(2020, 1, 1)).Select(Path.GetFileName).ToList();
        Assert.Equal(4, rewritten.Count);
        Assert.Equal(2, rewritten.Count(f => f == "Level.bin"));
        Assert.Equal(PlusMaps.Version, File.ReadAllText(Path.Combine(lava, "plus-version.txt")));
        Assert.Equal(new DateTime(2020, 1, 1), File.GetLastWriteTimeUtc(Path.Combine(lava, "ScreenShot.png")));
    }

    [Fact]
    public void TheMapRowPlaysAMapWithItsSpawnsAndSize()
    {
        var host = Session.Start();
        host.JoinKeyboard(); host.JoinPad();
        host.Wait(30);
        host.Row(6);
        Example.Host.Online = true;
        // While online, the map row refuses with a toast and starts nothing.
        host.Key(KeyCode.Return);
        Assert.Equal("PLUS maps are for local games.", Session.Toast());
        Example.Host.Online = false;

        // Two right presses move the choice to Lava Tower.
        host.Key(KeyCode.RightArrow); host.Key(KeyCode.RightArrow);
        Assert.Contains("Lava Tower", host.Screen());
        host.Key(KeyCode.Return);
        var fix = UnityEngine.Object.FindObjectOfType<AspectFix>();
        // Lava Tower must set map size 14, close the menu, start the fight and spawn the two
        // fighters at z = -3 and 3.
        Assert.Equal(14f, fix.CurrentMapSize);
        Assert.Equal("Next stop: Lava Tower!", Session.Toast());
        Assert.False(Plugin.Instance.menu);
        Assert.True(GameManager.inFight);
        Assert.Equal((-3f, 3f), (host.Torso(0).position.z, host.Torso(1).position.z));

        // A size set from outside must not survive the next frame while the PLUS map runs.
        fix.SetMapSize(10f);
        host.Frame();
        Assert.NotEqual(10f, fix.CurrentMapSize);
    }

    [Fact]
    public void AMapThatCannotStartKeepsTheMenuOpen()
    {
        var home = Session.NewHome();
        var host = Session.Start(home);
        host.JoinKeyboard();
        // With Level.bin removed from Sky Islands, the start must fail with a toast and leave the
        // menu open.
        File.Delete(Path.Combine(home, "data", "CustomLevels", "PLUS Sky Islands", "Level.bin"));
        host.Row(6);
        host.Key(KeyCode.Return);
        Assert.Equal("Couldn't start that map right now.", Session.Toast());
        Assert.True(Plugin.Instance.menu);
    }
}
