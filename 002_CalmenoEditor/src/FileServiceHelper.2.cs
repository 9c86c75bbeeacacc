/*
 * Saves and opens editor project files, either on the calling thread or by queuing the static
 * SaveProcess and OpenProcess on the thread pool with an InfoSaveAvs that carries the path,
 * format, owning helper and UI culture. Each path records the current file name, sets the
 * UriResolver base from it, stops the status timer, writes or reads through the Calmeno.IO writers
 * and reader, and reports through ProjectInfo. EndSaved and EndOpened raise their events and
 * restart the timer, which clears the status line five seconds later. The current file name then
 * drives the player preview, the offline XAP and AIR packages and the web upload.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Calmeno.Editor;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Controls.Wpf.Resources;
using Calmeno.IO;
using Calmeno.Api;
using System.Xml.Linq;
using System.Threading;

namespace Calmeno.Editor
{
    /// <summary>
    /// Its one piece of shared state is _currentFileName, which NewProject sets to empty and which
    /// the parameterless saves, the player, the packages and the upload all read.
    /// </summary>
    public class FileServiceHelper
    {
        /// <summary>
        /// Path of the file last saved or opened; the parameterless saves and both package methods
        /// do nothing while it is empty, and OpenProcess empties it when a read fails.
        /// </summary>
        private string _currentFileName;

        public string CurrentFileName
        {
            get { return _currentFileName; }
        }

        /// <summary>
        /// Set true once a save or open with a known file name starts, even if it then fails or
        /// returns early; NewProject sets it false.
        /// </summary>
        bool _isSaveOrOpenProject;

        /// <summary>
        /// Clears the status line five seconds after EndSaved or EndOpened starts it; each save or
        /// open stops it first, so a pending tick cannot blank the new progress text.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _intervalTimer;


        public FileServiceHelper()
        {
            _isSaveOrOpenProject = false;

            // A DispatcherTimer ticks on the Dispatcher of the thread that creates it, so this
            // helper has to be built on the UI thread.
            _intervalTimer = new System.Windows.Threading.DispatcherTimer();
            _intervalTimer.Tick+=new EventHandler(_intervalTimer_Tick);
        }

        /// <summary>
        /// Создание нового проекта
        /// </summary>
        public void NewProject()
        {
            // The cast to Uri picks the CreateEmptyProject overload that takes a Uri.
            AvsProject.CreateEmptyProject((Uri)null);
            _isSaveOrOpenProject = false;
            _currentFileName = "";
            // Cancels a player preview that the next EndSaved would otherwise open.
            IsShowAVSPlayer = false;
        }

        /// <summary>
        /// сохранение проекта
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="format"></param>
        public void SaveProject(string fileName, AvsFormatType format)
        {
            // The name and base Uri change before anything is written, so they stay changed even
            // if the write throws.
            _currentFileName = fileName;
            _isSaveOrOpenProject = true;
            // new Uri needs an absolute path; a relative name throws UriFormatException here,
            // before the file is touched.
            Calmeno.Api.ApiHelper.UriResolver.SetBaseUri(new Uri(fileName));

            if (_intervalTimer.IsEnabled)
            {
                _intervalTimer.Stop();
                _intervalTimer.IsEnabled = false;
            }

            ProjectInfo.СurrentStatus = LocalizedStrings.Status_Save + " " + Path.GetFileName(fileName);
            // FileMode.Create truncates an existing file before the writer runs; if the writer
            // throws, the exception leaves this method and none of the steps after the using block
            // run.
            using (FileStream fsOut = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                // Format401 writes only the project; Format402 also writes ProjectInfo, and any
                // other value falls back to Format402.
                switch (format)
                {
                    case AvsFormatType.Format401:
                         Calmeno.IO.WriterFormat401.Writer(fsOut, AvsProject.CurrentProject);
                        break;
                    case AvsFormatType.Format402:
                        Calmeno.IO.WriterFormat402.Writer(fsOut, AvsProject.CurrentProject,ProjectInfo);
                        break;
                    default:
                        Calmeno.IO.WriterFormat402.Writer(fsOut, AvsProject.CurrentProject,ProjectInfo);
                        break;
                }
            }

            AvsProject.CurrentProject.IsChanged = false;
         
            // -1 is the value every load or save path sets when it ends, whether it succeeded or
            // failed.
            ProjectInfo.ProcessLoadOrSave = -1;

            ProjectInfo.СurrentStatus = LocalizedStrings.Status_Saved;

            // Raises EndSavedEvent, opens a pending player preview and restarts the status timer,
            // all on the calling thread.
            EndSaved();
        }

        /// <summary>
        /// сохранить проект
        /// </summary>
        public void SaveProject()
        {
            // Does nothing while no file name is known, and always writes Format402, unlike the
            // overload that takes a format.
            if (_currentFileName != "")
            {
                _isSaveOrOpenProject = true;
                Calmeno.Api.ApiHelper.UriResolver.SetBaseUri(new Uri(_currentFileName));
                if (_intervalTimer.IsEnabled)
                {
                    _intervalTimer.Stop();
                    _intervalTimer.IsEnabled = false;
                }
                ProjectInfo.СurrentStatus = LocalizedStrings.Status_Save + " " + Path.GetFileName(_currentFileName);
                using (FileStream fsOut = new FileStream(_currentFileName, FileMode.Create, FileAccess.Write))
                {
                    Calmeno.IO.WriterFormat402.Writer(fsOut, AvsProject.CurrentProject, ProjectInfo);
                }

                AvsProject.CurrentProject.IsChanged = false;
               
                ProjectInfo.ProcessLoadOrSave = -1;
                ProjectInfo.СurrentStatus = LocalizedStrings.Status_Saved;

                EndSaved();
            }
        }

         /// <summary>
        /// открытие проекта 
        /// </summary>
        /// <param name="fileName"></param>
        public void OpenProject(string fileName)
        {
            // A read failure here propagates to the caller after the name, the resolver base and
            // the empty project are already in place.
            _currentFileName = fileName;
            Calmeno.Api.ApiHelper.UriResolver.SetBaseUri(new Uri(fileName));
            _isSaveOrOpenProject = true;
            
            // The empty project is current while the file is read.
            AvsProject.CreateEmptyProject();

            if (_intervalTimer.IsEnabled)
            {
                _intervalTimer.Stop();
                _intervalTimer.IsEnabled = false;
            }

            ProjectInfo.СurrentStatus = LocalizedStrings.Status_Load + " " + Path.GetFileName(fileName);
            AvsProject proj;

            // FileMode.Open without an access argument asks for read and write access, so a
            // read-only file or one another process holds open throws here.
            using (FileStream fsOut = new FileStream(fileName, FileMode.Open))
            {
                proj = Calmeno.IO.Reader.Read(fsOut, ProjectInfo);
            }

            // With no videos, the selection stays as the reader left it.
            if (proj.Videos.Count > 0)
            {
                proj.Videos.SelectedItem = proj.Videos[0];
            }
            proj.FileName = fileName;
            AvsProject.CurrentProject = proj;
            AvsProject.CurrentProject.StartScenario = AvsProject.CurrentProject.StartScenario;

            ProjectInfo.СurrentStatus = LocalizedStrings.Status_Loaded;
            ProjectInfo.ProcessLoadOrSave = -1;
            // The project is passed as the event sender, the same way OpenProcess passes it.
            EndOpened(AvsProject.CurrentProject);
        }

        /// <summary>
        /// открыть проект в текущем потоке
        /// </summary>
        /// <param name="fileName"></param>
        public void OpenProjectCurrentThread(string fileName)
        {
            // Returns as soon as the work is queued; the read, the status updates and EndOpened
            // come later from OpenProcess.
            _currentFileName = fileName;
            Calmeno.Api.ApiHelper.UriResolver.SetBaseUri(new Uri(fileName));
            _isSaveOrOpenProject = true;

            // Opening and at once closing a read stream probes whether the file can be opened; an
            // IOException, such as a sharing violation, stops here before the current project is
            // replaced.
            if (File.Exists(_currentFileName))
            {
                try
                {
                    using (new FileStream(_currentFileName, FileMode.Open, FileAccess.Read))
                    {
                    }
                }
                catch (IOException)
                {
                    MessageBox.Show(LocalizedStrings.Status_ProjectAlreadyOpen);
                    return;
                }
            }

            AvsProject.CreateEmptyProject();
            // Stopped so a pending tick cannot blank the loading text OpenProcess is about to set.
            _intervalTimer.Stop();
            // The caller's UI culture travels in info because pool threads do not take it from the
            // queuing thread.
            InfoSaveAvs info = new InfoSaveAvs(_currentFileName, AvsFormatType.Format402, this,Thread.CurrentThread.CurrentUICulture);
            try
            {
                // QueueUserWorkItem only queues the work; exceptions thrown inside OpenProcess are
                // not caught by these handlers.
                ThreadPool.QueueUserWorkItem(new WaitCallback(OpenProcess), info);
            }
            catch (ApplicationException)
            {
                MessageBox.Show("Error ThreadPool.QueueUserWorkItem ApplicationException");
            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show("Error ThreadPool.QueueUserWorkItem OutOfMemoryException");
            }
            catch (ArgumentNullException)
            {
                MessageBox.Show("Error ThreadPool.QueueUserWorkItem OutOfMemoryException");
            }
        }

        /// <summary>
        /// сохранить проект в текущем потоке
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="format"></param>
        public void SaveProjectCurrentThread(string fileName, AvsFormatType format)
        {
            // Unlike the parameterless overload, this one queues the save without first probing
            // whether the file can be opened.
            _currentFileName = fileName;
            _isSaveOrOpenProject = true;
            Calmeno.Api.ApiHelper.UriResolver.SetBaseUri(new Uri(fileName));
            _intervalTimer.Stop();
            // SaveProcess is static, so it reaches ProjectInfo and EndSaved only through the
            // helper carried in info.
            InfoSaveAvs info = new InfoSaveAvs(fileName,format, this, Thread.CurrentThread.CurrentUICulture);
            try
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(SaveProcess), info);
            }
            catch (ApplicationException)
            {
                MessageBox.Show("Error ThreadPool.QueueUserWorkItem ApplicationException");
            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show("Error ThreadPool.QueueUserWorkItem OutOfMemoryException");
            }
            catch (ArgumentNullException)
            {
                MessageBox.Show("Error ThreadPool.QueueUserWorkItem OutOfMemoryException");
            }
        }

        /// <summary>
        /// сохранить проект в текущем потоке
        /// </summary>
        public void SaveProjectCurrentThread()
        {
            // Skipped while no file name is known; otherwise it runs the same open probe as
            // OpenProjectCurrentThread and then queues a Format402 save.
            if (_currentFileName != "")
            {
                _isSaveOrOpenProject = true;
                Calmeno.Api.ApiHelper.UriResolver.SetBaseUri(new Uri(_currentFileName));
                if (File.Exists(_currentFileName))
                {
                    try
                    {
                        using (new FileStream(_currentFileName, FileMode.Open, FileAccess.Read))
                        {
                        }
                    }
                    catch (IOException)
                    {
                        MessageBox.Show(LocalizedStrings.Status_ProjectAlreadySave);
                        return;
                    }
                }
                _intervalTimer.Stop();
                InfoSaveAvs info = new InfoSaveAvs(_currentFileName, AvsFormatType.Format402, this, Thread.CurrentThread.CurrentUICulture);
                try
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(SaveProcess), info);
                }
                catch (ApplicationException)
                {
                    MessageBox.Show("Error ThreadPool.QueueUserWorkItem  ApplicationException");
                }
                catch (OutOfMemoryException)
                {
                    MessageBox.Show("Error ThreadPool.QueueUserWorkItem OutOfMemoryException");
                }
                catch (ArgumentNullException)
                {
                    MessageBox.Show("Error ThreadPool.QueueUserWorkItem ArgumentNullException");
                }
            }
        }

        /// <summary>
        /// процесс сохранения проекта 
        /// </summary>
        /// <param name="fileName"></param>
        public static void SaveProcess(object fileName)
        {
            // The state object must be an InfoSaveAvs; any other type throws InvalidCastException
            // on the pool thread.
            InfoSaveAvs info = (InfoSaveAvs)fileName;
            // Set before any localized status text is read, so those texts follow the caller's UI
            // culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = info.Culture;

            info.FileService.ProjectInfo.СurrentStatus = LocalizedStrings.Status_Save + " " + Path.GetFileName(info.FileName);
            try
            {
                // Only opening and writing the file are inside the try; the status updates after
                // it run only when the write succeeded.
                using (FileStream fsOut = new FileStream(info.FileName, FileMode.Create, FileAccess.Write))
                {
                    switch (info.TypeFormat)
                    {
                        case AvsFormatType.Format401:
                            // The project is read from AvsProject.CurrentProject when the pool
                            // thread runs, not when the save was queued.
                            Calmeno.IO.WriterFormat401.Writer(fsOut, AvsProject.CurrentProject);
                            break;
                        case AvsFormatType.Format402:
                            Calmeno.IO.WriterFormat402.Writer(fsOut, AvsProject.CurrentProject, info.FileService.ProjectInfo);
                            break;
                        default:
                            Calmeno.IO.WriterFormat402.Writer(fsOut, AvsProject.CurrentProject, info.FileService.ProjectInfo);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The project stays changed, so its edits are not taken for saved.
                Calmeno.Log.BugReporter.Log(ex);
                info.FileService.ProjectInfo.СurrentStatus = "";
                info.FileService.ProjectInfo.ProcessLoadOrSave = -1F;
                // BeginInvoke queues the message box on the UI thread and returns without waiting
                // for it.
                Application.Current.Dispatcher.BeginInvoke((Action)(() => MessageBox.Show(ex.Message)));
                return;
            }
            // Reached only after a complete write, so a failed save never clears IsChanged.
            AvsProject.CurrentProject.IsChanged = false;
      
            Thread.Sleep(100);
            info.FileService.ProjectInfo.ProcessLoadOrSave = -1F;
            info.FileService.ProjectInfo.СurrentStatus = LocalizedStrings.Status_Saved;
            // EndSaved starts the DispatcherTimer and may open a player window, so it runs on the
            // UI thread.
            Application.Current.Dispatcher.BeginInvoke((Action)info.FileService.EndSaved);
        }

        /// <summary>
        ///  процесс открытия проекта
        /// </summary>
        /// <param name="infoFileSave"></param>
        public static void OpenProcess(object infoFileSave)
        {
            // Same pattern as SaveProcess: the state is an InfoSaveAvs, and its culture is applied
            // before status texts are read; TypeFormat is not used here.
            InfoSaveAvs info = (InfoSaveAvs)infoFileSave;
            System.Threading.Thread.CurrentThread.CurrentUICulture = info.Culture;
        
            info.FileService.ProjectInfo.СurrentStatus = LocalizedStrings.Status_Load + " " + Path.GetFileName(info.FileName);
            AvsProject proj;

            try
            {
                using (FileStream fsOut = new FileStream(info.FileName, FileMode.Open))
                {
                    proj = Calmeno.IO.Reader.Read(fsOut, info.FileService.ProjectInfo);
                }
            }
            catch (Exception ex)
            {
                // The empty project stays, under no file name, so Save can't write it over the file.
                Calmeno.Log.BugReporter.Log(ex);
                // Writes the private field of the helper in info, which a static method of the
                // same class may do.
                info.FileService._currentFileName = "";
                info.FileService.ProjectInfo.СurrentStatus = "";
                info.FileService.ProjectInfo.ProcessLoadOrSave = -1;
                Application.Current.Dispatcher.BeginInvoke((Action)(() => MessageBox.Show(ex.Message)));
                return;
            }

            // The first video of the read project is selected, before handlers make it current.
            if (proj != null && proj.Videos.Count > 0)
            {
                proj.Videos.SelectedItem = proj.Videos[0];
            }

            Thread.Sleep(100);
            // EndOpened gets proj as the event sender, and handlers must make it current; this
            // method never assigns AvsProject.CurrentProject. It runs on the UI thread.
            Application.Current.Dispatcher.BeginInvoke((Action)(() => info.FileService.EndOpened(proj)));

            // These run on the pool thread right after EndOpened is only queued, so they may land
            // before or after the event handlers run.
            info.FileService.ProjectInfo.СurrentStatus = LocalizedStrings.Status_Loaded;
            info.FileService.ProjectInfo.ProcessLoadOrSave = -1;
        }

        /// <summary>
        /// Raised by EndSaved with this helper as sender and null EventArgs.
        /// </summary>
        public event EventHandler EndSavedEvent;

        /// <summary>
        /// Ends every successful save: handlers first, then any pending player preview, then the
        /// five-second status timer.
        /// </summary>
        public void EndSaved()
        {
            if (EndSavedEvent != null)
            {
                EndSavedEvent(this, null);
            }

            ///если перед сохранением проекта было определено, что необходимо открыть AvcPlayer,то открываем его
            if (IsShowAVSPlayer)
            {
                ShowAVSPlayer();
                // Cleared after opening so the next save does not open the player again.
                IsShowAVSPlayer = false;
            }

            // The status line is cleared once, five seconds after this call, by the tick handler.
            _intervalTimer.IsEnabled = true;
            _intervalTimer.Interval = TimeSpan.FromSeconds(5);
            _intervalTimer.Start();
        }


        /// <summary>
        /// Raised by EndOpened with the opened project, not this helper, as sender.
        /// </summary>
        public event EventHandler EndOpenEvent;

        /// <summary>
        /// OpenProject calls this after the project is current; OpenProcess calls it through the
        /// dispatcher before it is.
        /// </summary>
        public void EndOpened(AvsProject proj)
        {
            if (EndOpenEvent != null)
            {
                EndOpenEvent(proj, null);
            }

            _intervalTimer.IsEnabled = true;
            _intervalTimer.Interval = TimeSpan.FromSeconds(5);
            _intervalTimer.Start();
        }

        /// <summary>
        /// Blanks the status and stops itself, so it fires once per save or open rather than every
        /// five seconds.
        /// </summary>
        void _intervalTimer_Tick(object sender, EventArgs e)
        {
            ProjectInfo.СurrentStatus = "";
            _intervalTimer.Stop();
            _intervalTimer.IsEnabled = false;
        }

        /// <summary>
        /// открыть плеер
        /// </summary>
        public void ShowAVSPlayer()
        {
            // Needs a known project file and a selected video with a Uri; every other case ends in
            // the no-video message.
            if (_currentFileName != "" && AvsProject.CurrentProject.Videos.SelectedItem != null)
            {
                VideoFile vf = AvsProject.CurrentProject.Videos.SelectedItem;
                if (vf.Uri != null)
                {
                    string path = vf.Uri.OriginalString;
                    // The extension is lower-cased, so .FLV and .F4V also go to FlvPlayer; every
                    // other extension goes to SLPlayer.
                    string ex = Path.GetExtension(path).ToLower();
                    if (ex == ".flv" || ex == ".f4v")
                    {
                        // The window height is the video height plus 31; a 360-pixel video is
                        // passed as 391.
                        FlvPlayer.ShowAdobeAirFLVPlayer(_currentFileName, vf.Uri.OriginalString, vf.VideoWidth, vf.VideoHeight + 31);
                    }
                    else
                    {
                        SLPlayer.ShowSLPlayer(_currentFileName, vf.Uri.OriginalString, vf.VideoWidth, vf.VideoHeight + 31);
                    }
                    return;
                }
            }

            MessageBox.Show(LocalizedStrings.MsgNoVideoFiles);
        }

        /// <summary>
        /// Names the outputs after the project file: a project named tour gives tour.xap and a
        /// bootstrap tour.exe in outputFolder.
        /// </summary>
        public void SaveXAPFile(string outputFolder, string videoName)
        {
            if (_currentFileName == "") return;

            string xapPath = outputFolder + "\\" + Path.GetFileNameWithoutExtension(_currentFileName) + ".xap";
            // When EmbedAVSToXAP returns false, nothing is copied and no message is shown.
            bool replaceFlagExist = SLPlayer.EmbedAVSToXAP(xapPath, videoName, _currentFileName);

            if (!replaceFlagExist)
                return;

            // Player files come from the player folder under the process's current directory, so
            // they depend on the working directory, not on the executable's location.
            File.Copy(Directory.GetCurrentDirectory() + "\\player\\silverlight.exe", outputFolder + "\\silverlight.exe", true);

            string bootstrapFileName = outputFolder + "\\" + Path.GetFileNameWithoutExtension(_currentFileName) + ".exe";
            File.Copy(Directory.GetCurrentDirectory() + "\\player\\Calmeno.Player.OfflineBootstrap.exe", bootstrapFileName, true);
            MessageBox.Show(string.Format(LocalizedStrings.Message_FilesCopiedSuccessfully, bootstrapFileName));
        }

        /// <summary>
        /// Builds outputFolder with a data folder holding the project, the video, data.xml and the
        /// AirPlayer files, plus the AIR installer and a bootstrap named after the project.
        /// </summary>
        public void SaveAirFile(string outputFolder, string videoName)
        {
            if (_currentFileName == "") 
                return;

            string dataPath = outputFolder + "\\data\\";
            string bootstrapFileName = outputFolder + "\\" + Path.GetFileNameWithoutExtension(_currentFileName) + ".exe";

            bool isCanceled = CopyPlayAirFiles(dataPath, outputFolder, videoName, bootstrapFileName);
            // CopyPlayAirFiles returns true when the copy was not canceled; only then is the
            // success message shown.
            if (!isCanceled)
                return;

            MessageBox.Show(string.Format(LocalizedStrings.Message_FilesCopiedSuccessfully, bootstrapFileName));
        }

        /// <summary>
        /// Runs the copy on a pool thread through the delegate's BeginInvoke while MarkupResizer is
        /// shown on this thread; the worker's finally closes it, and EndInvoke waits for the worker
        /// and rethrows any copy exception here.
        /// </summary>
        private bool CopyPlayAirFiles( string dataPath, string outputFolder, string videoPath,string bootstrapFileName)
        {
            Action copyFileWork = new Action(() =>
            {
                try
                {
                    if (!Directory.Exists(dataPath))
                        Directory.CreateDirectory(dataPath);//--- create folders

                    // The project and video keep their own names inside data, and data.xml records
                    // both names under PlayerSettings.
                    string avsFileName = Path.GetFileName(_currentFileName);
                    File.Copy(_currentFileName, dataPath + avsFileName, true);//--- copy avs file

                    string videoFileName = Path.GetFileName(videoPath);
                    File.Copy(videoPath, dataPath + videoFileName, true);

                    XDocument confXml = new XDocument
                                            (
                                    new XElement("PlayerSettings",
                                                new XElement("AvsFile", avsFileName),
                                                new XElement("VideoFile", videoFileName)
                                                )
                                            );
                    confXml.Save(dataPath + "data.xml");

                    // The AirPlayer folder's contents merge into data itself, not into a
                    // subfolder.
                    CopyDirectory(Directory.GetCurrentDirectory() + "\\player\\AirPlayer", dataPath, true);
                    File.Copy(Directory.GetCurrentDirectory() + "\\player\\AdobeAIRInstaller.exe", outputFolder + "\\AdobeAIRInstaller.exe", true);
                    File.Copy(Directory.GetCurrentDirectory() + "\\player\\Calmeno.Player.OfflineBootstrap.exe", bootstrapFileName, true);
                }
                finally
                {
                    ApiHelper.MarkupResizer.Close();
                }
            });
            var asyncResult = copyFileWork.BeginInvoke(null, null);


                ApiHelper.MarkupResizer.Show();
            copyFileWork.EndInvoke(asyncResult);

            // On cancel, it tries to remove data and then outputFolder; any failure is logged, and
            // the method still returns false.
            if (ApiHelper.MarkupResizer.IsCanceled)
            {
                try
                {
                    Directory.Delete(dataPath);
                    Directory.Delete(outputFolder);
                }
                catch(Exception ex){
                    Calmeno.Log.BugReporter.Log(ex);
                }
            }

            return !ApiHelper.MarkupResizer.IsCanceled;
        }

        /// <summary>
        /// Copies each file of SourcePath into DestinationPath, then recurses into each subfolder,
        /// creating folders as needed; any exception is logged and yields false.
        /// </summary>
        private static bool CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting)
        {
            bool ret = false;
            try
            {
                // Trailing backslashes let names be joined by plain concatenation: a\b becomes
                // a\b\, and x.dll then lands at a\b\x.dll.
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        // overwriteexisting goes straight to CopyTo, so false makes an existing
                        // target file throw.
                        flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                    }
                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {
                        DirectoryInfo drinfo = new DirectoryInfo(drs);
                        if (CopyDirectory(drs, DestinationPath + drinfo.Name, overwriteexisting) == false)
                            ret = false;
                    }
                }
                ret = true;
            }
            catch (Exception ex)
            {
                Calmeno.Log.BugReporter.Log(ex);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// When true, the next EndSaved opens the player and then clears it; NewProject also clears
        /// it.
        /// </summary>
        public bool IsShowAVSPlayer { get; set; }
        public bool IsSaveOrOpenProject
        {
            get { return _isSaveOrOpenProject; }
        }

        /// <summary>
        /// Has to be set before any save, open or timer tick, since each of them writes status text
        /// to it.
        /// </summary>
        public Editor.ViewModel.ProjectInfo ProjectInfo { get; set; }

        /// <summary>
        /// Does nothing without a current project, shows the no-video message when no selected
        /// video has a Uri, and otherwise opens BrowserWindow through ShowDialog with the project
        /// and video paths.
        /// </summary>
        public void SendProjectToWebSite()
        {
            if (AvsProject.CurrentProject == null)
                return;

            if (AvsProject.CurrentProject.Videos == null || AvsProject.CurrentProject.Videos.SelectedItem == null || AvsProject.CurrentProject.Videos.SelectedItem.Uri == null)
            {
                MessageBox.Show(LocalizedStrings.MsgNoVideoFiles);
                return;
            }

            BrowserWindow browserWindow = new BrowserWindow();

            // Passed as is, so after NewProject an unsaved project sends an empty path.
            browserWindow.PathAVCFile = _currentFileName;
            // LocalPath throws for a relative Uri, so the selected video is assumed to have an
            // absolute Uri.
            browserWindow.PathVideoFile = AvsProject.CurrentProject.Videos.SelectedItem.Uri.LocalPath;
            browserWindow.ProjectName = LocalizedStrings.StrNewProject;
            browserWindow.ShowDialog();
        }

    }

    //информация о сохраняемом файле
    public class InfoSaveAvs
    {
        /// <summary>
        /// Bundles what SaveProcess and OpenProcess need into one object, since QueueUserWorkItem
        /// passes a single state argument.
        /// </summary>
        public InfoSaveAvs(string fileName, AvsFormatType typeAvs, FileServiceHelper fileService,  System.Globalization.CultureInfo culture)
        {
            FileService = fileService;
            FileName = fileName;
            TypeFormat = typeAvs;
            Culture = culture;
        }

        public string FileName { get; set; }

        public AvsFormatType TypeFormat { get; set; }

        public FileServiceHelper FileService { get; set; }

        public System.Globalization.CultureInfo Culture { get; set; }
    }
}
