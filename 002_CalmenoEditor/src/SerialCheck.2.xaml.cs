/*
 * Licenses the editor through a per-user isolated-storage file whose first line is the first-start
 * date and whose second line is a serial, checked against a public key embedded in the assembly.
 * IsRegistred and CheckSerial both create the file with today's date when it is missing. Otherwise
 * they read the date into the shared _firstStartTime and validate the serial, and CheckSerial
 * opens this dialog whenever validation fails. The dialog's constructor reads _firstStartTime, so
 * one of those checks should run before it is shown.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using Calmeno.Api;

namespace Calmeno.Editor
{
	public partial class SerialCheck
	{
		public static string ParamsFileName = "abyrvalg";
		/// <summary>
		/// Day, month and four-digit year separated by dots; writing and parsing must use the same
		/// pattern.
		/// </summary>
		private const string DateFormat = "dd.MM.yyyy";
		/// <summary>
		/// Created and keyed once by the SignHelper property, then reused for every check.
		/// </summary>
		private static SignHelper _signHelper;
		/// <summary>
		/// Set by whichever static method reads or writes the file; if none has run, it stays
		/// DateTime.MinValue and the trial button starts disabled.
		/// </summary>
		private static DateTime _firstStartTime;

		public SerialCheck()
		{
			InitializeComponent();
			Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			// The trial is allowed while less than 14 days have passed since first start: 13.9
			// days enables the button, 14.0 disables it.
			btnContinueTrial.IsEnabled = (DateTime.Now - _firstStartTime).TotalDays < 14;
		}

		private void Register_Click(object sender, RoutedEventArgs e)
		{
			var serial = txtSerial.Text;
			// Makes the entered text always end with one space before it is checked and saved.
			if (!serial.EndsWith(" "))
				serial = serial + " ";
            if (!SignHelper.CheckSignature(serial))
            {
                MessageBox.Show("Неверный серийный номер!");
                return;
            }

			// CreateFile replaces any existing file, so registering also resets the stored
			// first-start date to now.
			using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
			{
				using (var stream = storage.CreateFile(ParamsFileName))
				{
					using (var writer = new StreamWriter(stream))
					{
						_firstStartTime = DateTime.Now;
						writer.WriteLine(_firstStartTime.ToString(DateFormat));
						writer.WriteLine(serial);
					}
				}
			}

            DialogResult = true;
            Close();
		}

        private void ContinueTrial_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

		private static SignHelper SignHelper
		{
			get
			{
				if (_signHelper != null) return _signHelper;
                _signHelper = new SignHelper();                
                // The resource name must match the embedded file exactly, or no key stream is
                // found.
                using (var keyStream = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Calmeno.Editor.public_key.xml")))
                {                    
                    _signHelper.ImportKey(keyStream);                    
                }
				return _signHelper;
			}
		}

		public static bool IsRegistred()
		{
			using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
			{
				// First run: record today's date with no serial and report unregistered.
				if (storage.FileExists(ParamsFileName)==false)
				{
					using (var stream = storage.CreateFile(ParamsFileName))
					{
						using (var writer = new StreamWriter(stream))
						{
							_firstStartTime = DateTime.Now;
							writer.WriteLine(_firstStartTime.ToString(DateFormat));
						}
					}
					return false;
				}
				var serial = String.Empty;
				// Read or parse errors are logged and the serial stays empty, so a damaged file
				// yields false.
				try
				{
					using (var stream = storage.OpenFile(ParamsFileName, FileMode.Open, FileAccess.Read))
					{
						using (var reader = new StreamReader(stream))
						{
							var firstRecord = reader.ReadLine();
							// Only the text before the first space is parsed as the date.
							firstRecord = firstRecord.Split(' ')[0];
							_firstStartTime = DateTime.ParseExact(firstRecord, DateFormat, null);
							serial = reader.ReadLine();
						}
					}
				}
				catch (Exception exception)
				{
					Log.BugReporter.Log(exception);
				}
				// Serials under 120 characters are rejected without a signature check.
				if (string.IsNullOrEmpty(serial) || serial.Length<120)
					return false;
				if (SignHelper.CheckSignature(serial) == false)
					return false;
			}
            return true;
		}

		public static bool CheckSerial()
		{
			using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
			{
				if (storage.FileExists(ParamsFileName)==false)
				{
					using (var stream = storage.CreateFile(ParamsFileName))
					{
						using (var writer = new StreamWriter(stream))
						{
							_firstStartTime = DateTime.Now;
							writer.WriteLine(_firstStartTime.ToString(DateFormat));
						}
					}
					return ShowSerialWindow();
				}
				var serial = String.Empty;
				// There is no try block here, so read or parse exceptions reach the caller.
				using (var stream = storage.OpenFile(ParamsFileName, FileMode.Open, FileAccess.Read))
				{
					using (var reader = new StreamReader(stream))
					{
						var firstRecord = reader.ReadLine();
						firstRecord = firstRecord.Split(' ')[0]; // Формат даты до 10.03.2011.
						_firstStartTime = DateTime.ParseExact(firstRecord, DateFormat, null);
						serial = reader.ReadLine();
					}
				}
				if (string.IsNullOrEmpty(serial)||serial.Length<120)
					return ShowSerialWindow();
				if (SignHelper.CheckSignature(serial) == false)
					return ShowSerialWindow();
			}
		    return true;
		}

		private static bool ShowSerialWindow()
		{
            var res = new SerialCheck().ShowDialog();
		    // ShowDialog returns a nullable bool, and only an explicit true counts as success.
		    return (res.HasValue && res.Value);
		}
	}
}
