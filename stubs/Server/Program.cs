// Runs the plain stand-in for the add-in's web services as a console program: MiviVan.StandInServer.exe [port]
using System;
using System.Threading;

namespace MiviVan.StandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5055;
            using (var server = new StandInServer(port))
            {
                server.Start();
                Console.WriteLine("Stand-in services on " + server.Url + "; point the add-in at them with:");
                Console.WriteLine("MIVIVAN_API_URL=" + server.Url + "/api");
                Console.WriteLine("MIVIVAN_PLUGIN_URL=" + server.Url);
                Console.WriteLine("MIVIVAN_AUTH_URL=" + server.Url);
                Console.WriteLine("Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
