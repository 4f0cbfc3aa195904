// Stand-in for Windows' regsvr32: "regsvr32 /s FILE" registers the control whose class id FILE holds
// by setting the default value of HKEY_CLASSES_ROOT\CLSID\{id}\InprocServer32 to FILE's full path;
// it exits with 1 when it can't read a class id from FILE.
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

internal static class Regsvr32
{
    private static int Main(string[] args)
    {
        string file = Path.GetFullPath(args[args.Length - 1]);
        Match id = Regex.Match(File.Exists(file) ? File.ReadAllText(file) : "", @"\{[0-9A-Fa-f-]{36}\}");
        if (!id.Success) return 1;
        using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + id.Value + @"\InprocServer32"))
        {
            key.SetValue(null, file);
        }
        return 0;
    }
}
