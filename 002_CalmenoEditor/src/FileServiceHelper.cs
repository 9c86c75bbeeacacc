/*
 * Keeps the editor's project-file state and drives saving, opening, previewing, exporting and
 * uploading the shared AvsProject.CurrentProject. Saves and opens either run inline on the calling
 * thread or go to a thread-pool worker. The worker gets an InfoSaveAvs that carries the file name,
 * the format, this helper and the caller's UI culture, and it sends its end notice back through
 * the application dispatcher. A completed save or open goes through EndSaved or EndOpened, which
 * raise the matching event and arm a five-second timer that clears the status text; each new save
 * or open first stops that timer. The quick saves and exports read _currentFileName and do nothing
 * when it is empty, while the preview then falls back to the temp folder. Exports and uploads run
 * their work on a delegate worker while MarkupResizer shows progress, and the worker's finally
 * block closes that window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;

using static Calmeno.Api.ApiHelper;
using Calmeno.Editor.Commands;
using Calmeno.Editor.Controls.Wpf;
using Calmeno.Editor.Controls.Wpf.Resources;
using Calmeno.Editor.Properties;
using Calmeno.Editor.ServerInteraction;
using Calmeno.Editor.uploading;
using Calmeno.Editor.ViewModel;
using Calmeno.IO;
using Calmeno.Log;

namespace Calmeno.Editor
{
        /// <summary>
        /// Save, open and timer-tick paths write status text to ProjectInfo without a null check,
        /// so ProjectInfo must be assigned before any of them runs.
        /// </summary>
        public class FileServiceHelper
        {
            /// <summary>
            /// Path of the project file last saved or opened. It is null until first set, because
            /// the constructor leaves it unassigned, and it becomes empty after NewProject or a
            /// failed background open.
            /// </summary>
            private string _currentFileName;
            /// <summary>
            /// Culture name handed to the preview player and written into the exported player
            /// settings. CopyPlayAirFiles sets it to en-US when it is empty, and that value stays
            /// for later previews.
            /// </summary>
            public string Language { get; set; }

            /// <summary>
            /// Login and password come from the account dialog in DirectSendProjectToWeb and are
            /// passed to the server as they are. When either is empty, CheckUserStatus skips the
            /// server check.
            /// </summary>
            private string _userLogin;
            private string _userPwd;

            /// <summary>
            /// Byte length of the video last measured by SendProject, recorded before the size
            /// limit is tested.
            /// </summary>
            private long _sendSize;
            /// <summary>
            /// When started, this timer ticks every 200 ms until the user cancels the progress
            /// window; it then stops itself and closes the window.
            /// </summary>
            private readonly System.Windows.Threading.DispatcherTimer _sendTimer;

            /// <summary>
            /// Changed only inside this class: by the save and open methods, by NewProject, and by
            /// OpenProcess on failure. ShowAVSPlayer derives its temp copy path from it.
            /// </summary>
            public string CurrentFileName
            {
                get { return _currentFileName; }
            }

            /// <summary>
            /// Set to true before the file is touched, so it stays true even when the following
            /// write, read or lock check fails. NewProject sets it back to false.
            /// </summary>
            private bool _isSaveOrOpenProject;

            /// <summary>
            /// Backing delegate for EndSavedEvent. The explicit accessors combine handlers into
            /// this field so that EndSaved can test it for null and invoke it directly.
            /// </summary>
            private event EventHandler EndSavedHandlers;

            public event EventHandler EndSavedEvent
            {
                // Delegate.Combine with null returns the other operand, so the first handler
                // starts the list. Removing the last handler makes the field null again.
                add { EndSavedHandlers = (EventHandler)Delegate.Combine(EndSavedHandlers, value); }
                remove { EndSavedHandlers = (EventHandler)Delegate.Remove(EndSavedHandlers, value); }
            }

            /// <summary>
            /// Backing delegate for EndOpenEvent. EndOpened invokes it with the opened project as
            /// sender rather than this helper, and that sender is null after a failed background
            /// open.
            /// </summary>
            private event EventHandler EndOpenHandlers;

            public event EventHandler EndOpenEvent
            {
                add { EndOpenHandlers = (EventHandler)Delegate.Combine(EndOpenHandlers, value); }
                remove { EndOpenHandlers = (EventHandler)Delegate.Remove(EndOpenHandlers, value); }
            }

            /// <summary>
            /// Clears the status text five seconds after a save or open ends. A DispatcherTimer
            /// ticks on the dispatcher of the thread that created it, so this helper has to be
            /// constructed on the UI thread.
            /// </summary>
            private DispatcherTimer _intervalTimer;

            /// <summary>
            /// Outcome of the last upload. It is written on the upload worker by SendProject, or
            /// set to UploadError when that throws. DirectSendProjectToWeb reads it only after
            /// EndInvoke has returned.
            /// </summary>
            private AddProjectResult SendResult { get; set; }
            /// <summary>
            /// One-shot request. When it is true at the end of a save, EndSaved clears it and opens
            /// the preview player.
            /// </summary>
            public bool IsShowAVSPlayer { get; set; }
            /// <summary>
            /// Receives the status text and ProcessLoadOrSave, which is set to -1 when a load or
            /// save ends. It is also passed to the reader and to the Format402 and Format403
            /// writers.
            /// </summary>
            public ProjectInfo ProjectInfo { get; set; }


            /// <summary>
            /// Creates both timers without starting them. The interval timer gets its five-second
            /// period only when EndSaved or EndOpened arms it.
            /// </summary>
            public FileServiceHelper()
            {
                _isSaveOrOpenProject = false;
                _intervalTimer = new DispatcherTimer();
                _intervalTimer.Tick += IntervalTimerTick;
                _sendTimer = new DispatcherTimer() {Interval = TimeSpan.FromMilliseconds(200)};
                _sendTimer.Tick += SendTimerTick;
            }

            /// <summary>
            /// Replaces the current project with an empty one and forgets the file name. The quick
            /// saves and exports then do nothing until a save with a name sets one.
            /// </summary>
            public void NewProject()
            {
                AvsProject.CreateEmptyProject(null);
                _isSaveOrOpenProject = false;
                _currentFileName = "";
                IsShowAVSPlayer = false;
            }

            /// <summary>
            /// Synchronous save under a chosen name and format. Format401 is written without
            /// ProjectInfo, and any unlisted format value falls back to Format402. On failure it
            /// logs the error, clears the status, shows the message and returns without raising
            /// EndSavedEvent, so IsChanged is left as it was.
            /// </summary>
            public void SaveProject(string fileName, AvsFormatType format)
            {
                // Saving under a name other than the current one makes a separate file, so the web
                // project id is cleared and the new file isn't tied to the old one's upload. The
                // comparison is case-sensitive: C:\a.avs and c:\a.avs count as different. A first
                // save, where the current name is empty or null, keeps the id.
                if (!string.IsNullOrEmpty(_currentFileName) && !_currentFileName.Equals(fileName))
                {
                    AvsProject.CurrentProject.WebProjectId = string.Empty;
                }

                _currentFileName = fileName;
                _isSaveOrOpenProject = true;

                // Relative paths in the project are resolved against this file's location. new Uri
                // throws on a relative path such as demo.avs, and it does so before anything is
                // written.
                UriResolver.SetBaseUri(new Uri(fileName));

                // Stops a pending status clear so it can't wipe the saving message. EndSaved arms
                // the timer again.
                if (_intervalTimer.IsEnabled)
                {
                    _intervalTimer.Stop();
                    _intervalTimer.IsEnabled = false;
                }
                ProjectInfo.СurrentStatus = LocalizedStrings.Status_Save + @" " + Path.GetFileName(fileName);

                try
                {
                    // FileMode.Create replaces the contents of an existing file; the using block
                    // closes the stream before the project is marked clean below.
                    using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        switch (format)
                        {
                            case AvsFormatType.Format401:
                                WriterFormat401.Writer(stream, AvsProject.CurrentProject);
                                break;
                            case AvsFormatType.Format402:
                                WriterFormat402.Writer(stream, AvsProject.CurrentProject, ProjectInfo);
                                break;
                            case AvsFormatType.Format403:
                                WriterFormat403.Writer(stream, AvsProject.CurrentProject, ProjectInfo);
                                break;
                            default:
                                WriterFormat402.Writer(stream, AvsProject.CurrentProject, ProjectInfo);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    BugReporter.Log(ex);
                    ProjectInfo.СurrentStatus = "";
                    ProjectInfo.ProcessLoadOrSave = -1;
                    ErrorWindow.ShowStaticError(ex.Message, Application.Current.MainWindow);
                    return;
                }

                // Reached only after the writer returns and the stream is closed. The project is
                // marked clean and its path recorded before EndSaved notifies listeners.
                AvsProject.CurrentProject.IsChanged = false;
                AvsProject.CurrentProject.FileName = fileName;
                ProjectInfo.ProcessLoadOrSave = -1;
                ProjectInfo.СurrentStatus = LocalizedStrings.Status_Saved;
                EndSaved();
            }

            /// <summary>
            /// Quick save to the current file, always in Format402, run synchronously on the
            /// calling thread; it does nothing when the name is empty. It has no try block, so a
            /// write error reaches the caller with the saving status still shown. The project's
            /// FileName and WebProjectId are left as they are.
            /// </summary>
            public void SaveProject()
            {
                if (_currentFileName != "")
                {
                    _isSaveOrOpenProject = true;

                    UriResolver.SetBaseUri(new Uri(_currentFileName));

                    if (_intervalTimer.IsEnabled)
                    {
                        _intervalTimer.Stop();
                        _intervalTimer.IsEnabled = false;
                    }
                    ProjectInfo.СurrentStatus = LocalizedStrings.Status_Save + @" " + Path.GetFileName(_currentFileName);
                    using (FileStream stream = new FileStream(_currentFileName, FileMode.Create, FileAccess.Write))
                    {
                        WriterFormat402.Writer(stream, AvsProject.CurrentProject, ProjectInfo);
                    }
                    AvsProject.CurrentProject.IsChanged = false;
                    ProjectInfo.ProcessLoadOrSave = -1;
                    ProjectInfo.СurrentStatus = LocalizedStrings.Status_Saved;
                    EndSaved();
                }
            }


            /// <summary>
            /// Synchronous open on the calling thread. It reads the file and replaces the current
            /// project, selects the first video, and for that video either starts a required
            /// conversion or drops a link whose file is missing. Read errors are not caught here
            /// and reach the caller.
            /// </summary>
            public void OpenProject(string fileName)
            {
                if (!File.Exists(fileName))
                {
                    ErrorWindow.ShowStaticError("Project not found!", Application.Current.MainWindow);
                    return;
                }
                _currentFileName = fileName;
                UriResolver.SetBaseUri(new Uri(fileName));

                _isSaveOrOpenProject = true;
                // Empties the current project before the read; Reader.Read's result then replaces
                // it.
                AvsProject.CreateEmptyProject();

                if (_intervalTimer.IsEnabled)
                {
                    _intervalTimer.Stop();
                    _intervalTimer.IsEnabled = false;
                }
                ProjectInfo.СurrentStatus = LocalizedStrings.Status_Load + @" " + Path.GetFileName(fileName);
                // FileMode.Open without a FileAccess argument requests read-write access, so a
                // read-only or locked file throws here to the caller.
                using (FileStream stream = new FileStream(fileName, FileMode.Open))
                {
                    // The code after this line expects a non-null project with a Videos list.
                    AvsProject.CurrentProject = Reader.Read(stream, ProjectInfo);
                }

                // Selects the first video so that the conversion check, the preview and the upload
                // have one to use. With no videos, SelectedItem stays as the reader left it.
                if(AvsProject.CurrentProject.Videos.Count > 0)
                    AvsProject.CurrentProject.Videos.SelectedItem = AvsProject.CurrentProject.Videos[0];
                    
                
                
                if (AvsProject.CurrentProject.Videos.SelectedItem != null && AvsProject.CurrentProject.Videos.SelectedItem.Uri != null)
                {
                    // When the selected video needs converting, the user is told and conversion of
                    // that video starts. Opening then carries on with the same Uri.
                    if (Calmeno.Api.ApiHelper.VideoServiceHelper.IsVideoConversionRequired(AvsProject.CurrentProject.Videos.SelectedItem.Uri))
                    {
                        ErrorWindow.ShowStaticMessage("Video conversion required before proceeding.\nPlease, select output file location.", null);
                        Calmeno.Api.ApiHelper.VideoServiceHelper.ExecuteConvertVideoToFlv(AvsProject.CurrentProject.Videos.SelectedItem.Uri);
                    }
                }

                // File.Exists is tested on OriginalString, the text the Uri was built from. Both
                // branches set FileName and the loaded status and raise EndOpened; only the Uri
                // clearing differs.
                if (AvsProject.CurrentProject.Videos.SelectedItem != null && AvsProject.CurrentProject.Videos.SelectedItem.Uri != null &&
                    !System.IO.File.Exists(AvsProject.CurrentProject.Videos.SelectedItem.Uri.OriginalString))
                {
                    ProjectInfo.СurrentStatus = LocalizedStrings.Status_Loaded;
                    ProjectInfo.ProcessLoadOrSave = -1;

                    // The video entry stays in the list without a file, so ShowAVSPlayer and the
                    // uploads report that there is no video for it.
                    AvsProject.CurrentProject.Videos.SelectedItem.Uri = null;


                    AvsProject.CurrentProject.FileName = fileName;
                    EndOpened(AvsProject.CurrentProject);

                }
                else
                {
                    AvsProject.CurrentProject.FileName = fileName;
                    ProjectInfo.СurrentStatus = LocalizedStrings.Status_Loaded;
                    ProjectInfo.ProcessLoadOrSave = -1;
                    EndOpened(AvsProject.CurrentProject);
                }
            }

            /// <summary>
            /// Starts an asynchronous open: it probes the file, empties the current project, queues
            /// OpenProcess on the thread pool and returns at once. OpenProcess never assigns
            /// AvsProject.CurrentProject, so EndOpenEvent subscribers must install the project
            /// passed to them as sender.
            /// </summary>
            public void OpenProjectCurrentThread(string fileName)
            {
                // The name, base URI and flag are set before the lock probe, so they remain
                // changed when the probe fails and the method returns.
                _currentFileName = fileName;
      
                UriResolver.SetBaseUri(new Uri(fileName));
    
                _isSaveOrOpenProject = true;
    
                if (File.Exists(_currentFileName))
                {

                    // Opening a read stream and closing it at once is a probe. An IOException, as
                    // when another process holds the file without read sharing, stops the open
                    // with the already-open message. A missing file skips the probe and fails
                    // later, inside OpenProcess.
                    try
                    {
                        using (new FileStream(_currentFileName, FileMode.Open, FileAccess.Read))
                        {
                        }
                    }
                    catch (IOException)
                    {
                        ErrorWindow.ShowStaticError(LocalizedStrings.Status_ProjectAlreadyOpen, Application.Current.MainWindow);
                        return;
                    }
                }
                // Empties the project on the calling thread right away, so the old project is gone
                // while the worker reads.
                AvsProject.CreateEmptyProject();

                _intervalTimer.Stop();

                // Pool threads don't inherit the caller's UI culture, so the culture is captured
                // here and applied on the worker.
                InfoSaveAvs infoFileOpen = new InfoSaveAvs(_currentFileName, AvsFormatType.Format402, this, Thread.CurrentThread.CurrentUICulture);

                try
                {
                    // These catches only cover exceptions thrown by QueueUserWorkItem itself.
                    // Errors inside OpenProcess happen later on the pool thread and are handled
                    // there.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(OpenProcess), infoFileOpen);
                }
                catch (ApplicationException)
                {
                    ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem ApplicationException",  Application.Current.MainWindow);
                }
                catch (OutOfMemoryException)
                {
                    ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem OutOfMemoryException", Application.Current.MainWindow);
                }
                catch(ArgumentNullException)
                { 
                    ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem OutOfMemoryException", Application.Current.MainWindow); 
                }
            }

            /// <summary>
            /// Asynchronous save under a chosen name and format. It records the name, stops the
            /// status timer and queues SaveProcess, returning before anything is written. The
            /// project's FileName and WebProjectId are left as they are.
            /// </summary>
            public void SaveProjectCurrentThread(string fileName, AvsFormatType format)
            {
                _currentFileName = fileName;
                _isSaveOrOpenProject = true;

                UriResolver.SetBaseUri(new Uri(fileName));

                _intervalTimer.Stop();
                InfoSaveAvs infoFileSave = new InfoSaveAvs(fileName, format, this, Thread.CurrentThread.CurrentUICulture);

                try
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(SaveProcess), infoFileSave);
                }
                catch (ApplicationException)
                {
                    ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem ApplicationException", Application.Current.MainWindow);
                }
                catch (OutOfMemoryException)
                {
                    ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem OutOfMemoryException", Application.Current.MainWindow);
                }
                catch (ArgumentNullException)
                { 
                    ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem OutOfMemoryException", Application.Current.MainWindow); 
                }
            }

            /// <summary>
            /// Asynchronous quick save in Format402 to the current file; it does nothing when the
            /// name is empty. When the file exists but can't be opened for reading, it shows the
            /// already-saving message and stops.
            /// </summary>
            public void SaveProjectCurrentThread()
            {
                if (_currentFileName != "")
                {
                    _isSaveOrOpenProject = true;
                    UriResolver.SetBaseUri(new Uri(_currentFileName));
                    
                    if (File.Exists(_currentFileName))
                    {

                        // Same read probe as in OpenProjectCurrentThread. An IOException means
                        // some other stream or process holds the file without read sharing.
                        try
                        {
                            using (new FileStream(_currentFileName, FileMode.Open, FileAccess.Read))
                            {
                            }
                        }
                        catch (IOException)
                        {
                            ErrorWindow.ShowStaticError(LocalizedStrings.Status_ProjectAlreadySave, Application.Current.MainWindow);
                            return;
                        }
                    }

                    _intervalTimer.Stop();
                    InfoSaveAvs infoFileSave = new InfoSaveAvs(_currentFileName, AvsFormatType.Format402, this, Thread.CurrentThread.CurrentUICulture);

                    try
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(SaveProcess), infoFileSave);
                    }
                    catch (ApplicationException)
                    {
                        ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem  ApplicationException", Application.Current.MainWindow);
                    }
                    catch (OutOfMemoryException)
                    {
                        ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem OutOfMemoryException", Application.Current.MainWindow);
                    }
                    catch (ArgumentNullException)
                    { 
                        ErrorWindow.ShowStaticError("Error ThreadPool.QueueUserWorkItem ArgumentNullException", Application.Current.MainWindow); 
                    }
                }
            }

            /// <summary>
            /// Pool-thread body of both asynchronous saves. It writes AvsProject.CurrentProject as
            /// it stands when the worker runs, not as it was when the save was queued. ProjectInfo
            /// is updated from this thread directly. The error window and EndSaved go through the
            /// dispatcher because they touch UI and the timer.
            /// </summary>
            public static  void SaveProcess(object state)
            {
                InfoSaveAvs infoFileSave = (InfoSaveAvs) state;
                // Pool threads are reused across work items, so the culture is set again for each
                // item.
                Thread.CurrentThread.CurrentUICulture = infoFileSave.Culture;

                infoFileSave.FileService.ProjectInfo.СurrentStatus = LocalizedStrings.Status_Save + @" " + Path.GetFileName(infoFileSave.FileName);
                try
                {
                    using (FileStream stream = new FileStream(infoFileSave.FileName, FileMode.Create, FileAccess.Write))
                    {
                        switch (infoFileSave.TypeFormat)
                        {
                            case AvsFormatType.Format401:
                                WriterFormat401.Writer(stream, AvsProject.CurrentProject);
                                break;
                            case AvsFormatType.Format402:
                                WriterFormat402.Writer(stream, AvsProject.CurrentProject, infoFileSave.FileService.ProjectInfo);
                                break;
                            case AvsFormatType.Format403:
                                WriterFormat403.Writer(stream, AvsProject.CurrentProject, infoFileSave.FileService.ProjectInfo);
                                break;
                            default:
                                WriterFormat402.Writer(stream, AvsProject.CurrentProject, infoFileSave.FileService.ProjectInfo);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The project stays changed, so its edits are not taken for saved.
                    BugReporter.Log(ex);
                    infoFileSave.FileService.ProjectInfo.СurrentStatus = "";
                    infoFileSave.FileService.ProjectInfo.ProcessLoadOrSave = -1;
                    // BeginInvoke returns at once; the lambda captures ex and shows it later on
                    // the UI thread.
                    Application.Current.Dispatcher.BeginInvoke((Action)(() => ErrorWindow.ShowStaticError(ex.Message, Application.Current.MainWindow)));
                    return;
                }
                AvsProject.CurrentProject.IsChanged = false;
                Thread.Sleep(100);
                infoFileSave.FileService.ProjectInfo.ProcessLoadOrSave = -1;
                infoFileSave.FileService.ProjectInfo.СurrentStatus = LocalizedStrings.Status_Saved;
                // EndSaved is queued last. It raises the handlers and restarts the
                // DispatcherTimer, and that timer belongs to the UI thread's dispatcher.
                Application.Current.Dispatcher.BeginInvoke((Action)infoFileSave.FileService.EndSaved);
            }

            /// <summary>
            /// Pool-thread body of OpenProjectCurrentThread. It reads the file into a new project,
            /// selects its first video and hands it to EndOpened on the UI thread. Unlike
            /// OpenProject, it neither sets CurrentProject or the project's FileName nor runs the
            /// conversion and missing-file checks.
            /// </summary>
            public static  void OpenProcess(object state)
            {
                InfoSaveAvs infoFileOpen = (InfoSaveAvs) state;
                Thread.CurrentThread.CurrentUICulture = infoFileOpen.Culture;

                infoFileOpen.FileService.ProjectInfo.СurrentStatus = LocalizedStrings.Status_Load + @" " + Path.GetFileName(infoFileOpen.FileName);
                AvsProject avsfile;
                try
                {
                    // FileMode.Open without a FileAccess argument requests read-write access. A
                    // read-only or locked file therefore fails here and goes to the catch below.
                    using (FileStream stream = new FileStream(infoFileOpen.FileName, FileMode.Open))
                    {
                        avsfile = Reader.Read(stream, infoFileOpen.FileService.ProjectInfo);
                    }
                }
                catch (Exception ex)
                {
                    // The empty project stays, under no file name, so Save can't write it over the file.
                    BugReporter.Log(ex);
                    infoFileOpen.FileService._currentFileName = "";
                    infoFileOpen.FileService.ProjectInfo.СurrentStatus = "";
                    infoFileOpen.FileService.ProjectInfo.ProcessLoadOrSave = -1;
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // EndOpened(null) still fires so subscribers learn that the open ended.
                        // They receive a null sender and must not treat it as a project.
                        infoFileOpen.FileService.EndOpened(null);
                        ErrorWindow.ShowStaticError(ex.Message, Application.Current.MainWindow);
                    }));
                    return;
                }

                // The null test allows for a reader that returns null; that null is then passed to
                // EndOpened just as in the failure case.
                if (avsfile != null && avsfile.Videos.Count > 0)
                    avsfile.Videos.SelectedItem = avsfile.Videos[0];


                Thread.Sleep(100);
                // The closure carries avsfile to the UI thread, where EndOpened raises
                // EndOpenEvent with it as sender.
                Application.Current.Dispatcher.BeginInvoke((Action)(() => infoFileOpen.FileService.EndOpened(avsfile)));
                infoFileOpen.FileService.ProjectInfo.СurrentStatus = LocalizedStrings.Status_Loaded;
                infoFileOpen.FileService.ProjectInfo.ProcessLoadOrSave = -1;
            }

            /// <summary>
            /// Called when a save completes: directly from the synchronous saves, on whatever
            /// thread runs them, and through the dispatcher from SaveProcess. It notifies
            /// listeners, opens a requested preview, then arms the status clear.
            /// </summary>
            public void EndSaved()
            {
                if (EndSavedHandlers != null)
                {
                    EndSavedHandlers(this, null);
                }
                // The flag is cleared before ShowAVSPlayer runs. ShowAVSPlayer saves a temp copy
                // through SaveTempProject, which calls EndSaved again, and with the flag still set
                // that would open the preview over and over.
                if (IsShowAVSPlayer)
                {
                    IsShowAVSPlayer = false;
                    ShowAVSPlayer();
                }

                // IsEnabled = true and Start both start a DispatcherTimer. With the five-second
                // interval, IntervalTimerTick clears this save's status five seconds later.
                _intervalTimer.IsEnabled = true;
                _intervalTimer.Interval = TimeSpan.FromSeconds(5); // 5 seconds
                _intervalTimer.Start();
            }

            /// <summary>
            /// Raises EndOpenEvent with the project, or null after a failed background open, as
            /// sender and null event args, then arms the five-second status clear.
            /// </summary>
            public void EndOpened(AvsProject proj)
            {
                if (EndOpenHandlers != null)
                {
                    EndOpenHandlers(proj, null);
                }

                _intervalTimer.IsEnabled = true;
                _intervalTimer.Interval = TimeSpan.FromSeconds(5); // 5 seconds
                _intervalTimer.Start();
            }

            /// <summary>
            /// One-shot handler: it clears the status and stops the timer, so it fires once for
            /// each save or open.
            /// </summary>
            private void IntervalTimerTick(object sender, EventArgs e)
            {
                ProjectInfo.СurrentStatus = "";

                _intervalTimer.Stop();
                _intervalTimer.IsEnabled = false;
            }

            /// <summary>
            /// Writes a recovery pair to the user's temp folder: the project as tempEditor.avs in
            /// Format402 and, when a video is selected, its local path as the only line of
            /// tempEditor.txt. LoadProjectFromTempFile reads the same names back. The current file
            /// name is not changed.
            /// </summary>
            public void SaveProjectTempFile()
            {
                string tempdir = System.IO.Path.GetTempPath();
                // Path.GetTempPath returns a path ending in a backslash, so plain concatenation
                // gives a full file path.
                string fName = tempdir + "tempEditor.avs";

                if (AvsProject.CurrentProject.Videos.SelectedItem != null
                        && AvsProject.CurrentProject.Videos.SelectedItem.Uri != null)
                {
                    string fVideoName = tempdir + "tempEditor.txt";

                    StreamWriter sw = new StreamWriter(fVideoName);
                    // LocalPath gives the file-system form of a file URI, such as
                    // C:\Videos\clip.flv, which LoadProjectFromTempFile turns back into a Uri.
                    sw.WriteLine(AvsProject.CurrentProject.Videos.SelectedItem.Uri.LocalPath);
                    sw.Close();
                }

                // SaveTempProject ends in EndSaved, so EndSavedEvent subscribers are notified of
                // this temp save too.
                SaveTempProject(fName, AvsFormatType.Format402);
            }

            /// <summary>
            /// Only the project file is tested; the video path file is optional.
            /// </summary>
            public bool CheckTempFileExists()
            {
                string tempdir = System.IO.Path.GetTempPath();
                string fName = tempdir + "tempEditor.avs";

                return File.Exists(fName);
            }

            /// <summary>
            /// Restores the recovery pair. It opens tempEditor.avs synchronously through
            /// OpenProject and deletes it, then reapplies the saved video path and deletes that
            /// file. Afterwards the current file name points at the deleted temp project.
            /// </summary>
            public void LoadProjectFromTempFile()
            {
                string tempdir = System.IO.Path.GetTempPath();
                string fName = tempdir + "tempEditor.avs";

                if (System.IO.File.Exists(fName))
                {
                    // OpenProject clears a selected video Uri whose file is missing. The path read
                    // below is assigned afterwards either way.
                    OpenProject(fName);
                    System.IO.File.Delete(fName);
                }

                string fVideoName = tempdir + "tempEditor.txt";

                if (System.IO.File.Exists(fVideoName))
                {
                    StreamReader sr = new StreamReader(fVideoName);
                    string fileVideoToOpen = sr.ReadLine();
                    sr.Close();
                    System.IO.File.Delete(fVideoName);
                    // Needs a selected video, which OpenProject gives only when the project has at
                    // least one video. new Uri needs an absolute path like the LocalPath written
                    // by SaveProjectTempFile.
                    AvsProject.CurrentProject.Videos.SelectedItem.Uri = new Uri(fileVideoToOpen);
                }
            }

            /// <summary>
            /// Writes the project to a temporary copy and opens that copy with the selected video
            /// in the external player. It returns true only when the player was started for an .flv
            /// or .f4v video.
            /// </summary>
            public bool ShowAVSPlayer()
            {
                string tempdir = string.Empty;
                string filename = string.Empty;
                string fName = string.Empty;

                if (!string.IsNullOrEmpty(CurrentFileName))
                {
                    tempdir = System.IO.Path.GetDirectoryName(CurrentFileName);
                    filename = System.IO.Path.GetFileName(CurrentFileName);
                    // The copy sits beside the project with a ~ prefix: C:\Work\demo.avs gives
                    // C:\Work\~demo.avs.
                    fName = tempdir + "\\~" + filename;
                }

                if(string.IsNullOrEmpty(CurrentFileName))
                {
                    tempdir = System.IO.Path.GetTempPath();
                    // With no file name, the copy is temp.avs in the user's temp folder.
                    fName = tempdir + "temp.avs";
                }

                // The temp copy is written before the video checks, so it exists even when the
                // method then reports that there is no video.
                SaveTempProject(fName, AvsFormatType.Format402);

                // fName is never empty here, because one of the two branches above always sets it.
                if (fName != "" && AvsProject.CurrentProject.Videos.SelectedItem != null)
                {
                    VideoFile vf = AvsProject.CurrentProject.Videos.SelectedItem;
                    if (vf.Uri != null)
                    {
                        string fileUri = vf.Uri.OriginalString;
                        // ToLower makes the test case-insensitive, so demo.FLV passes. Any other
                        // extension shows the conversion hint and returns false.
                        string ext = System.IO.Path.GetExtension(fileUri).ToLower();
                        if (ext == ".flv" || ext == ".f4v")
                        {
                            // Makes sure the runtime the player needs is present, installing it
                            // from the player folder if it is missing. The player is launched even
                            // when that step fails.
                            AdobeAirAppStart();
                            string filestr = vf.Uri.LocalPath;
                            filestr = filestr.Replace("/", "\\");
                            FlvPlayer.ShowAdobeAirFLVPlayer(fName, filestr, vf.VideoWidth, vf.VideoHeight + 31, Language);
                        }
                        else
                        {
                            ErrorWindow.ShowStaticMessage("Preview supports only .flv video. Convert your video using Video panel.", Application.Current.MainWindow);
                            return false;
                        }

                        return true;
                    }
                 }

                // Reached when no video is selected or the selected one has no Uri.
                ErrorWindow.ShowStaticError(LocalizedStrings.MsgNoVideoFiles, Application.Current.MainWindow);
                return false;
            }

            /// <summary>
            /// Writes the current project to the given path without changing the current file name,
            /// IsChanged or the project's FileName. A write error is only logged; the saved status
            /// is still set and EndSaved still runs.
            /// </summary>
            public void SaveTempProject(string fileName, AvsFormatType format)
            {
            
                if (_intervalTimer.IsEnabled)
                {
                    _intervalTimer.Stop();
                    _intervalTimer.IsEnabled = false;
                }
                ProjectInfo.СurrentStatus = LocalizedStrings.Status_Save + @" " + Path.GetFileName(fileName);

                try
                {
                    using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        switch (format)
                        {
                            case AvsFormatType.Format401:
                                WriterFormat401.Writer(stream, AvsProject.CurrentProject);
                                break;
                            case AvsFormatType.Format402:
                                WriterFormat402.Writer(stream, AvsProject.CurrentProject, ProjectInfo);
                                break;
                            case AvsFormatType.Format403:
                                WriterFormat403.Writer(stream, AvsProject.CurrentProject, ProjectInfo);
                                break;
                            default:
                                WriterFormat402.Writer(stream, AvsProject.CurrentProject, ProjectInfo);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    BugReporter.Log(ex);
                }

                ProjectInfo.ProcessLoadOrSave = -1;
                ProjectInfo.СurrentStatus = LocalizedStrings.Status_Saved;
                EndSaved();
            }

            /// <summary>
            /// Exports a .xap named after the project file into outputFolder, then copies the
            /// player executable and the bootstrap renamed to the project name. Project
            /// D:\p\demo.avs and folder E:\out give E:\out\demo.xap and E:\out\demo.exe.
            /// EmbedAVSToXAP gets the project's path on disk, not the in-memory project.
            /// </summary>
            public void SaveXAPFile(string outputFolder, string videoName)
            {
                if (_currentFileName == "") return;

                string xapfilename = outputFolder + "\\" + Path.GetFileNameWithoutExtension(_currentFileName) + ".xap";

                // A false result from the embed step ends the export before anything is copied.
                if (!SLPlayer.EmbedAVSToXAP(xapfilename, videoName, _currentFileName)) return;

                // The true argument to File.Copy overwrites files already in the output folder.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "player\\silverlight.exe", outputFolder + "\\silverlight.exe", true);

                string filenameout = outputFolder + "\\" + Path.GetFileNameWithoutExtension(_currentFileName) + ".exe";
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "player\\Calmeno.Player.OfflineBootstrap.exe", filenameout, true);

                ErrorWindow.ShowStaticError(string.Format(LocalizedStrings.Message_FilesCopiedSuccessfully, filenameout), Application.Current.MainWindow);
            }

            /// <summary>
            /// Builds a standalone player folder. outputFolder gets the bootstrap named after the
            /// project, and a data subfolder gets the project, the video and the player files. It
            /// stops without a message when no file name is set or the copy is cancelled.
            /// </summary>
            public void SaveAirFile(string outputFolder, string videoName)
            {
                if (_currentFileName == "") return;

                // The trailing backslash lets file names be appended directly, as in
                // E:\out\data\demo.avs.
                string dataPath = outputFolder + @"\data\";
                string filenameout = outputFolder + "\\" + Path.GetFileNameWithoutExtension(_currentFileName) + ".exe";

                if (!CopyPlayAirFiles(dataPath, outputFolder, videoName, filenameout)) return;

                ErrorWindow.ShowStaticMessage(string.Format(LocalizedStrings.Message_FilesCopiedSuccessfully, filenameout), Application.Current.MainWindow);
            }

            /// <summary>
            /// Runs the copy on a delegate worker while MarkupResizer shows progress, then waits
            /// with EndInvoke. EndInvoke rethrows any exception from the worker to this caller.
            /// Returns false when the user cancelled.
            /// </summary>
            private bool CopyPlayAirFiles(string dataPath, string outputFolder, string videoPath, string bootstrapFileName)
            {
                Action copyAction = new Action(() =>
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(Language))
                                Language = "en-US";

                            // CreateDirectory also creates outputFolder when it is missing, and
                            // does nothing when data already exists.
                            Directory.CreateDirectory(dataPath);

                            string projectFileName = Path.GetFileName(_currentFileName);
                            // Copies the project file as last written to disk, so edits that
                            // haven't been saved are not exported.
                            File.Copy(_currentFileName, dataPath + projectFileName, true);

                            string videoFileName = Path.GetFileName(videoPath);
                            File.Copy(videoPath, dataPath + videoFileName, true);

                            // The player files are merged straight into data, next to the project
                            // and the video. CopyDirectory logs its own failures, and its result
                            // is not checked here.
                            CopyDirectory(AppDomain.CurrentDomain.BaseDirectory + "player\\AirPlayer", dataPath, true);

                            // The runtime installer is copied only when present. The bootstrap
                            // below is required, and File.Copy throws when it is missing.
                            string installerPath = AppDomain.CurrentDomain.BaseDirectory + "player\\AdobeAIRInstaller.exe";
                            if (File.Exists(installerPath))
                                File.Copy(installerPath, outputFolder + "\\AdobeAIRInstaller.exe", true);

                            File.Copy(AppDomain.CurrentDomain.BaseDirectory + "player\\Calmeno.Player.OfflineBootstrap.exe", bootstrapFileName, true);

                            // Any old settings file is deleted first. The new one has a
                            // PlayerSettings root with AvsFile, VideoFile and Language elements;
                            // the files are given by bare name inside data.
                            string settingsFileName = dataPath + "data.xml";
                            if (File.Exists(settingsFileName))
                                File.Delete(settingsFileName);

                            XDocument settings = new XDocument(
                                new XElement("PlayerSettings",
                                    new XElement("AvsFile", projectFileName),
                                    new XElement("VideoFile", videoFileName),
                                    new XElement("Language", Language)));
                            settings.Save(settingsFileName);
                        }
                        finally
                        {
                            // Closing in finally ends the progress window whether the copy
                            // finishes or throws.
                            MarkupResizer.Close();
                        }
                    });
                // BeginInvoke runs the copy on a pool thread. Show is called right after, and
                // EndInvoke then waits for the copy to finish.
                IAsyncResult result = copyAction.BeginInvoke(null, null);
                MarkupResizer.Show("Copy files...", true, true);
                copyAction.EndInvoke(result);

                // Removal uses non-recursive Directory.Delete, which succeeds only on empty
                // folders. Any failure is logged and the method still returns false.
                if (MarkupResizer.IsCanceled)
                {
                    try
                    {
                        Directory.Delete(dataPath);
                        Directory.Delete(outputFolder);
                    }
                    catch (Exception ex)
                    {
                        BugReporter.Log(ex);
                    }
                }
                return !MarkupResizer.IsCanceled;
            }

            /// <summary>
            /// Recursively copies the files and subfolders of sourcePath into destinationPath,
            /// creating folders as needed. A missing source copies nothing and returns true. An
            /// exception at one level is logged and returns false for that level. A false from any
            /// subfolder makes the whole result false, while later subfolders are still copied.
            /// </summary>
            private static bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteexisting)
            {
                bool result = true;
                try
                {
                    // Trailing backslashes let names be appended by concatenation: C:\out\data
                    // plus a.swf gives C:\out\data\a.swf.
                    if (!sourcePath.EndsWith("\\"))
                        sourcePath = sourcePath + "\\";
                    if (!destinationPath.EndsWith("\\"))
                        destinationPath = destinationPath + "\\";

                    if (Directory.Exists(sourcePath))
                    {
                        if (!Directory.Exists(destinationPath))
                            Directory.CreateDirectory(destinationPath);

                        foreach (string file in Directory.GetFiles(sourcePath))
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            // With overwriteexisting false, an existing target file throws
                            // IOException, which ends this level with false.
                            fileInfo.CopyTo(destinationPath + fileInfo.Name, overwriteexisting);
                        }

                        foreach (string directory in Directory.GetDirectories(sourcePath))
                        {
                            DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                            if (!CopyDirectory(directory, destinationPath + directoryInfo.Name, overwriteexisting))
                                result = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    BugReporter.Log(ex);
                    result = false;
                }
                return result;
            }

            public bool IsSaveOrOpenProject
            {
                get { return _isSaveOrOpenProject;}
            }

            /// <summary>
            /// Checks that a project with a selected video exists and that the video is at most
            /// 220,000,000 bytes, about 210 MB. It then opens BrowserWindow modally with the
            /// project and video paths; the upload itself is left to that window.
            /// </summary>
            public void SendProjectToWebSite(Window winParent)
            {
                if (AvsProject.CurrentProject == null)
                {
                    ErrorWindow.ShowStaticMessage("You must first create a project", Application.Current.MainWindow);
                    return;
                }

                if (
                                AvsProject.CurrentProject.Videos == null
                                || AvsProject.CurrentProject.Videos.SelectedItem == null
                                || AvsProject.CurrentProject.Videos.SelectedItem.Uri == null
                    )
                {
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgNoVideoFiles, Application.Current.MainWindow);
                    return;
                }

                string filename = AvsProject.CurrentProject.Videos.SelectedItem.Uri.LocalPath;
                // A path containing % has %20 replaced by a space and is then expanded as
                // environment variables, so %TEMP%\clip.flv becomes a path inside the temp folder.
                if (filename.IndexOf("%") != -1)
                {
                    filename = filename.Replace("%20", " ");
                    filename = Environment.ExpandEnvironmentVariables(filename);
                }

                FileInfo fi = new FileInfo(filename);
                // FileInfo.Length throws when the file doesn't exist, and that exception goes to
                // the caller.
                long sizeFile = fi.Length;
                if (sizeFile > 220000000)
                {
                    ErrorWindow.ShowStaticMessage("Video file too large", Application.Current.MainWindow);
                    return;
                }
                BrowserWindow WindowBrowser = new BrowserWindow {Owner = winParent};
                WindowBrowser.PathAVCFile = _currentFileName;
                WindowBrowser.PathVideoFile = AvsProject.CurrentProject.Videos.SelectedItem.Uri.LocalPath;
                WindowBrowser.ProjectName = LocalizedStrings.StrNewProject;
                // ShowDialog blocks until the browser window closes.
                WindowBrowser.ShowDialog();
            }

            /// <summary>
            /// Looks for an Adobe AIR folder under the common program files, first in the 32-bit
            /// location and then in the native one. The folder existing is all that counts as
            /// installed.
            /// </summary>
            private static bool CheckAdobeAirInstalled()
            {
                string airFolderX86 = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
                airFolderX86 = airFolderX86 + "\\Adobe AIR";
                if (!System.IO.Directory.Exists(airFolderX86))
                {
                    string airFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    airFolder = airFolder + "\\Adobe AIR";
                    if (!System.IO.Directory.Exists(airFolder))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Runs the bundled installer and blocks until it exits. It returns true whenever the
            /// installer existed and was started, without checking its exit code or testing the
            /// install again.
            /// </summary>
            private static bool InstallAdobeAir()
            {
                string installerPath = AppDomain.CurrentDomain.BaseDirectory + "player\\AdobeAIRInstaller.exe";
                if (!File.Exists(installerPath))
                {
                    return false;
                }

                Process p = Process.Start(installerPath);
                if (p != null) p.WaitForExit();
                return true;
            }

            /// <summary>
            /// Shows a message and returns when the player folder is missing; otherwise it installs
            /// the runtime when none is found. Failures are only reported, so the caller goes on to
            /// launch the player either way.
            /// </summary>
            private static void AdobeAirAppStart()
            {
                string dirName = AppDomain.CurrentDomain.BaseDirectory + "player";
                if (!Directory.Exists(dirName))
                {
                    MessageBox.Show("Cannot find player dirrectory on your machine.");
                    return;
                }
                if (!CheckAdobeAirInstalled())
                {
                    if (!InstallAdobeAir())
                    {
                        MessageBox.Show("Cannot install adobe air tool on your machine.");
                    }

                }
            }

            private bool CheckUserStatus()
            {

                // если нет пары логин/пароль - то отправляем анонимно
                if (string.IsNullOrEmpty(_userLogin) || string.IsNullOrEmpty(_userPwd))
                {
                    return true;
                }

                // The server call returns its result directly, so the calling UI thread waits for
                // it. Only Activated and TrialPeriodPlus allow the upload.
                StatusUserResult result1 = ServerInteractionModule.Instance.BeginEnvokeGetUserStatus(_userLogin, _userPwd);
                switch (result1)
                {
                    case StatusUserResult.Activated:
                    case StatusUserResult.TrialPeriodPlus:
                        {
                            return true;
                        }
                }

                switch (result1)
                {
                    case StatusUserResult.UnknownUser:
                        {
                            ErrorWindow.ShowStaticError(LocalizedStrings.MsgUnknownUser, Application.Current.MainWindow);
                            break;
                        }
                    case StatusUserResult.WrongInfo:
                        {
                            ErrorWindow.ShowStaticError(LocalizedStrings.MsgWrongInfo, Application.Current.MainWindow);
                            break;
                        }
                    case StatusUserResult.TimeoutExpired:
                        {
                            ErrorWindow.ShowStaticError(LocalizedStrings.MsgTimeout, Application.Current.MainWindow);
                            break;
                        }
                    // Any unlisted status, including unknown enum values, gets the not-activated
                    // message.
                    default:
                        {
                            ErrorWindow.ShowStaticError(LocalizedStrings.MsgNoActivatedUser, Application.Current.MainWindow);
                            break;
                        }
                }
                return false;
            }

            /// <summary>
            /// Upload step run on the worker. It measures the selected video, refuses files over
            /// 220,000,000 bytes with LargeVideo, and otherwise uploads through
            /// ServerInteractionModule. On success it stores the returned web project id and
            /// quick-saves it into the project file. It reads the selected video without null
            /// checks, relying on the checks in DirectSendProjectToWeb.
            /// </summary>
            public void SendProject(string projectName)
            {

                string filename = AvsProject.CurrentProject.Videos.SelectedItem.Uri.OriginalString;
                // Same % handling as in SendProjectToWebSite, applied here to the Uri's original
                // text.
                if (filename.IndexOf("%") != -1)
                {
                    filename = filename.Replace("%20", " ");
                    filename = Environment.ExpandEnvironmentVariables(filename);
                }

                FileInfo fi = new FileInfo(filename);
                long sizeFile = fi.Length;

                _sendSize = sizeFile;

                if (sizeFile > 220000000)
                {
                    SendResult = AddProjectResult.LargeVideo;
                    return;
                }

                // The current web project id is passed along. It is empty for a project never
                // uploaded or one saved under a new name.
                SendResult = ServerInteractionModule.Instance.SendProjectToSite(projectName, CurrentFileName,
                                                                           filename,
                                                                           _userLogin, _userPwd, AvsProject.CurrentProject.WebProjectId);

                if (SendResult == AddProjectResult.UploadSuccess)
                {
                    AvsProject.CurrentProject.WebProjectId = ServerInteractionModule.Instance.ProjectId;
                    // The quick save runs here on the worker and writes only when a file name is
                    // set. If it throws, the catch in DirectSendProjectToWeb's action turns the
                    // result into UploadError even though the upload itself succeeded.
                    SaveProject();
                }
            }

            /// <summary>
            /// Upload flow started from the UI. It checks for a project with a selected video, asks
            /// for login, password and project name, stores the login, checks the account, then
            /// runs SendProject on a worker behind a progress window and reports SendResult.
            /// </summary>
            public void DirectSendProjectToWeb()
            {
                if(AvsProject.CurrentProject == null)
                {
                    ErrorWindow.ShowStaticMessage("You must first create a project", Application.Current.MainWindow);
                    return;
                }
                if (
                                AvsProject.CurrentProject.Videos == null
                                || AvsProject.CurrentProject.Videos.SelectedItem == null
                                || AvsProject.CurrentProject.Videos.SelectedItem.Uri == null
                    )
                {
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgNoVideoFiles, Application.Current.MainWindow);
                    return;
                }

                AccountWindow wAccount = new AccountWindow();

                    wAccount.txtLogin.Text = SettingsProject.Instance.LastUserName;
                    wAccount.txtPwd.Password = SettingsProject.Instance.LastUserPwd;
                    // ShowDialog returns false or null when the dialog closes without confirming.
                    // Both end the flow before anything is stored.
                    Nullable<bool> resultdialog = wAccount.ShowDialog();
                    if (resultdialog == null) return;
                    if (!resultdialog.Value) return;
                    _userLogin = wAccount.txtLogin.Text;
                    _userPwd = wAccount.txtPwd.Password;
                    string projName = wAccount.txtProjName.Text;
                    SettingsProject.Instance.LastUserName = _userLogin;
                    // The login is always stored; the password is stored only when the SavePwd
                    // setting is on.
                    if (SettingsProject.Instance.SavePwd) SettingsProject.Instance.LastUserPwd = _userPwd;
                    SettingsProject.Save();

                // A login must be an activated user; without one the project goes anonymously.
                if (!CheckUserStatus())
                {
                    return;
                }

                // Exceptions from SendProject, including from its quick save, are logged and
                // turned into UploadError so a result message is still shown. The finally block
                // closes the progress window in every case.
                Action action = new Action(()=>
                    {
                        try
                        {
                            SendProject(projName);
                        }
                        catch (Exception ex)
                        {
                            BugReporter.Log(ex);
                            SendResult = AddProjectResult.UploadError;
                        }
                        finally
                        {
                            MarkupResizer.Close();
                        }
                    });
                // EndInvoke waits for the worker, so SendResult is read only after SendProject or
                // the catch has written it.
                IAsyncResult result = action.BeginInvoke(null, null);
                MarkupResizer.Show("Uploading project...", false, true);
                action.EndInvoke(result);

                if (SendResult == AddProjectResult.UploadSuccess)
                {
                    ErrorWindow.ShowStaticMessage("Upload successfully complete!", Application.Current.MainWindow);
                    return;
                }
                // Other outcomes, such as LargeVideo or UploadError, are shown by their enum
                // names.
                ErrorWindow.ShowStaticMessage("Upload error - " + SendResult.ToString() + "!", Application.Current.MainWindow);
            }

            /// <summary>
            /// Polls for a cancel of the progress window; on cancel it stops polling and closes the
            /// window.
            /// </summary>
            private void SendTimerTick(object sender, EventArgs e)
            {
                if (MarkupResizer.IsCanceled)
                {
                    _sendTimer.Stop();
                    MarkupResizer.Close();
                }
            }
        }
    }
