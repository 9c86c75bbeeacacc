// Console entry of the services server stand-in (see ServicesServer.cs):
//   mono Calmeno.Stubs.ServicesServer.exe [prefix, default http://127.0.0.1:8081/] [seed file, default seed.xml beside the exe]
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace Calmeno.Stubs.ServicesServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8081/";
            var seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml");
            using (var server = new ServicesServer(prefix, XElement.Load(seed)))
            {
                server.Start();
                Console.WriteLine("Services server stand-in listening at " + prefix + " (Enter stops it)");
                if (Console.IsInputRedirected)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                else
                {
                    Console.ReadLine();
                }
            }
        }
    }
}
