// Stand-in for the update server that Calmeno.Launcher (UpdateUri setting) and the editor's
// Updater ask. It serves a folder over HTTP on this machine only (127.0.0.1): a request path is a
// file under the folder. A manifest that is not a file there is made from the files in its folder:
//   UpdateInfo.xml (launcher): <UpdateInfo><Assemblies><Assembly Name="a.dll" Version="1.0.0.0"/>...
//     </Assemblies><Resources><File Name="sub/b.png" LastWriteTime="..."/>...</Resources></UpdateInfo>
//     for every file below the folder: .NET assemblies with their version, other files with their
//     write time; the launcher fetches each changed one from beside the manifest.
//   Update.xml (editor): <Update><Version/><Url/><Sum/></Update> for the first *.exe or *.msi in
//     the folder: its file version, its address and its length (the Sum the editor checks).
// Start: mono UpdateServer.exe <folder> [port]   (port 8080 when none is given)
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

namespace UpdateServer
{
	public class UpdateServer : IDisposable
	{
		readonly string _folder;
		readonly HttpListener _listener = new HttpListener();

		public UpdateServer(string folder, int port)
		{
			_folder = Path.GetFullPath(folder);
			Prefix = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(Prefix);
		}

		public string Prefix { get; private set; }

		public void Start()
		{
			_listener.Start();
			_listener.BeginGetContext(OnRequest, null);
		}

		public void Dispose()
		{
			_listener.Close();
		}

		void OnRequest(IAsyncResult ar)
		{
			HttpListenerContext context;
			try
			{
				context = _listener.EndGetContext(ar);
				_listener.BeginGetContext(OnRequest, null);
			}
			catch (Exception) // the listener was closed
			{
				return;
			}

			using (HttpListenerResponse response = context.Response)
			{
				Uri url = context.Request.Url;
				string path = Path.Combine(_folder, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
				byte[] body = File.Exists(path) ? File.ReadAllBytes(path) : MakeManifest(path, url);
				if (body == null)
				{
					response.StatusCode = 404;
					return;
				}

				response.ContentLength64 = body.Length;
				if (context.Request.HttpMethod != "HEAD")
					response.OutputStream.Write(body, 0, body.Length);
			}
		}

		static byte[] MakeManifest(string path, Uri url)
		{
			string dir = Path.GetDirectoryName(path);
			if (!Directory.Exists(dir))
				return null;

			XElement manifest = null;
			if (Path.GetFileName(path) == "UpdateInfo.xml")
				manifest = MakeLauncherManifest(dir);
			else if (Path.GetFileName(path) == "Update.xml")
				manifest = MakeEditorManifest(dir, url);

			return manifest == null ? null : Encoding.UTF8.GetBytes(manifest.ToString());
		}

		static XElement MakeLauncherManifest(string dir)
		{
			XElement assemblies = new XElement("Assemblies");
			XElement resources = new XElement("Resources");
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				string name = file.Substring(dir.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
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

		static XElement MakeEditorManifest(string dir, Uri url)
		{
			string setup = Directory.GetFiles(dir).Where(f => f.EndsWith(".exe") || f.EndsWith(".msi")).OrderBy(f => f).FirstOrDefault();
			if (setup == null)
				return null;

			return new XElement("Update",
				new XElement("Version", FileVersionInfo.GetVersionInfo(setup).FileVersion),
				new XElement("Url", new Uri(url, Uri.EscapeDataString(Path.GetFileName(setup)))),
				new XElement("Sum", new FileInfo(setup).Length));
		}

		static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: UpdateServer.exe <folder> [port]");
				return;
			}

			UpdateServer server = new UpdateServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080);
			server.Start();
			Console.WriteLine("Serving {0} at {1}", server._folder, server.Prefix);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
