// Console entry of the web site stand-in (see WebSite.cs):
//   mono Calmeno.Stubs.WebSite.exe [prefix, default http://127.0.0.1:8082/] [folder of the uploads and of
//   statistics.txt, default uploads beside the exe] [accounts file, default users.xml beside the exe]
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Calmeno.Stubs.WebSite
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var home = AppDomain.CurrentDomain.BaseDirectory;
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8082/";
            var storage = args.Length > 1 ? args[1] : Path.Combine(home, "uploads");
            var users = XElement.Load(args.Length > 2 ? args[2] : Path.Combine(home, "users.xml")).Elements("user")
                .ToDictionary(x => (string)x.Attribute("login"), x => (string)x.Attribute("password"));
            using (var site = new WebSite(prefix, storage, users))
            {
                site.Start();
                Console.WriteLine("Web site stand-in listening at " + prefix + ", uploads in " + storage + " (Enter stops it)");
                if (!Console.IsInputRedirected)
                {
                    Console.ReadLine();
                }
                else
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }
    }
}
