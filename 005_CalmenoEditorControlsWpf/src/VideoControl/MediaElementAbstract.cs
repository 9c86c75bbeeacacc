/*
 * Defines an abstract WPF content control that holds video metadata and playback state, and leaves
 * playing, pausing, stopping, seeking and frame capture to subclasses. Temporary positioning lets
 * a caller pause, preview other frames through UpdatePosition, and then return to CurrentFrame, so
 * calls go Begin, Set, End. It also converts between frames and milliseconds using FrameRate, and
 * writes a description for the project's selected video.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.Wpf.VideoControl
{
	public abstract class MediaElementAbstract : ContentControl, Api.IMediaElementWrapper 
	{
		public virtual UInt32 VideoHeight {get;set;}
		
		public virtual UInt32 VideoWidth {get;set;}

		public virtual TimeSpan Duration {get;set;}
		
		public virtual double FrameRate {get;set;}
		
		public virtual double SpeedRatio { get; set; }
		
		public virtual Uri Source {get;set;}

		public virtual UInt32 CurrentFrame { get; set; }

		public virtual UInt32Range SelectedRange {get;set;}
		
		public virtual VideoState CurrentState {get;set;}
		
		public virtual bool IsMuted {get;set;}
		
		public bool IsTempPositionBegins { get; internal set; }
		
		public virtual event EventHandler EndLoad;
		
		public virtual event EventHandler BeginLoad;
		
		#region methods
		public abstract void Play();
		
		public abstract void Pause();
		
		public abstract void Stop();

		public abstract void UpdatePosition (UInt32 currentFrame);

		public abstract WriteableBitmap GetImage (int width, int height);

		/// <summary>
		/// Pauses playback and raises the flag, leaving CurrentFrame untouched so that
		/// EndTempPosition can return to it.
		/// </summary>
		public virtual void BeginTempPosition()
		{
			IsTempPositionBegins = true;
			Pause ();
		}
		
		/// <summary>
		/// Only calls UpdatePosition; this method itself doesn't store the position in
		/// CurrentFrame.
		/// </summary>
		public virtual void SetTempPosition (UInt32 position)
		{
			UpdatePosition (position);
		}
		
		public virtual void EndTempPosition()
		{
			IsTempPositionBegins = false;
			// Seeks back to CurrentFrame, undoing any preview seek, but doesn't resume playback.
			UpdatePosition (CurrentFrame);
		}

		public virtual void SetDescription()
		{
			// Uses the project's selected video, not this control's own properties.
			VideoFile curVideo = AvsProject.CurrentProject.Videos.SelectedItem;

			curVideo.Description = string.Format (global::Calmeno.Editor.Controls.Wpf.Resources.LocalizedStrings.VideoElement_FramesNumber + ": " + curVideo.DurationFrames + "\n" +
			                                       global::Calmeno.Editor.Controls.Wpf.Resources.LocalizedStrings.VideoElement_FramesPerSecond + ": " + curVideo.FrameRate + "\n" +
			                                       global::Calmeno.Editor.Controls.Wpf.Resources.LocalizedStrings.VideoElement_Definition + ": " + curVideo.VideoWidth + "x" + curVideo.VideoHeight + "\n" +
			                                       global::Calmeno.Editor.Controls.Wpf.Resources.LocalizedStrings.VideoElement_GridSize + ": " + curVideo.GridSizeX + "x" + curVideo.GridSizeY + "\n");
		}
		
		public double ConvertToTime (double currFrame)
		{
			// Example: frame 50 at 25 fps gives 50 * 1000 / 25 = 2000 ms.
			return currFrame * 1000 / FrameRate;
		}
		
		public UInt32 ConvertToFrame (double currTime)
		{
			// The cast truncates, so 1999 ms at 25 fps gives 49.975, which becomes frame 49.
			return (UInt32) (currTime * FrameRate / 1000);
		}
		
		public virtual void OnEndLoad (object sender,EventArgs args)
		{
			// Forwards the caller's sender rather than this control.
			if (EndLoad != null)
				EndLoad (sender, args);
		}

		public virtual void OnBeginLoad (object sender,EventArgs args)
		{
			if (BeginLoad != null)
				BeginLoad (sender, args);
		}
		#endregion
	}
}
