// Stand-in for the .NET Framework 4.5.1 installer and the third-party installers: one program, served under
// each of their names. It records its name and arguments on a line of $STUB_WORK/installs.log; as the .NET
// installer it records Release 378675 under the registry's NDP v4 Full key. It exits 0, or 1603 when its name
// contains $STUB_FAIL.
using Microsoft.Win32;
using System;
using System.IO;

static class Installer
{
    static int Main(string[] args)
    {
        string name = Path.GetFileName(typeof(Installer).Assembly.Location);
        System.IO.File.AppendAllText(Path.Combine(Environment.GetEnvironmentVariable("STUB_WORK"), "installs.log"),
            name + " " + string.Join(" ", args) + "\n");

        string fail = Environment.GetEnvironmentVariable("STUB_FAIL");
        if (!string.IsNullOrEmpty(fail) && name.Contains(fail))
        {
            return 1603;
        }

        if (name.StartsWith("NDP451"))
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                key.SetValue("Release", 378675);
            }
        }

        return 0;
    }
}
