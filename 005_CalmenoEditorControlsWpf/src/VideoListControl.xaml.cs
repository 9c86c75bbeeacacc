namespace Calmeno.Editor.Controls.Wpf
{
	using System.Windows;
	using System.Windows.Controls;

	using Calmeno.Api;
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
		// The video tools of ApiHelper.VideoServiceHelper work on the selected video (and the ruler's
		// selected frames): join a file after it, dub it, drop or keep the selected frames.
		private void ButtonJoinVideo_Click(object sender, RoutedEventArgs e)
		{
			ApiHelper.VideoServiceHelper.ExecuteAddVideo(null);
		}
		private void ButtonAddAudio_Click(object sender, RoutedEventArgs e)
		{
			ApiHelper.VideoServiceHelper.ExecuteAddAudioFile(null);
		}
		private void ButtonDeleteFragment_Click(object sender, RoutedEventArgs e)
		{
			ApiHelper.VideoServiceHelper.ExecuteDeleteVideoFragment(null);
		}
		private void ButtonClipFragment_Click(object sender, RoutedEventArgs e)
		{
			ApiHelper.VideoServiceHelper.ExecuteClipVideoFragment(null);
		}
	}
}
