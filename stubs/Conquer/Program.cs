// Stand-in for the game, a native program named Conquer: prints the display keys it finds in
// ini/GameSetup.Ini and runs until it is ended.
using System.Text.RegularExpressions;

string setup = Path.Combine(AppContext.BaseDirectory, "ini", "GameSetup.Ini");
foreach (string line in File.ReadAllLines(setup))
{
    if (Regex.IsMatch(line, "^(ScrWidth|ScrHeight|FullScrType|ScreenModeRecord)=", RegexOptions.IgnoreCase)) Console.WriteLine(line);
}
Thread.Sleep(Timeout.Infinite);
