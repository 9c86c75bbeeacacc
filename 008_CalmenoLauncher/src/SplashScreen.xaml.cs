/*
 * Runs the launcher's update flow behind a splash window and then starts Calmeno.Editor.exe. On
 * load, a leftover update folder is offered for installation at once. Otherwise a timer waits out
 * the splash time, downloads the update XML, and compares each listed assembly's version and each
 * resource's write time with the local file. Newer files go to UpdateManager to be downloaded into
 * the update folder, then to UpdateInstaller, which copies them over the application and calls
 * back to stamp the settings file and start the editor. Worker threads report only through the
 * Message and Progress setters, which marshal to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Calmeno.Launcher.Properties;
using Calmeno.Launcher.Resources;
using System.Windows.Threading;
using System.Globalization;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Calmeno.Launcher
{
	/// <summary>
	/// Interaction logic for SplashScreen.xaml
	/// </summary>
	public partial class SplashScreen : Window
	{
		/// <summary>
		/// Resolved against the current working directory wherever it is used, both to start the
		/// editor and to match running processes.
		/// </summary>
		const string MainApplicationPath = "Calmeno.Editor.exe";
		const float SplashTimeInSeconds = 3f;

		public SplashScreen()
		{
			InitializeComponent();

			TextBlockMessage.Text = string.Empty;
			_setMessageAction = SetMessage;
			_setProgressAction = SetProgress;

			// Polls every 200 ms; the tick handler decides when the 3-second splash time is over,
			// so the check starts at most one interval after that.
			_timer = new DispatcherTimer();
			_timer.Interval = TimeSpan.FromMilliseconds(200);
			_timer.Tick += _timer_Tick;
			Loaded += SplashScreen_Loaded;
		}

		void SetProgress(double value)
		{
			ProgressBar.IsIndeterminate = false;
			ProgressBar.Value = value;
		}

		void SetMessage(string value)
		{
			TextBlockMessage.Text = value;
		}

		void SplashScreen_Loaded(object sender, RoutedEventArgs e)
		{
			// An update folder left by an earlier run counts as a pending install; a failed
			// download deletes the folder so it is not offered here.
			if (Directory.Exists(UpdateDirName))
			{
				if (MessageBox.Show(LocalizedStrings.DoYouWantToInstall, LocalizedStrings.NewUpdatesAvailable, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					Install(); // OnInstallComplete starts the editor once the files are copied
				else
				{
					// TryStartMainApplication already shuts the application down in its finally
					// block, so this Shutdown repeats that request.
					TryStartMainApplication();
					Application.Current.Shutdown();
				}
			}
			else
			{
				_startTime = DateTime.Now;
				_timer.Start();
				Message = LocalizedStrings.CheckForUpdates;
			}
		}

		void _timer_Tick(object sender, EventArgs e)
		{
			TimeSpan splashTime = TimeSpan.FromSeconds(SplashTimeInSeconds);

			if (DateTime.Now - _startTime > splashTime)
			{
				// DownloadDataAsync returns immediately, so the timer is stopped within this same
				// tick and the check runs only once.
				CheckForUpdateAsync();
				_timer.Stop();
			}
		}

		void CheckForUpdateAsync()
		{
			Message = LocalizedStrings.CheckForUpdates;

			UpdateWebClient wc = new UpdateWebClient();
			wc.DownloadDataCompleted += WebClient_DownloadDataCompleted;
			wc.DownloadDataAsync(UpdateUri);
		}

		/// <summary>
		/// WebClient raises this through the synchronization context captured by DownloadDataAsync,
		/// so the message boxes below run on the UI thread. Cancellation, any error or a null body
		/// all lead straight to starting the editor.
		/// </summary>
		void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			if (e.Cancelled || e.Error != null || e.Result == null)
			{
				Message = LocalizedStrings.ConnectionFailed;

				TryStartMainApplication();

				return;
			}

			try
			{
				// Expects a root whose Assemblies children are Assembly elements with Name and
				// Version, and whose Resources children are File elements with Name and
				// LastWriteTime; each Name is a path relative to the working directory and to the
				// update URL.
				XmlReader xmlFile = XmlReader.Create(new MemoryStream(e.Result));
				XElement updateFile = XElement.Load(xmlFile);

				_filesForUpdate = new List<string>();

				foreach (XElement assembly in updateFile.Elements("Assemblies").Elements())
					if (NeedUpdateAssembly(assembly))
						_filesForUpdate.Add(assembly.Attribute("Name").Value);

				foreach (XElement resource in updateFile.Elements("Resources").Elements())
					if (NeedUpdateResource(resource))
						_filesForUpdate.Add(resource.Attribute("Name").Value);

			}
			catch (Exception)
			{
			}

			// If parsing fails before the list is created it stays null and the editor starts; if
			// it fails later, the names found so far are still offered for download.
			if (_filesForUpdate != null && _filesForUpdate.Count > 0)
			{
				if (MessageBox.Show(LocalizedStrings.DoYouWantToDownload, LocalizedStrings.NewUpdatesAvailable, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
				{
					DownloadUpdates();
				}
				else
				{
					TryStartMainApplication();
				}
			}
			else
			{
				TryStartMainApplication();
			}
		}

		void DownloadUpdates()
		{
			_updater = new UpdateManager(this, UpdateUri, _filesForUpdate);
			_updater.DownloadUpdateAsync(DownloadUpdateComplete);
		}

		void DownloadUpdateComplete(bool result)
		{
			if (result)
			{
				Install();
			}
			else
			{
				Message = LocalizedStrings.ConnectionFailed;
				// The folder holds only what was fetched before the failure; removing it keeps
				// SplashScreen_Loaded from offering it as a ready install next time.
				if (Directory.Exists(UpdateDirName))
					Directory.Delete(UpdateDirName, true);
				TryStartMainApplication();
			}
		}

		/// <summary>
		/// Kills each running editor whose module path matches the local executable, then polls
		/// every 500 ms on the calling thread until no process of that name remains, whichever
		/// folder it runs from; after more than 10 seconds it shuts down without installing.
		/// </summary>
		void Install()
		{
			DateTime start = DateTime.Now;
			while (true)
			{
				Process[] runProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(MainApplicationPath));
				foreach (Process p in runProcesses)
				{
					if (p.MainModule.FileName == Path.GetFullPath(MainApplicationPath))
						p.Kill();
				}

				Thread.Sleep(500);

				Process[] aliveProcess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(MainApplicationPath));

				//succses! all mismached process is closed
				if (aliveProcess.Length == 0)
					break;

				//if expired timeout
				if ((DateTime.Now - start).TotalSeconds > 10)
				{
					Message = LocalizedStrings.CannotStop;
					Application.Current.Shutdown();
					return;
				}
			}

			// Copying runs on the installer's own thread; OnInstallComplete is queued back to the
			// UI thread when it ends, whether or not the copy succeeded.
			UpdateInstaller installer = new UpdateInstaller(this);
			installer.InstallCurrentUpdates(OnInstallComplete);
		}

		/// <summary>
		/// Records the install time in %AppData%\CalmenoEditor\CalmenoEditorSettings.xml, creating
		/// the file as an empty Configuration element and adding LauncherSettings with an empty
		/// LastUpdate and an UpdateFrequency of 30 when missing. Any failure once the file exists,
		/// including duplicate elements that make SingleOrDefault throw, is swallowed and the stamp
		/// is skipped.
		/// </summary>
		public static void InstallComplete()
		{
			const string settingsName = "CalmenoEditorSettings.xml";
			string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor\\" + settingsName;

			if (!File.Exists(filePath))
			{
				string dirPath = Path.GetDirectoryName(filePath);
				if (!Directory.Exists(dirPath))
					Directory.CreateDirectory(dirPath);

				File.Create(filePath).Close();
				XElement config = new XElement("Configuration");
				config.Save(filePath);
			}

			try
			{
				XElement configuration = XElement.Load(filePath);
				XElement launcherSettings = configuration.Elements().SingleOrDefault(x => x.Name == "LauncherSettings");

				if (launcherSettings == null)
				{
					launcherSettings = new XElement("LauncherSettings");
					launcherSettings.Add(new XElement("LastUpdate"));
					launcherSettings.Add(new XElement("UpdateFrequency", 30f.ToString(CultureInfo.InvariantCulture)));
					configuration.Add(launcherSettings);
				}
				// ReSharper disable PossibleNullReferenceException
				XElement lastUpdate = launcherSettings.Elements().SingleOrDefault(x => x.Name == "LastUpdate");
				if (lastUpdate == null)
				{
					lastUpdate = new XElement("LastUpdate");
					launcherSettings.Add(lastUpdate);
				}
				// ReSharper restore PossibleNullReferenceException

				lastUpdate.Value = DateTime.Now.ToString(CultureInfo.InvariantCulture);

				configuration.Save(filePath);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Runs on the UI thread via the installer's BeginInvoke; the editor is started only if its
		/// executable is present, and the launcher shuts down either way.
		/// </summary>
		static void OnInstallComplete()
		{
			InstallComplete();
			if (File.Exists(MainApplicationPath))
				TryStartMainApplication();

			Application.Current.Shutdown();
		}

		/// <summary>
		/// The path is made absolute from the working directory. A launch failure shows the
		/// exception message and stack trace, and the finally block shuts the launcher down in
		/// every case, so this must be a caller's last step.
		/// </summary>
		internal static void TryStartMainApplication()
		{
			try
			{
				Process.Start(Path.GetFullPath(MainApplicationPath));
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message + "\n" + e.StackTrace, "Ошибка!");
			}
			finally
			{
				Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Downloads when the local file is missing, or when LastWriteTime parses and is later than
		/// the local file's last write time. An existing file with no, empty or unparsable time, or
		/// a remote time not later, is kept; elements not named File or without a Name are skipped.
		/// </summary>
		bool NeedUpdateResource(XElement resource)
		{
			if (resource.Name != "File")
				return false;

			XAttribute filePath = resource.Attribute("Name");
			if (filePath == null || filePath.Value == string.Empty)
				return false;

			//if file alredy exist
			if (File.Exists(filePath.Value))
			{
				FileInfo fileInfo = new FileInfo(filePath.Value);

				//file modified
				XAttribute lastWriteTime = resource.Attribute("LastWriteTime");
				if (lastWriteTime != null && (lastWriteTime.Value != string.Empty))
				{
					DateTime? fileLastWriteTime = TryParseDateTime(lastWriteTime.Value);

					if (fileLastWriteTime != null && fileLastWriteTime > fileInfo.LastWriteTime)
						return true;
					if (fileLastWriteTime == null)
						return false;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Parses with the invariant culture and turns any parse failure into null instead of an
		/// exception.
		/// </summary>
		DateTime? TryParseDateTime(string dateTime)
		{
			try
			{
				return DateTime.Parse(dateTime, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return null;
			}
		}

		bool NeedUpdateAssembly(XElement assembly)
		{
			if (assembly.Name != "Assembly")
				return false;

			XAttribute assemblyPath = assembly.Attribute("Name");
			if (assemblyPath == null || assemblyPath.Value == string.Empty)
				return false;

			//if file alredy exist
			if (File.Exists(assemblyPath.Value))
			{
				//check version
				try
				{
					var currentAssembly = System.Reflection.AssemblyName.GetAssemblyName(Path.GetFullPath(assemblyPath.Value));
					var newVersion = new Version(assembly.Attribute("Version").Value);
					if (currentAssembly.Version < newVersion)
						return true;

					//if assembly don't need update
					return false;
				}
				catch (Exception)
				{
					return true;
				}
			}

			return true;
		}

		/// <summary>
		/// Parsed anew from settings on every access, so an invalid setting throws in whichever
		/// caller reads it.
		/// </summary>
		static Uri UpdateUri { get { return new Uri(Settings.Default.UpdateUri); } }

		string _updateDirName;

		/// <summary>
		/// Calmeno.Editor.exe gives Calmeno.Editor.Update; the Directory checks in this class
		/// resolve it against the working directory.
		/// </summary>
		internal string UpdateDirName
		{
			get
			{
				if (_updateDirName == null)
					_updateDirName = Path.GetFileNameWithoutExtension(MainApplicationPath) + ".Update";

				return _updateDirName;
			}
		}

		List<string> _filesForUpdate;
		UpdateManager _updater;

		#region WPF

		/// <summary>
		/// The setter blocks on Dispatcher.Invoke until the UI thread has applied the text, so
		/// worker threads can call it; the getter reads the control directly and works only on the
		/// UI thread.
		/// </summary>
		public string Message
		{
			get
			{
				return TextBlockMessage.Text;
			}
			set
			{
				Dispatcher.Invoke(_setMessageAction, value);
			}
		}

		/// <summary>
		/// Receives fractions such as 0.25 from the download and install loops; the first set also
		/// takes the bar out of indeterminate mode.
		/// </summary>
		public double Progress
		{
			get
			{
				return ProgressBar.Value;
			}
			set
			{
				Dispatcher.Invoke(new Action<double>(SetProgress), value);
			}
		}

		Action<string> _setMessageAction;
		Action<double> _setProgressAction;
		DispatcherTimer _timer;
		DateTime _startTime;
		#endregion
	}
}
