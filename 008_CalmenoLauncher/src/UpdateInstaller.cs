/*
 * Copies the contents of the update folder over the launcher's own directory on a worker thread,
 * reporting each file through the splash screen. Files are counted first so progress has a total,
 * the folder is deleted only after a successful copy, and the callback is always posted back to
 * the UI thread.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using Calmeno.Launcher.Resources;


namespace Calmeno.Launcher
{
	class UpdateInstaller
	{
		public const int DebugPause = 100;

		public UpdateInstaller(SplashScreen splashScreen)
		{
			this._splashScreen = splashScreen;
		}


		public void InstallCurrentUpdates(Action callback)
		{
			if(callback == null) throw new ArgumentNullException();

			// With no update folder nothing is shown, no thread starts and the callback is not
			// invoked.
			if (!Directory.Exists(_splashScreen.UpdateDirName))
				return;

			_splashScreen.Activate();
			_splashScreen.Show();

			(new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(InstallCurrentUpdatesAsync))).Start(callback);
		}

		void InstallCurrentUpdatesAsync(object callback)
		{
			bool succeeded = false;
			try
			{
				CountFilesRecursive(_splashScreen.UpdateDirName);
				if (this._filesCount > 0)
				{
					// Counting uses the folder relative to the working directory while copying
					// uses it under the executable's folder; both see the same files only when
					// those directories match.
					string destDir = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), _splashScreen.UpdateDirName);
					CopyFilesRecursive(destDir);
				}
				succeeded = true;
			}
			catch (Exception)
			{
			}
			finally
			{
				// A failed copy keeps the folder, so the next launch offers the install again.
				if (succeeded && Directory.Exists(_splashScreen.UpdateDirName))
					Directory.Delete(_splashScreen.UpdateDirName, true);

				Action cb = callback as Action;
				Application.Current.Dispatcher.BeginInvoke(cb);
			}

		}

		void CopyFilesRecursive(string dirPath)
		{
			try
			{
				//copy files
				string[] files = Directory.GetFiles(dirPath);
				for (int i = 0; i < files.Length; ++i)
				{
					// Stripping the folder name maps each file onto the application directory,
					// e.g. C:\App\Calmeno.Editor.Update\bin\a.dll becomes C:\App\bin\a.dll.
					string destFile = files[i].Replace(_splashScreen.UpdateDirName + "\\", string.Empty);
					File.Copy(files[i], destFile, true);

					_splashScreen.Message = LocalizedStrings.CopyFile + "\n" + destFile;
					// The counter starts at 1 and is read before incrementing, so with 4 files
					// progress goes 0.25, 0.5, 0.75, 1.0.
					_splashScreen.Progress = ((double)_currentFileNumber) / _filesCount;
					_currentFileNumber++;
				}

				//copy directory
				string[] directores = Directory.GetDirectories(dirPath);
				for (int i = 0; i < directores.Length; ++i)
				{
					string destDir = directores[i].Replace(_splashScreen.UpdateDirName + "\\", string.Empty);
					if (!Directory.Exists(destDir))
						Directory.CreateDirectory(destDir);

					CopyFilesRecursive(directores[i]);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		void CountFilesRecursive(string dirPath)
		{
			_filesCount += Directory.GetFiles(dirPath).Length;

			string[] folders = Directory.GetDirectories(dirPath);
			for (int i = 0; i < folders.Length; ++i)
				CountFilesRecursive(folders[i]);
		}

		int _filesCount;
		int _currentFileNumber = 1;
		SplashScreen _splashScreen;
	}
}
