namespace Calmeno.Editor.Controls.Wpf
{
	using System.Windows;
	using System.Windows.Controls;

	using Calmeno.Editor.ViewModel;
	using Calmeno.Editor.Commands;



	/// <summary>
	/// Логика взаимодействия для VideoListControl.xaml
	/// </summary>
	public partial class VideoListControl : UserControl
	{
		public static UpdateVideo CmdUpdateVideo { get; set; }
		static VideoListControl()
		{
			CmdUpdateVideo = new UpdateVideo();
		}
		public VideoListControl()
		{
			InitializeComponent();
		}
		private void ButtonAddVideo_Click(object sender, RoutedEventArgs e)
		{
			// CmdUpdateVideo is static and must be assigned before the first click. The dispatcher
			// is set before Execute, so the command runs with it.
			CmdUpdateVideo.CurrentDispather = this.Dispatcher;
			CmdUpdateVideo.Execute(AvsProject.CurrentProject.Videos);
		}
	}
}
