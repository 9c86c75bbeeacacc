// Stand-in for the update server that Calmeno.Launcher (UpdateUri setting) and the editor's
// Updater ask. It serves a folder over HTTP on this machine only (127.0.0.1): a request path is a
// file under the folder. A manifest that is not a file there is made from the files in its folder:
//   UpdateInfo.xml (launcher): <UpdateInfo><Assemblies><Assembly Name="a.dll" Version="1.0.0.0"/>...
//     </Assemblies><Resources><File Name="sub/b.png" LastWriteTime="..."/>...</Resources></UpdateInfo>
//     for every file below the folder: .NET assemblies with their version, other files with their
//     write time; the launcher fetches each changed one from beside the manifest.
//   Update.xml (editor): <Update><Version/><Url/><Sum/></Update> for the first *.exe in the folder
//     (the editor saves it as an .exe and starts it): its file version, its address and its length
//     (the Sum the editor checks).
// Start: mono Calmeno.Stubs.UpdateServer.exe <folder> [prefix, default http://127.0.0.1:8083/]
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Calmeno.Stubs.UpdateServer
{
    public class UpdateServer : LoopbackServer
    {
        private readonly string _folder;

        public UpdateServer(string prefix, string folder) : base(prefix)
        {
            _folder = Path.GetFullPath(folder);
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            using (response)
            {
                var path = Path.Combine(_folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
                var body = File.Exists(path) ? File.ReadAllBytes(path) : MakeManifest(path, request.Url);
                if (body == null)
                {
                    response.StatusCode = 404;
                    return;
                }

                response.ContentLength64 = body.Length;
                if (request.HttpMethod != "HEAD")
                {
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private static byte[] MakeManifest(string path, Uri url)
        {
            var dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                return null;
            }

            XElement manifest = null;
            if (Path.GetFileName(path) == "UpdateInfo.xml")
            {
                manifest = MakeLauncherManifest(dir);
            }
            else if (Path.GetFileName(path) == "Update.xml")
            {
                manifest = MakeEditorManifest(dir, url);
            }
            return manifest == null ? null : Encoding.UTF8.GetBytes(manifest.ToString());
        }

        private static XElement MakeLauncherManifest(string dir)
        {
            var assemblies = new XElement("Assemblies");
            var resources = new XElement("Resources");
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                var name = file.Substring(dir.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                try
                {
                    assemblies.Add(new XElement("Assembly", new XAttribute("Name", name), new XAttribute("Version", AssemblyName.GetAssemblyName(file).Version)));
                }
                catch (BadImageFormatException)
                {
                    resources.Add(new XElement("File", new XAttribute("Name", name), new XAttribute("LastWriteTime", File.GetLastWriteTime(file).ToString(CultureInfo.InvariantCulture))));
                }
            }
            return new XElement("UpdateInfo", assemblies, resources);
        }

        private static XElement MakeEditorManifest(string dir, Uri url)
        {
            var setup = Directory.GetFiles(dir).Where(f => f.EndsWith(".exe")).OrderBy(f => f).FirstOrDefault();
            if (setup == null)
            {
                return null;
            }

            return new XElement("Update",
                new XElement("Version", FileVersionInfo.GetVersionInfo(setup).FileVersion),
                new XElement("Url", new Uri(url, Uri.EscapeDataString(Path.GetFileName(setup)))),
                new XElement("Sum", new FileInfo(setup).Length));
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: mono Calmeno.Stubs.UpdateServer.exe <folder> [prefix, default http://127.0.0.1:8083/]");
                return;
            }

            var prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:8083/";
            using (var server = new UpdateServer(prefix, args[0]))
            {
                server.Start();
                Console.WriteLine("Update server stand-in serving " + Path.GetFullPath(args[0]) + " at " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
