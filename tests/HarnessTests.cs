// The test harness, switched on by its flag file, run in two of its modes.
using System.IO;
using Xunit;

namespace Tests;

public class HarnessTests
{
    static string Run(string mode, int seconds)
    {
        var home = Session.NewHome();
        var config = Path.Combine(home, "BepInEx", "config");
        Directory.CreateDirectory(config);
        File.WriteAllText(Path.Combine(config, "plus-test.txt"), mode);
        var host = Session.Start(home);
        host.Wait(seconds * 60);
        return File.ReadAllText(Path.Combine(config, "plus-test-log.txt"));
    }

    [Fact]
    public void MapModeScreenshotsTheListedMaps()
    {
        var log = Run("maps 2", 22);
        Assert.Contains("play PLUS Mega Arena -> True", log);
        Assert.DoesNotContain("Sky Islands", log);
        Assert.Contains("extra fighter id 1", log);
        Assert.EndsWith("test done\r\n", log);
        var shot = Path.Combine(BepInEx.Paths.ConfigPath, "plus-shots", "02-PLUS_Mega_Arena.png");
        Assert.Equal(0x89, File.ReadAllBytes(shot)[0]);
    }

    [Fact]
    public void PerfModeReportsFramesWithTheMenuClosedAndOpen()
    {
        var log = Run("perf", 25);
        Assert.Matches("menu closed: \\d+ fps", log);
        Assert.Matches("menu OPEN: \\d+ fps", log);
        Assert.EndsWith("test done\r\n", log);
    }
}
