namespace Calmeno.Editor.Controls.Wpf
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Calmeno.Editor.Commands;
    using Calmeno.Editor.ViewModel;

    /// <summary>
    /// The editor's main screen: the video view with its marking control and toolbar, the tool
    /// panel, the video list and the property inspector in the side panels, the services tabs and
    /// the timeline board. New, open, save, save as, settings, preview, export and upload are
    /// handled by the window that holds the view; undo, redo and adding an object run here.
    /// </summary>
    public partial class MainView : UserControl
    {
        public static string BuyUrl = "http://www.vendor.example/buy/";

        public static readonly RoutedUICommand Settings = new RoutedUICommand("Settings", "Settings", typeof(MainView));
        public static readonly RoutedUICommand Preview = new RoutedUICommand("Preview", "Preview", typeof(MainView));
        public static readonly RoutedUICommand Export = new RoutedUICommand("Export", "Export", typeof(MainView));
        public static readonly RoutedUICommand Upload = new RoutedUICommand("Upload", "Upload", typeof(MainView));
        public static readonly AddActiveObject AddActiveObjectCommand = new AddActiveObject();

        public MainView()
        {
            InitializeComponent();

            ProjectInfo = new ProjectInfo();
            statusBar.DataContext = ProjectInfo;

            VideoListControl videoList = new VideoListControl();
            leftPanels.AddPanel("Videos", videoList, true);
            leftPanels.AddPanel("Properties", new ActiveObjectProperty(), true);
            // Added panels start hidden: open the video list.
            leftPanels.OpenSelectPanel(videoList);

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => ExecutionHistory.Undo(), (s, e) => e.CanExecute = ExecutionHistory.CanUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => ExecutionHistory.Redo(), (s, e) => e.CanExecute = ExecutionHistory.CanRedo));

            videoView.ToolBarControlVideo.ShowPlayer += (s, e) => Preview.Execute(null, this);

            // The video view, its marking control and toolbar work on the current project; the
            // tool panel's MarkupToolbar works on the marking control.
            AvsProject.CurrentProjectChanged += (s, e) => videoView.DataContext = AvsProject.CurrentProject;
            videoView.DataContext = AvsProject.CurrentProject;
            toolPanel.DataContext = videoView.MarkingControl;
        }

        /// <summary>
        /// Status text and progress of loading and saving, shown in the status bar.
        /// </summary>
        public ProjectInfo ProjectInfo { get; private set; }

        public void ShowBuyButton(bool registered)
        {
            btnBuy.Visibility = registered ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BuyClick(object sender, RoutedEventArgs e)
        {
            Process.Start(BuyUrl);
        }
    }
}
