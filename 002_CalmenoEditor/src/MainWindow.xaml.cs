/*
 * Hosts the editor's main view and routes its window events and project commands to a single
 * FileServiceHelper, which works on the current project. The constructor registers the API
 * implementations, builds the view, then wires the file service and the autosave timer. Opening
 * and saving report back through EndOpenEvent and EndSavedEvent. Their handlers move to the UI
 * thread and run ProjectChanged, which refreshes the title and the recent-project list.
 * SettingsProject.ErrorClosingApp is set on load and cleared on closing, so a run that ends
 * without closing leaves it set, and the next load offers the autosaved temp file.
 */
namespace Calmeno.Editor
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Calmeno.Api;
    using Calmeno.Editor.Api.Implementation;
    using Calmeno.Editor.Commands;
    using Calmeno.Editor.Controls.Wpf;
    using Calmeno.Editor.Controls.Wpf.Html;
    using Calmeno.Editor.Controls.Wpf.Resources;
    using Calmeno.Editor.ViewModel;
    using Calmeno.IO;
    using Calmeno.Log;
    using Microsoft.Win32;

    /// <summary>
    /// The editor's window: it registers the API implementations, holds the main view and runs
    /// its project commands through FileServiceHelper.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Longest the recent-project list may grow; ProjectChanged cuts entries beyond it.
        /// </summary>
        private const int RecentProjectsCount = 4;

        private readonly FileServiceHelper _fileService;
        /// <summary>
        /// Runs every five minutes between WindowLoaded and WindowClosing; each tick writes the
        /// temp file only while the current project has unsaved changes.
        /// </summary>
        private readonly DispatcherTimer _autosaveTimer;
        private string _defaultAvs;

        public MainWindow()
        {
            // These implementations go into ApiHelper before InitializeComponent builds the view.
            ApiHelper.Initialize(new BitmapConverter());
            ApiHelper.Initialize(new MarkupResizer());
            ApiHelper.Initialize(new OpenFileDialogStream());
            ApiHelper.Initialize(new ResourceUri());
            ApiHelper.Initialize(new StringMeasurer());
            ApiHelper.Initialize(new UriResolver());
            ApiHelper.Initialize(new CalmenoOpenFileDialog(this));
            ApiHelper.InitializeAudioDialog(new CalmenoOpenFileDialog(this, "Audio files (*.mp3;*.wma;*.wav)|*.mp3;*.wma;*.wav"));
            ApiHelper.Initialize(new ShowHtmlDialog());
            ApiHelper.Initialize(new VideoServiceHelper { CurrentDispather = Dispatcher });

            InitializeComponent();

            // Registered only after InitializeComponent, because mainView.videoView exists only
            // once the XAML has been loaded.
            ApiHelper.Initialize(new VideoFrameCatcher { VideoViewControl = mainView.videoView });

            _fileService = new FileServiceHelper { ProjectInfo = mainView.ProjectInfo };
            _fileService.EndOpenEvent += FileServiceEndOpen;
            _fileService.EndSavedEvent += FileServiceEndSaved;
            // The window starts with a fresh project; a project given through DefaultAvs replaces
            // it later.
            _fileService.NewProject();

            // Not started here: WindowLoaded starts it once the startup checks are done.
            _autosaveTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(5) };
            _autosaveTimer.Tick += AutosaveTimerTick;

            Title = TitleGetter.Title;
        }

        /// <summary>
        /// The project to open: the first command-line argument or the intro window's choice.
        /// </summary>
        public string DefaultAvs
        {
            get { return _defaultAvs; }
            set
            {
                _defaultAvs = value;
                // Assigning the property opens the file at once, so the Open command and the intro
                // window load a project just by setting it; the result comes back through
                // FileServiceEndOpen.
                _fileService.OpenProjectCurrentThread(value);
            }
        }

        /// <summary>
        /// A project left by a run that didn't close is offered back; otherwise the intro window
        /// shows when the settings say so.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var settings = SettingsProject.Instance;
            // ErrorClosingApp is still true only if the last run set it on load and never reached
            // WindowClosing; a restore also needs the temp file to exist and the user to agree.
            if (settings.ErrorClosingApp && _fileService.CheckTempFileExists()
                && ErrorWindow.ShowStaticInfo("The editor was not closed properly. Restore the unsaved project?", this) == true)
            {
                _fileService.LoadProjectFromTempFile();
            }
            else if (_defaultAvs == null && settings.ShowIntroWindow)
            {
                // The intro shows only when no project was set before loading, so a project passed
                // in keeps it hidden.
                var intro = new IntroWindow { Owner = this };
                intro.ShowDialog();
                // The user's choice about seeing the intro again goes into the settings saved
                // below.
                settings.ShowIntroWindow = intro.ShowAgain;
                if (!string.IsNullOrEmpty(intro.DefaultAvs))
                {
                    DefaultAvs = intro.DefaultAvs;
                }
            }

            // Saved at once, so the flag is on disk for as long as the editor runs; only
            // WindowClosing clears it.
            settings.ErrorClosingApp = true;
            SettingsProject.Save();
            _autosaveTimer.Start();

            // The update frequency of the settings decides whether the update server is asked now.
            if (Updater.Instance.CheckUpdateDate())
            {
                Updater.Instance.DoBeginUpdate(false);
            }
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _autosaveTimer.Stop();
            // Clearing the flag marks a clean exit, so the next WindowLoaded offers no restore.
            SettingsProject.Instance.ErrorClosingApp = false;
            SettingsProject.Save();
        }

        private void AutosaveTimerTick(object sender, EventArgs e)
        {
            if (AvsProject.CurrentProject.IsChanged)
            {
                _fileService.SaveProjectTempFile();
            }
        }

        /// <summary>
        /// The opened project arrives as the sender, from the worker thread that read it.
        /// </summary>
        private void FileServiceEndOpen(object sender, EventArgs e)
        {
            // The event can come from a worker thread, so the work is queued on the UI thread
            // before the project and the title are touched.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var project = sender as AvsProject;
                // A null sender, or the project that is already current, is left alone; only a
                // different project takes the file service's file name and becomes current.
                if (project != null && project != AvsProject.CurrentProject)
                {
                    project.FileName = _fileService.CurrentFileName;
                    AvsProject.CurrentProject = project;
                }

                // Undo entries belong to the previous project, so the history is emptied whichever
                // branch ran.
                ExecutionHistory.Clear();
                ProjectChanged();
            }));
        }

        private void FileServiceEndSaved(object sender, EventArgs e)
        {
            // Save As gives the project a new file name, so the title and the recent list are
            // refreshed on the UI thread.
            Dispatcher.BeginInvoke((Action)ProjectChanged);
        }

        /// <summary>
        /// The title names the project file, which goes to the top of the recent projects the
        /// intro window lists.
        /// </summary>
        private void ProjectChanged()
        {
            var fileName = _fileService.CurrentFileName;
            // With no file name, as for a new project, the title is the bare application title and
            // the recent list stays unchanged.
            if (string.IsNullOrEmpty(fileName))
            {
                Title = TitleGetter.Title;
                return;
            }

            Title = TitleGetter.Title + " - " + Path.GetFileName(fileName);
            // A recovered autosave is deleted once read: it is no project to open again.
            if (!File.Exists(fileName))
            {
                return;
            }

            // Moves the file to the front and cuts the tail. With [a,b,c,d], opening c gives
            // [c,a,b,d], and opening e gives [e,a,b,c,d], which RemoveRange(4,1) cuts to
            // [e,a,b,c].
            var recent = SettingsProject.Instance.ProjectFileList;
            recent.Remove(fileName);
            recent.Insert(0, fileName);
            if (recent.Count > RecentProjectsCount)
            {
                recent.RemoveRange(RecentProjectsCount, recent.Count - RecentProjectsCount);
            }
            SettingsProject.Save();
        }

        private void NewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _fileService.NewProject();
            // A new project starts with an empty undo history, as an opened one does in
            // FileServiceEndOpen.
            ExecutionHistory.Clear();
            ProjectChanged();
        }

        private void OpenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "AVS files (*.avs)|*.avs" };
            if (dlg.ShowDialog(this) == true)
            {
                // Assigning DefaultAvs opens the chosen file.
                DefaultAvs = dlg.FileName;
            }
        }

        private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A project that was never saved has no file name, so Save falls back to Save As and
            // its format choice.
            if (string.IsNullOrEmpty(_fileService.CurrentFileName))
            {
                SaveAsExecuted(sender, e);
                return;
            }

            _fileService.SaveProjectCurrentThread();
        }

        /// <summary>
        /// The filter's entries are the formats 402 (the one Save writes), 403 and 401.
        /// </summary>
        private void SaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new SaveFileDialog
                          {
                              Filter = "Project 4.02 (*.avs)|*.avs|Project 4.03 (*.avs)|*.avs|Project 4.01 (*.avs)|*.avs",
                              DefaultExt = "avs"
                          };
            // A cancelled dialog saves nothing.
            if (dlg.ShowDialog(this) != true)
            {
                return;
            }

            // FilterIndex counts from 1, and this array follows the filter's order: picking the
            // second entry gives FilterIndex 2, so formats[1], which is Format403.
            var formats = new[] { AvsFormatType.Format402, AvsFormatType.Format403, AvsFormatType.Format401 };
            _fileService.SaveProjectCurrentThread(dlg.FileName, formats[dlg.FilterIndex - 1]);
        }

        private void SettingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog edits the settings singleton directly through its DataContext; ShowDialog
            // blocks until it closes.
            var dlg = new DlgProjectSetting
                          {
                              Owner = this,
                              DataContext = SettingsProject.Instance,
                              LinkVideoViewControl = mainView.videoView,
                              FHelper = _fileService
                          };
            dlg.ShowDialog();
        }

        private void PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The language is copied before each preview so the player gets the current setting.
            _fileService.Language = SettingsProject.Instance.Language;
            _fileService.ShowAVSPlayer();
        }

        /// <summary>
        /// An FLV project goes out with the AIR player, any other with the Silverlight one, as the
        /// preview chooses.
        /// </summary>
        private void ExportExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var video = AvsProject.CurrentProject.Videos.SelectedItem;
            // Export needs a selected video with a Uri, because its local path chooses the player
            // and is passed to the file service.
            if (video == null || video.Uri == null)
            {
                ErrorWindow.ShowStaticError(LocalizedStrings.MsgNoVideoFiles, this);
                return;
            }

            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            var videoPath = video.Uri.LocalPath;
            // Lowercased so that, for example, "Clip.FLV" also takes the first branch.
            var extension = Path.GetExtension(videoPath).ToLower();
            _fileService.Language = SettingsProject.Instance.Language;
            if (extension == ".flv" || extension == ".f4v")
            {
                _fileService.SaveAirFile(dlg.SelectedPath, videoPath);
            }
            else
            {
                _fileService.SaveXAPFile(dlg.SelectedPath, videoPath);
            }
        }

        /// <summary>
        /// "Upload" posts the project straight to the web site; "Upload (web)" fills the video
        /// portal's forms in the browser window.
        /// </summary>
        private void UploadExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // string.Equals(object) is true only for the string "Web" in exactly that case; a null
            // or any other parameter takes the direct upload.
            if ("Web".Equals(e.Parameter))
            {
                _fileService.SendProjectToWebSite(this);
                return;
            }

            _fileService.DirectSendProjectToWeb();
        }
    }
}
