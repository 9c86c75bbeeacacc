namespace Calmeno.Editor.Controls.Wpf
{
	using System;
	using System.Windows.Controls;

	using Calmeno.Editor.ViewModel;

	/// <summary>
	/// Lists the current project's videos with the description the player writes for each
	/// (frames, rate, size, grid); choosing one selects it in the project.
	/// </summary>
	public partial class VideoElementControl : UserControl
	{
		public VideoElementControl()
		{
			InitializeComponent();
			AvsProject.CurrentProjectChanged += AvsProjectCurrentProjectChanged;
			AvsProjectCurrentProjectChanged(null, EventArgs.Empty);
		}

		/// <summary>
		/// The list follows the project that is open now.
		/// </summary>
		void AvsProjectCurrentProjectChanged(object sender, EventArgs e)
		{
			DataContext = AvsProject.CurrentProject != null ? AvsProject.CurrentProject.Videos : null;
		}
	}
}
