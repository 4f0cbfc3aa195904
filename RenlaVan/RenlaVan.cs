/*
 * Launches a game client after making sure a Flash control is registered and forcing the game's
 * setup INI to the primary screen's resolution in full-screen mode. Main checks that the client
 * exists, then calls InstallFlashIfNeeded, which may run regsvr32 elevated. ConfigureAutomaticHd
 * then rewrites the INI, and Main marks it read-only. Main starts the client and waits for a new
 * "Conquer" process to appear and exit. The finally block clears the read-only flag only if Main
 * set it, so the INI is unlocked whether the game ran or failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class RenlaVan
{
    [STAThread]
    private static void Main()
    {
        string gameDirectory = AppDomain.CurrentDomain.BaseDirectory;
        string client = Path.Combine(gameDirectory, "TelnoMex.exe");
        string flash = Path.Combine(gameDirectory, "Flash.ocx");
        string setup = Path.Combine(gameDirectory, @"ini\GameSetup.Ini");
        if (!File.Exists(client))
        {
            Error("TelnoMex.exe was not found beside the launcher.");
            return;
        }
        // The helper has already shown its error, so the launch just stops here.
        if (!InstallFlashIfNeeded(gameDirectory, flash)) return;
        bool lockedAutomaticHd = false;
        try
        {
            ConfigureAutomaticHd(setup);
            // The read-only flag is set after the rewrite so the forced settings stay while the
            // game runs, and lockedAutomaticHd lets finally clear only a flag this launcher set.
            File.SetAttributes(setup, File.GetAttributes(setup) | FileAttributes.ReadOnly);
            lockedAutomaticHd = true;

            // The started executable is TelnoMex.exe, so the process to wait on is found by name
            // instead; IDs already running are excluded so only one that appears after this launch
            // is picked.
            HashSet<int> existing = new HashSet<int>();
            foreach (Process candidate in Process.GetProcessesByName("Conquer")) existing.Add(candidate.Id);
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = client;
            startInfo.WorkingDirectory = gameDirectory;
            startInfo.UseShellExecute = true;
            Process.Start(startInfo);

            Process game = null;
            // The loop polls every 500 ms for up to ten minutes; if no new process appears, Main
            // skips waiting and finally unlocks the INI at once.
            DateTime timeLimit = DateTime.Now.AddMinutes(10);
            while (DateTime.Now < timeLimit && game == null)
            {
                foreach (Process candidate in Process.GetProcessesByName("Conquer"))
                {
                    if (!existing.Contains(candidate.Id))
                    {
                        game = candidate;
                        break;
                    }
                }
                if (game == null) Thread.Sleep(500);
            }
            if (game != null)
            {
                // A failure while waiting is swallowed, so no error dialog is shown for it.
                try { game.WaitForExit(); } catch { }
            }
        }
        catch (Exception ex)
        {
            Error("Could not start the game in automatic HD mode:\r\n" + ex.Message);
        }
        finally
        {
            if (lockedAutomaticHd && File.Exists(setup))
            {
                try
                {
                    File.SetAttributes(setup, File.GetAttributes(setup) & ~FileAttributes.ReadOnly);
                }
                catch { }
            }
        }
    }

    private static void ConfigureAutomaticHd(string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException("ini\\GameSetup.Ini was not found.", path);
        // The read-only flag is cleared first so the copy and the write succeed even if an earlier
        // run left it set; the backup is overwritten on every run.
        File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
        string directory = Path.GetDirectoryName(path);
        string backup = Path.Combine(directory, "GameSetup.before-auto-hd.Ini");
        File.Copy(path, backup, true);

        // These defaults stay if there is no primary screen or the query throws; otherwise each
        // size is at least 1024x768, so an 800x600 screen gives 1024x768.
        int width = 1920;
        int height = 1080;
        try
        {
            if (Screen.PrimaryScreen != null)
            {
                width = Math.Max(1024, Screen.PrimaryScreen.Bounds.Width);
                height = Math.Max(768, Screen.PrimaryScreen.Bounds.Height);
            }
        }
        catch { }

        string text = File.ReadAllText(path, Encoding.Default);
        // Each pattern replaces a whole line that starts with the key, ignoring case, and stops
        // before the line break; a key missing from the file is not added.
        text = Regex.Replace(text, @"(?im)^ScrWidth=[^\r\n]*", "ScrWidth=" + width);
        text = Regex.Replace(text, @"(?im)^ScrHeight=[^\r\n]*", "ScrHeight=" + height);
        text = Regex.Replace(text, @"(?im)^FullScrType=[^\r\n]*", "FullScrType=1");
        text = Regex.Replace(text, @"(?im)^ScreenModeRecord=[^\r\n]*", "ScreenModeRecord=4");
        File.WriteAllText(path, text, Encoding.Default);
    }

    private static bool InstallFlashIfNeeded(string gameDirectory, string flash)
    {
        if (IsFlashRegistered()) return true;
        if (!File.Exists(flash))
        {
            Error("Flash.ocx was not found in the game folder.");
            return false;
        }

        try
        {
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // On 64-bit Windows the SysWOW64 copy of regsvr32 is the 32-bit one.
            string regsvr = Path.Combine(windows, Environment.Is64BitOperatingSystem ? @"SysWOW64\regsvr32.exe" : @"System32\regsvr32.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = regsvr;
            startInfo.Arguments = "/s \"" + flash + "\"";
            startInfo.WorkingDirectory = gameDirectory;
            startInfo.UseShellExecute = true;
            // The runas verb requests elevation; if the prompt is declined, Process.Start throws
            // and the catch below reports it.
            startInfo.Verb = "runas";
            Process process = Process.Start(startInfo);
            process.WaitForExit();
            // Success needs both a zero exit code and a fresh registry check.
            if (process.ExitCode == 0 && IsFlashRegistered()) return true;
            Error("Flash could not be registered. Run the launcher as administrator.");
        }
        catch (Exception ex)
        {
            Error("Flash installation was cancelled or failed:\r\n" + ex.Message);
        }
        return false;
    }

    private static bool IsFlashRegistered()
    {
        // The control counts as registered only if the default value of this key names a file that
        // exists, with surrounding quotes trimmed first.
        using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{D27CDB6E-AE6D-11CF-96B8-444553540000}\InprocServer32"))
        {
            if (key == null) return false;
            object value = key.GetValue(null);
            return value is string && !string.IsNullOrWhiteSpace((string)value)
                && File.Exists(((string)value).Trim('"'));
        }
    }

    private static void Error(string message)
    {
        MessageBox.Show(message, "Sellebex Co", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
