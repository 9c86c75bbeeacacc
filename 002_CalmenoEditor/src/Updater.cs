/*
 * Checks a remote XML manifest for a newer editor version, downloads the installer it names into
 * the temp folder, checks the file's length against the manifest's Sum, then launches the
 * installer and shuts the application down. DoBeginUpdate drives this order: CheckUpdate fills
 * CurrentUpdateUri and CurrentCheckSum, which DownloadUpdate and CheckInstallerSum then read, and
 * every installer step shares the one temp file name. Each slow step runs on a delegate thread
 * while a MarkupResizer progress window is shown, and that thread or a WebClient handler closes
 * the window. CheckUpdateDate and WriteUpdateDate keep the last check time in a per-user settings
 * XML and decide whether a new check is due.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;

using System.ComponentModel;

using Calmeno.Api;
using System.Windows;

using System.Reflection;

using Calmeno.Editor.Commands;
using Calmeno.Editor.Properties;
using Calmeno.Log;

namespace Calmeno.Editor 
{
    public class Updater
    {
        private const string UpdateFile = "Update.xml";
        /// <summary>
        /// Fixed once per process from the 12-hour clock, so a process started at 3:05:09 PM uses
        /// "CalmenoEditorSetup030509.exe" for its download, size check and launch.
        /// </summary>
        private static readonly string UpdateInstaller = "CalmenoEditorSetup" + DateTime.Now.ToString("hhmmss") + ".exe";

        public event EventHandler<EventArgs> BeginUpdate;
        public event EventHandler<EventArgs> ErrorUpdate;
        public event EventHandler<EventArgs> SuccessfullUpdate;

        /// <summary>
        /// Set by CheckUpdate from the manifest's Url element and read by DownloadUpdate.
        /// </summary>
        public string CurrentUpdateUri { get; set; }
        /// <summary>
        /// Set by CheckUpdate from the manifest's Sum element and compared as text by
        /// CheckInstallerSum.
        /// </summary>
        public string CurrentCheckSum { get; set; }

        private static Updater _instance = null;
        /// <summary>
        /// Created lazily on first access and then shared; the background actions in DoBeginUpdate
        /// call through this instance.
        /// </summary>
        public static Updater Instance
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = new Updater();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Each On* method raises its event only when at least one handler is attached.
        /// </summary>
        public void OnBeginUpdate(EventArgs args)
        {
            if (BeginUpdate != null)
                BeginUpdate(this, args);
        }

        public void OnErrorUpdate(EventArgs args)
        {
            if (ErrorUpdate != null)
                ErrorUpdate(this, args);
        }

        public void OnSuccessfullUpdate(EventArgs args)
        {
            if (SuccessfullUpdate != null)
                SuccessfullUpdate(this, args);
        }

        public bool CheckUpdate()
        {
            // The HEAD probe rejects a missing or empty manifest before the full GET is sent.
            var isUpdates = CheckFileExists(Settings.Default.UpdateAddress);
            if (!isUpdates)
                return false;

            try
            {
                var req = (HttpWebRequest)WebRequest.Create(Settings.Default.UpdateAddress);
                req.Timeout = 5000;

                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                using (Stream stream = res.GetResponseStream())
                using (XmlReader xmlRead = XmlReader.Create(stream))
                {
                    // The manifest's root must have Version, Url and Sum children; if any of them
                    // is missing the method returns false without changing the stored values.
                    XElement root = XElement.Load(xmlRead);

                    var xeVersion = root.Element("Version");
                    if (xeVersion == null)
                        return false;

                    var xeAddress = root.Element("Url");
                    if (xeAddress == null)
                        return false;

                    var xeSum = root.Element("Sum");
                    if (xeSum == null)
                        return false;

                    // The Url and Sum are stored before the version is compared, so they are
                    // overwritten even when the version turns out not to be newer.
                    CurrentUpdateUri = xeAddress.Value;
                    CurrentCheckSum = xeSum.Value;

                    isUpdates = CheckVersion(xeVersion.Value);
                }
            }
            catch
            {
                return false;
            }

            return isUpdates;
        }

        /// <summary>
        /// Compares a dotted manifest version with this assembly's version, field by field, from
        /// the highest field down.
        /// </summary>
        public bool CheckVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
                return false;

            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            try
            {
                var arrVersion = version.Split('.');
                int newMajor = int.Parse(arrVersion[0]);
                int newMinor = int.Parse(arrVersion[1]);
                int newBuild = int.Parse(arrVersion[2]);
                int newRevision = int.Parse(arrVersion[3]);
                int partCount = arrVersion.Length;
                
                if (partCount > 0 && currentVersion.Major < newMajor)
                    return true;

                if (partCount > 0 && newMajor < currentVersion.Major)
                    return false;


                if (partCount > 1 && currentVersion.Minor < newMinor)
                    return true;

                if (partCount > 0 && newMinor < currentVersion.Minor)
                    return false;


                if (partCount > 2 && currentVersion.Build < newBuild)
                    return true;

                if (partCount > 0 && newBuild < currentVersion.Build)
                    return false;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Sends a HEAD request with a 5 second timeout. A ContentLength of 0 or any exception
        /// gives false, and an unknown length (-1) still counts as present.
        /// </summary>
        private bool CheckFileExists(string fileUri)
        {
            bool bResult = true;
            WebRequest request = WebRequest.Create(fileUri);
            request.Method = "HEAD";
            request.Timeout = 5000;

            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    if (response.ContentLength == 0)
                    {
                        bResult = false;
                    }
                    response.Close();
                }
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Runs the whole update flow on the calling thread. A "no updates" result writes the check
        /// date, and so does a successful launch; a declined download or a failed download, size
        /// check or launch leaves the date unchanged.
        /// </summary>
        public void DoBeginUpdate(bool showMessage)
        {
            bool res = false;
            var act = new Action(() => 
            { 
                res = Updater.Instance.CheckUpdate();
                System.Threading.Thread.Sleep(200);
                // Closing the progress window from the worker lets the caller continue once the
                // check is done.
                ApiHelper.MarkupResizer.Close(); 
            });

            var asyncResult = act.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.ShowIndeterminate("Check updates", false, true);
            // EndInvoke waits for the worker, so res is final before it is read.
            act.EndInvoke(asyncResult);

            if (res == false)
            {
                WriteUpdateDate();

                if (showMessage == true)
                    ErrorWindow.ShowStaticMessage("New updates are not available.", Application.Current.MainWindow);

                return;
            }

            var result = ErrorWindow.ShowStaticInfoExt("New updates are available. Do you want to download new updates?", Application.Current.MainWindow);
            if (result != MessageBoxResult.Yes)
                return;
                        
            // DownloadUpdate only starts the transfer; the progress window is closed later by
            // cl_DownloadFileCompleted.
            act = new Action(() => { res = Updater.Instance.DownloadUpdate(); });
            asyncResult = act.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.Show("Download updates", true, true);
            act.EndInvoke(asyncResult);

            // IsCanceled is set by the completion handler when the download ended with an error,
            // so it is treated the same as a failed start.
            if (res == false || ApiHelper.MarkupResizer.IsCanceled)
            {
                ErrorWindow.ShowStaticMessage("Unable to download updates. Please try again later.", Application.Current.MainWindow);
                return;
            }

            // The file must be fully written at this point; its length is compared with the
            // manifest's Sum.
            res = CheckInstallerSum();
            if (!res)
            {
                ErrorWindow.ShowStaticMessage("Broken update file. Please try again later.", Application.Current.MainWindow);
                return;
            }

            act = new Action(() => 
            { 
                res = Updater.Instance.StartInstall();
                ApiHelper.MarkupResizer.Close();
            });

            asyncResult = act.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.ShowIndeterminate("Start install updates", false, true);
            act.EndInvoke(asyncResult);

            if (res == true)
            {
                WriteUpdateDate();
                // The app shuts down only after the installer process has started without
                // throwing.
                Application.Current.Shutdown();
            }
            else
            {
                ErrorWindow.ShowStaticMessage("Could not run the update wizard. Please try again later.", Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// The Russian comment below says the "sum" is really the file size: a 1048576-byte
        /// installer passes only when Sum is exactly "1048576", with no spaces. A missing file
        /// throws, and the catch turns that into false.
        /// </summary>
        public bool CheckInstallerSum()
        {
            bool result = false;
            string pathToInstaller = System.IO.Path.GetTempPath();
            pathToInstaller += UpdateInstaller;

            try
            {
                FileInfo fi = new FileInfo(pathToInstaller);
                var currentSum = fi.Length.ToString();

                // так как сумма должна быть маленькая, то по факту проверяем размер.
                result = currentSum.Equals(CurrentCheckSum);
            }
            catch { result = false; }

            return result;
        }

        /// <summary>
        /// Returns true as soon as the process starts without throwing; it does not wait for the
        /// installer or check its exit code.
        /// </summary>
        public bool StartInstall()
        {
            string pathToInstaller = System.IO.Path.GetTempPath();
            pathToInstaller += UpdateInstaller;

            try
            {
                Process proc = new Process { StartInfo = { FileName = pathToInstaller} };

                proc.Start();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true once the asynchronous download has started. The outcome arrives later
        /// through the two handlers, and a malformed URI throws here and gives false.
        /// </summary>
        public bool DownloadUpdate()
        {
            if (string.IsNullOrEmpty(CurrentUpdateUri))
                return false;

            // download case
            try
            {
                string pathToInstaller = System.IO.Path.GetTempPath();
                pathToInstaller += UpdateInstaller;

                using (var cl = new WebClient())
                {
                    cl.DownloadProgressChanged += new DownloadProgressChangedEventHandler(cl_DownloadProgressChanged);
                    cl.DownloadFileCompleted += cl_DownloadFileCompleted;
                    cl.DownloadFileAsync(new Uri(CurrentUpdateUri), pathToInstaller);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The completion handler records an error through IsCanceled so that DoBeginUpdate sees
        /// it, then closes the progress window in every case.
        /// </summary>
        void cl_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ApiHelper.MarkupResizer.IsCanceled = true;
            }

            ApiHelper.MarkupResizer.Close();
        }

        /// <summary>
        /// IsCanceled also serves as the user's cancel request from the progress window. It is
        /// reset before the prompt, so answering No lets the download go on without asking again at
        /// every progress event.
        /// </summary>
        void cl_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            ApiHelper.MarkupResizer.SetProgress(e.ProgressPercentage);

            WebClient cl = sender as WebClient;
            if (cl == null)
                return;

            // if the user wants to cancel the loading
            if (ApiHelper.MarkupResizer.IsCanceled == true)
            {
                ApiHelper.MarkupResizer.IsCanceled = false;
                var res = ApiHelper.MarkupResizer.ShowMessage("You really want to cancel the update?");
                if (res == MessageBoxResult.Yes)
                {
                    cl.CancelAsync();
                }
            }
        }
        
        /// <summary>
        /// Returns false when the settings file, the LauncherSettings section, or either of its
        /// LastUpdate and UpdateFrequency children is missing. A parse error, or duplicate elements
        /// that make SingleOrDefault throw, is logged and returns true, which forces a check.
        /// </summary>
        public bool CheckUpdateDate()
        {
            bool result = false;
            string pathToConfig = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CalmenoEditor\CalmenoEditorSettings.xml";
            if (File.Exists(pathToConfig))
            {
                // если файл существует, то пробуем зачитать период обновлений
                try
                {
                    // выбираем текущую конфигурацию
                    XElement xdoc = XElement.Load(pathToConfig);

                    // выбираем секцию настроек лаунчера
                    XElement xNode = xdoc.Elements().SingleOrDefault(x => x.Name == "LauncherSettings");
                    if (xNode != null)
                    {
                        // смотрим период обновления
                        XElement xFreqUpdate = xNode.Elements().SingleOrDefault(x => x.Name == "UpdateFrequency");
                        XElement xLastUpdate = xNode.Elements().SingleOrDefault(x => x.Name == "LastUpdate");

                        if (xLastUpdate != null && xFreqUpdate != null)
                        {
                            // выбираем последний день обновления
                            DateTime lastUpdate = DateTime.Parse(xLastUpdate.Value, CultureInfo.InvariantCulture);

                            // проверим временной интервал
                            EnumUpdateFrequency frequency = EnumUpdateFrequency.UpdateFrequencyWeekly;
                            // Accepts a member name or a number. If parsing fails, TryParse sets
                            // frequency to the enum's zero value, which replaces the Weekly
                            // initializer.
                            Enum.TryParse(xFreqUpdate.Value, out frequency);

                            var diff = DateTime.Now - lastUpdate;

                            int frequencyDays = 0;
                            // The same text is read again as a plain day count, and 0 or a
                            // non-number becomes 999 days. For "3" the check is due, at the
                            // latest, once more than 3 days have passed since LastUpdate.
                            int.TryParse(xFreqUpdate.Value, out frequencyDays);
                            if (frequencyDays == 0)
                            {
                                frequencyDays = 999;
                            }
                            double totalDay = diff.TotalDays;

                            // Each enum member's integer value is used as its day threshold, and
                            // OnEveryLaunch is always due.
                            if (frequency == EnumUpdateFrequency.UpdateFrequencyOnEveryLaunch || (frequency == EnumUpdateFrequency.UpdateFrequencyDaily && totalDay > (int)EnumUpdateFrequency.UpdateFrequencyDaily) || (frequency == EnumUpdateFrequency.UpdateFrequencyWeekly && totalDay > (int)EnumUpdateFrequency.UpdateFrequencyWeekly) || (frequency == EnumUpdateFrequency.UpdateFrequencyMonthly && totalDay > (int)EnumUpdateFrequency.UpdateFrequencyMonthly) || frequencyDays < totalDay)
                            {
                                // мы должны проверить обновления
                                result = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    BugReporter.Log(ex);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the folder and a file with an empty Configuration root if they do not exist.
        /// Errors in that step are not caught, while errors after it are logged and nothing is
        /// saved.
        /// </summary>
        public void WriteUpdateDate()
        {
            string pathToConfig = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CalmenoEditor\CalmenoEditorSettings.xml";
            if (!File.Exists(pathToConfig))
            {
                // если файла нет, то создадим его.
                if(!Directory.Exists(System.IO.Path.GetDirectoryName(pathToConfig)))
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pathToConfig));
                }

                File.Create(pathToConfig).Close();

                // сразу записываем тестовый XML в файл.
                XElement xdocDef = new XElement("Configuration");
                xdocDef.Save(pathToConfig);
            }

            try
            {
                XElement xdoc = XElement.Load(pathToConfig);
                XElement xNode = xdoc.Elements().SingleOrDefault(x => x.Name == "LauncherSettings");
                if (xNode == null)
                {
                    // create node
                    xNode = new XElement("LauncherSettings");
                    xNode.Add(new XElement("LastUpdate"));
                    // A new section starts with an empty LastUpdate and a Daily frequency, stored
                    // as the member's integer so that int.TryParse in CheckUpdateDate can also
                    // read it.
                    xNode.Add(new XElement("UpdateFrequency") { Value = ((int)EnumUpdateFrequency.UpdateFrequencyDaily).ToString(CultureInfo.InvariantCulture) });
                    xdoc.Add(xNode);
                }

                {
                    XElement xLastUpdate = xNode.Elements().SingleOrDefault(x => x.Name == "LastUpdate");
                    // This branch covers an existing LauncherSettings section that has no
                    // LastUpdate child.
                    if (xLastUpdate == null)
                    {
                        // create node
                        xLastUpdate = new XElement("LastUpdate");
                        xNode.Add(xLastUpdate);
                    }

                    // Written with the invariant culture so that CheckUpdateDate's invariant parse
                    // can read it back under any user locale.
                    xLastUpdate.Value = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                    xdoc.Save(pathToConfig);
                }
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
            }
        }
    }
}
