// Stands in for the maker's launcher, nhBriveriaStrixUILauncher.exe: "/open_module Module.exe" starts that module
// from the launcher's own folder.
using System;
using System.Diagnostics;
using System.IO;

namespace nhBriveriaStrixUILauncher
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2 || args[0] != "/open_module")
            {
                return 1;
            }
            Process.Start(Path.Combine(AppContext.BaseDirectory, args[1]));
            return 0;
        }
    }
}
