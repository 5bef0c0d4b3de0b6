// The test harness, switched on by its flag file, run in two of its modes.
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests;

public class HarnessTests
{
    /// <summary>Runs frames until the harness logs "test done", for at most that many seconds of real time.</summary>
    static string Run(string mode, int seconds)
    {
        var home = Session.NewHome();
        var config = Path.Combine(home, "BepInEx", "config");
        Directory.CreateDirectory(config);
        // The mode written to plus-test.txt switches the harness on and chooses what it runs.
        File.WriteAllText(Path.Combine(config, "plus-test.txt"), mode);
        var log = Path.Combine(config, "plus-test-log.txt");
        var host = Session.Start(home);
        var until = Stopwatch.StartNew();
        while (until.Elapsed.TotalSeconds < seconds && !(File.Exists(log) && File.ReadAllText(log).Contains("test done"))) host.Wait(60);
        return File.ReadAllText(log);
    }

    [Fact]
    public void MapModeScreenshotsTheListedMaps()
    {
        // "maps 2" is expected to play PLUS Mega Arena, never Sky Islands, and to save its shot as
        // 02-PLUS_Mega_Arena.png.
        var log = Run("maps 2", 60);
        Assert.Contains("play PLUS Mega Arena -> True", log);
        Assert.DoesNotContain("Sky Islands", log);
        Assert.Contains("extra fighter id 1", log);
        Assert.EndsWith("test done\r\n", log);
        var shot = Path.Combine(BepInEx.Paths.ConfigPath, "plus-shots", "02-PLUS_Mega_Arena.png");
        // 0x89 is the first byte of the PNG signature.
        Assert.Equal(0x89, File.ReadAllBytes(shot)[0]);
    }

    [Fact]
    public void WeaponsModeMeetsPlusPickupsTheGameDrops()
    {
        var log = Run("weapons", 60);
        // At least one PLUS pickup must be among those the game dropped.
        Assert.Matches("pickups \\d+, PLUS [1-9]", log);
        Assert.Contains("give Splitter -> True", log);
        Assert.EndsWith("test done\r\n", log);
    }

    [Fact]
    public void PerfModeReportsFramesWithTheMenuClosedAndOpen()
    {
        var log = Run("perf", 60);
        Assert.Matches("menu closed: \\d+ fps", log);
        Assert.Matches("menu OPEN: \\d+ fps", log);
        Assert.EndsWith("test done\r\n", log);
    }
}
