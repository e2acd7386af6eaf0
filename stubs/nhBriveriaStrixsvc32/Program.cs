// Stands in for the maker's service host, nhBriveriaStrixsvc32.exe, which starts and stops the driver's services:
// "/Start" or "/Stop" followed by the services' names. It takes the command, reports it and ends.
using System;
using System.Linq;

namespace nhBriveriaStrixsvc32
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "/Start" && args[0] != "/Stop"))
            {
                Console.Error.WriteLine("Usage: nhBriveriaStrixsvc32 /Start|/Stop service...");
                return 1;
            }
            Console.WriteLine((args[0] == "/Start" ? "Started: " : "Stopped: ") + string.Join(", ", args.Skip(1)));
            return 0;
        }
    }
}
