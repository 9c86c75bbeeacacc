/*
 * Shows a project's selected video in a media element and routes the video toolbar to it.
 * ChangeMediaElement swaps in a new element from MediaElementFactory, binds its DataContext to the
 * current project's selected video, binds MarkingControl to it and hands it to ApiHelper; the
 * constructor does this when project settings exist. Play, pause, mute and speed act on
 * MediaElement.Current, while frame stepping changes CurrentVideoFrame on the AvsProject in this
 * control's DataContext.
 */
namespace Calmeno.Editor.Controls.Wpf.VideoControl
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Media.Animation;

	using Calmeno.Api;
	using Calmeno.Editor.ViewModel;
    using Calmeno.Editor.Controls.MarkingControl.Tools;


	/// <summary>
	/// Логика взаимодействия для VideoViewControl.xaml
	/// </summary>
	public partial class VideoViewControl
	{
		#region Public Contructors

		/// <summary>
		/// Holds the active element as Current; ChangeMediaElement replaces it, so code here reads
		/// Current on each use.
		/// </summary>
		public MediaElementFactory MediaElement = new MediaElementFactory();

		public VideoViewControl()
		{
			InitializeComponent();
			
			ToolBarControlVideo.VideoPlay += ToolBarControlVideoVideoPlay;
			ToolBarControlVideo.VideoPause += ToolBarControlVideoVideoPause;
			ToolBarControlVideo.VideoNextFrame += ToolBarControlVideoVideoNextFrame;
			ToolBarControlVideo.VideoPrevFrame += 
                ToolBarControlVideoVideoPrevFrame;
			ToolBarControlVideo.VideoSoundOff += ToolBarControlVideoVideoSoundOff;
			ToolBarControlVideo.VideoSoundOn += ToolBarControlVideoVideoSoundOn;
			ToolBarControlVideo.VideoSpeed += ToolBarControlVideoVideoSpeed;
            AvsProject.CurrentProjectChanged += AvsProjectCurrentProjectChanged;

			if(Log.SettingsProject.Instance != null)
				ChangeMediaElement(Log.SettingsProject.Instance.MediaElementTypeIndex);

            // Runs whether or not ChangeMediaElement ran, so without project settings
            // MarkingControl and ApiHelper get whatever Current holds at this point.
            this.MarkingControl.MediaElement = this.MediaElement.Current;
            ApiHelper.Initialize(this.MediaElement.Current);

		}

		#endregion Public Contructors

		private void ToolBarControlVideoVideoSpeed(object sender, Wpf.EventArgs<double> e)
		{
			MediaElement.Current.SpeedRatio = e.Value;
		}
		private void ToolBarControlVideoVideoSoundOff(object sender, EventArgs e)
		{
			MediaElement.Current.IsMuted = true;
		}
		private void ToolBarControlVideoVideoSoundOn(object sender, EventArgs e)
		{
            MediaElement.Current.IsMuted = false;
		}
		public void ClearToolBarControlVideoState()
		{
			ToolBarControlVideo.ButtonSoundOnOff.IsChecked = false;
		}
        public void ChangeMediaElement(Log.MediaElementType type)
        {
			// Resets the sound toggle first, since the element it muted is about to be discarded.
			ClearToolBarControlVideoState();

            // The old element is stopped, unbound and removed before the new one is made; if
            // creation returns null the holder stays empty and the bindings and ApiHelper are left
            // as they were.
            if (MediaElement.Current != null)
            {
                MediaElement.Current.Stop();
                MediaElement.Current.DataContext = null;
                this.mediaElementHolder.Children.Clear();
            }
            var mediaElement = MediaElement.CreateMediaElement(type);
            if (mediaElement == null)
                return;
            this.mediaElementHolder.Children.Add(mediaElement);
            // From here the code uses MediaElement.Current, not the returned value.
            this.MediaElement.Current.Visibility = Visibility.Visible;

            // Binding to the Videos collection with path SelectedItem makes the element's
            // DataContext follow whichever video is selected.
            if (AvsProject.CurrentProject != null && AvsProject.CurrentProject.Videos != null)
                this.MediaElement.Current
                    .SetBinding(UserControl.DataContextProperty, new Binding("SelectedItem")
                    {
                        Source = AvsProject.CurrentProject.Videos
                    });

            this.MarkingControl.SetBinding(Controls.MarkingControl.MarkingControl.MediaElementProperty, new Binding()
            {
                Source = MediaElement.Current
            });


            ApiHelper.Initialize(this.MediaElement.Current);
        }
        public void CloseVideo()
        {
            if (MediaElement.Current != null)
            {
                MediaElement.Current.Source = null;
            }
        }

		#region Private Methods

        /// <summary>
        /// Rebinds only when an element exists; with no current project the old binding stays in
        /// place.
        /// </summary>
        void AvsProjectCurrentProjectChanged(object sender, EventArgs e)
        {
            if (AvsProject.CurrentProject != null && MediaElement.Current != null)
                this.MediaElement.Current
                    .SetBinding(UserControl.DataContextProperty, new Binding("SelectedItem")
                    {
                        Source = AvsProject.CurrentProject.Videos
                    });
        }

		public void ToolBarControlVideoVideoPlay(object sender, EventArgs e)
		{
			if (MediaElement.Current == null)
				return;
			
            MediaElement.Current.Play();
		}

		public void ToolBarControlVideoVideoPause(object sender, EventArgs e)
		{
			if (MediaElement.Current == null)
				return;

			MediaElement.Current.Pause();
		}

		/// <summary>
		/// Requires DataContext to be an AvsProject with a selected video. Frames never go past
		/// DurationFrames. With a non-empty range, stepping stops before End, which the range excludes;
		/// for example, with range 10 to 20, frame 19 stays at 19.
		/// </summary>
		public void ToolBarControlVideoVideoNextFrame(object sender, EventArgs e)
		{
			// Throws InvalidCastException if DataContext is not an AvsProject.
			AvsProject project = (AvsProject)DataContext;
            if (project.Videos.SelectedItem.CurrentVideoFrame >= project.Videos.SelectedItem.DurationFrames) return;
			UInt32Range range = project.Videos.SelectedItem.SelectedRange;
            if (range.Length > 0)
            {
                if (project.Videos.SelectedItem.CurrentVideoFrame + 1 < project.Videos.SelectedItem.SelectedRange.End)
                    project.Videos.SelectedItem.CurrentVideoFrame++;
            }
            else
            {
                project.Videos.SelectedItem.CurrentVideoFrame++;
            }
		}
		/// <summary>
		/// Stops at frame 0, and inside a non-empty range stops at Start, which the range includes;
		/// with range 10 to 20, frame 11 goes to 10 and frame 10 stays. A frame below Start also
		/// stays put.
		/// </summary>
		public void ToolBarControlVideoVideoPrevFrame(object sender, EventArgs e)
		{
			AvsProject project = (AvsProject)DataContext;
            if (project.Videos.SelectedItem.CurrentVideoFrame <= 0) return;
            UInt32Range range = project.Videos.SelectedItem.SelectedRange;
            if (range.Length > 0)
            {
                if (project.Videos.SelectedItem.CurrentVideoFrame >
                    project.Videos.SelectedItem.SelectedRange.Start)
                    project.Videos.SelectedItem.CurrentVideoFrame--;
            }
            else
            {
                project.Videos.SelectedItem.CurrentVideoFrame--;
            }
		}

		#endregion Private Methods

		#region Public  Metods
        public System.Windows.Media.Imaging.WriteableBitmap GetImage(int width, int height)
        {
            if (MediaElement.Current == null)
                return null;
            return MediaElement.Current.GetImage(width, height);
        }
        /// <summary>
        /// Captures at the native size; VideoWidth and VideoHeight are cast to int, dropping any
        /// fraction.
        /// </summary>
        public System.Windows.Media.Imaging.WriteableBitmap GetImage()
        {
            if (MediaElement.Current == null)
                return null;
            return MediaElement.Current.GetImage((int)MediaElement.Current.VideoWidth, (int)MediaElement.Current.VideoHeight);
        }
		public void HideCursorImage()
		{
			this.MarkingControl.HideCursorImage();
		}
		public void ShowCursorImage()
		{
			this.MarkingControl.ShowCursorImage();
		}
        /// <summary>
        /// Only a ShapeToolBase tool has an eraser mode; with any other tool or none, this and
        /// SetDrawMarkup change nothing.
        /// </summary>
        public void SetEraserMarkup()
        {
            if (this.MarkingControl.CurrentMarkupTool != null
                && this.MarkingControl.CurrentMarkupTool is ShapeToolBase)
            (this.MarkingControl.CurrentMarkupTool as ShapeToolBase).IsEraser = true;
        }
        public void SetDrawMarkup()
        {
            if (this.MarkingControl.CurrentMarkupTool != null
                && this.MarkingControl.CurrentMarkupTool is ShapeToolBase)
            (this.MarkingControl.CurrentMarkupTool as ShapeToolBase).IsEraser = false;
        }
        public void Update()
        {
            if (MediaElement.Current == null)
                return;
            MediaElement.Current.UpdatePosition(0);
        }
		#endregion Public Metods
	}
}
