/*
 * Downloads each file named by the update check into the update folder next to the executable,
 * keeping its path relative to the update document's URL. The work runs synchronously on a
 * background thread, and the outcome reaches the UI thread as one bool, true only if every file
 * downloaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Calmeno.Launcher.Properties;
using Calmeno.Launcher.Resources;
using System.Linq;
using Application = System.Windows.Application;

namespace Calmeno.Launcher
{
	public class UpdateManager
	{
		public UpdateManager(SplashScreen splashScreen, Uri updateUri, List<string> filesForUpdate)
		{
			_splashScreen = splashScreen;
			_updateUri = updateUri;
			_filesForUpdate = filesForUpdate;
		}

		public void DownloadUpdateAsync(Action<bool> callback)
		{
			if(callback == null) throw new ArgumentException();
			_splashScreen.Show();
			// A background thread does not keep the process alive if the launcher shuts down
			// mid-download.
			new Thread(DownloadUpdateInternal) {IsBackground = true}.Start(callback);
		}

		void DownloadUpdateInternal(object callback)
		{
			bool result = false;
			try
			{
				DownloadUpdate();
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			finally
			{
				Action<bool> cb = callback as Action<bool>;
				// The first failed file ends the loop with false; files fetched before it stay on
				// disk for the caller to remove.
				Application.Current.Dispatcher.BeginInvoke(cb, result);
			}
		}

		void DownloadUpdate()
		{
			//if no files for update---exit
			if (_filesForUpdate.Count == 0)
				return;

			UpdateWebClient wc = new UpdateWebClient();

			string updatePath = Path.GetDirectoryName(_updateUri.LocalPath);

			_splashScreen.Progress = 0.0;
			int currentFileNumber = 1;

			foreach (var sourceFileName in _filesForUpdate)
			{
				// Only scheme, host and port come from the update URL; the path is the update
				// document's folder joined with the file name.
				UriBuilder updateFileUri = new UriBuilder();
				updateFileUri.Scheme = _updateUri.Scheme;
				updateFileUri.Host = _updateUri.Host;
				updateFileUri.Port = _updateUri.Port;
				updateFileUri.Path = Path.Combine(updatePath, sourceFileName);

				Uri currentSourceUri = updateFileUri.Uri;
				_splashScreen.Message = LocalizedStrings.Downloading + "\n" + currentSourceUri.LocalPath;

				string exeDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
				string updateDir = Path.Combine(exeDir, _splashScreen.UpdateDirName);
				if (!Directory.Exists(updateDir))
					Directory.CreateDirectory(updateDir);

				// Cuts the file URL where the document's last segment starts, e.g. update
				// .../u/update.xml and file .../u/bin/a.dll give bin/a.dll, rebuilt under the
				// update folder as bin\a.dll.
				string relatveFilePath = currentSourceUri.AbsoluteUri.Substring(_updateUri.AbsoluteUri.Length - _updateUri.Segments[_updateUri.Segments.Length - 1].Length);
				string[] parts = relatveFilePath.Split('/');

				string destFilePath = parts.Aggregate(updateDir, (current, s) => current + "\\" + s);

				string destDir = Path.GetDirectoryName(destFilePath);
				if (!Directory.Exists(destDir))
					Directory.CreateDirectory(destDir);

				try
				{
					wc.DownloadFile(currentSourceUri, destFilePath);
				}
				catch (Exception)
				{
					throw;
				}
				// As in the installer, the file just finished is counted, so the last one reports
				// 1.0.
				_splashScreen.Progress = ((double)currentFileNumber) / _filesForUpdate.Count;
				currentFileNumber++;
			}
		}

		bool _updateAvailable;
		Uri _updateUri;
		SplashScreen _splashScreen;
		List<string> _filesForUpdate;
	}
}
