/*
 * These tests start the launchers as a user would and judge them by what they leave behind: an
 * error box found by its window title, a running Conquer process, a registry values file and the
 * rewritten GameSetup.Ini. Run hands a command to sh and reports exit code 0 as success. Each game
 * test first lays out a fresh folder through game-folder.sh, then runs that script again with
 * "start" on the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The programs are started as a user starts them, under the display that xvfb-run gives the tests
// (1600x700, so the height is raised to its least of 768). All tests stand in one class so that they
// run one after another and one error box at a time is on the screen.
public class LauncherTests
{
    /// <summary>
    /// Climbs four levels from the test output directory; the paths below treat the result as the
    /// folder holding stubs and the launcher projects.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    private static readonly string GameFolder = Path.Combine(Root, "stubs", "game-folder.sh");

    private static Process Start(string file, string arguments, string path = null)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo(file, arguments) { UseShellExecute = false };
        // Only PATH is replaced, and only for the child process; the rest of the environment is
        // inherited.
        if (path != null) startInfo.EnvironmentVariables["PATH"] = path;
        return Process.Start(startInfo);
    }

    private static bool Run(string command)
    {
        // The command sits inside double quotes, so it must not contain double quotes itself.
        Process process = Start("sh", "-c \"" + command + "\"");
        process.WaitForExit();
        return process.ExitCode == 0;
    }

    private static bool ShowsErrorBox(string title)
    {
        // The pattern is anchored at both ends, so only an exact title matches; timeout makes
        // xdotool fail after 60 seconds with no match.
        return Run("timeout 60 xdotool search --sync --name '^" + title + "$'");
    }

    private static string LayOutGameFolder()
    {
        string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Assert.True(Run(GameFolder + " " + directory + " layout"));
        return directory;
    }

    [Fact]
    public void WebsiteLauncherShowsItsErrorBoxWhenNoProgramOpensTheAddress()
    {
        // An empty directory as PATH leaves no program that can open the address.
        string emptyPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Process launcher = Start("mono", Path.Combine(Root, "SellebexWebsiteLauncher/bin/Debug/net48/SellebexWebsiteLauncher.exe"), emptyPath);
        try
        {
            Assert.True(ShowsErrorBox("Sample Co"));
            // The launcher must still be running while its box shows; the finally block kills it
            // so the next test starts with no box on screen.
            Assert.False(launcher.WaitForExit(1000));
        }
        finally
        {
            launcher.Kill();
            launcher.WaitForExit();
        }
    }

    [Fact]
    public void LauncherRegistersFlashSetsTheScreenSizeAndStartsTheGame()
    {
        string directory = LayOutGameFolder();
        string setup = Path.Combine(directory, "ini", "GameSetup.Ini");
        string original = "[ScreenMode]\r\nScrWidth=800\r\nscrheight=600\r\nFullScrType=0\r\n[Sound]\r\nVolume=80\r\n";
        File.WriteAllText(setup, original);
        // Ids recorded first, so a Conquer process already running is not taken for the new one.
        int[] existing = Process.GetProcessesByName("Conquer").Select(p => p.Id).ToArray();

        Process launcher = Start(GameFolder, directory + " start");
        // The launcher must exit while the game, which never ends by itself, keeps running.
        Assert.True(launcher.WaitForExit(60000));
        Process game = Process.GetProcessesByName("Conquer").FirstOrDefault(p => !existing.Contains(p.Id));
        Assert.NotNull(game);
        game.Kill();

        string registered = Path.Combine(directory, "registry/ClassesRoot/clsid/{d27cdb6e-ae6d-11cf-96b8-444553540000}/inprocserver32/values.xml");
        Assert.Contains(">" + Path.Combine(directory, "Flash.ocx") + "<", File.ReadAllText(registered));
        Assert.Equal(original, File.ReadAllText(Path.Combine(directory, "ini", "GameSetup.before-auto-hd.Ini")));
        // The rewritten lines keep their CR; ScreenModeRecord was absent and stays so.
        Assert.Equal("[ScreenMode]\r\nScrWidth=1600\r\nScrHeight=768\r\nFullScrType=1\r\n[Sound]\r\nVolume=80\r\n", File.ReadAllText(setup));
        // stat prints a mode such as -rw-r--r--, and ^..w checks that the owner's write bit is
        // set.
        Assert.True(Run("stat -c %A " + setup + " | grep -q ^..w"));
    }

    [Theory]
    [InlineData("TelnoMex.exe")]
    [InlineData("Flash.ocx")]
    [InlineData("ini/GameSetup.Ini")]
    public void LauncherShowsItsErrorBoxAndLeavesTheSettingsWhenAFileIsMissing(string missing)
    {
        string directory = LayOutGameFolder();
        string setup = Path.Combine(directory, "ini", "GameSetup.Ini");
        File.Delete(Path.Combine(directory, missing));
        string before = File.Exists(setup) ? File.ReadAllText(setup) : null;

        Process launcher = Start(GameFolder, directory + " start");
        try
        {
            Assert.True(ShowsErrorBox("Sellebex Co"));
        }
        finally
        {
            launcher.Kill();
            launcher.WaitForExit();
        }
        // When the Ini itself was deleted, both sides are null, so it must still be absent.
        Assert.Equal(before, File.Exists(setup) ? File.ReadAllText(setup) : null);
        Assert.False(File.Exists(Path.Combine(directory, "ini", "GameSetup.before-auto-hd.Ini")));
    }
}
