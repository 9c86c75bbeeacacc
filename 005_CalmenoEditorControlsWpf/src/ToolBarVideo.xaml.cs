/*
 * Video toolbar code-behind that turns clicks into events for its host: play, pause, frame steps,
 * the sound toggle, showing the player, and markup speed. Speed is picked from a fixed table by an
 * index held between the table's ends. Two converters map VideoState to the visibility of the play
 * and pause buttons, so exactly one of them shows when the state is Stopped, Playing or Paused.
 * Two validation rules set a bound before the base rule checks the value.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Markup;
using Calmeno.Api;
using Calmeno.Editor.ViewModel;

#endregion

namespace Calmeno.Editor.Controls.Wpf {
	/// <summary>
	/// Interaction logic for ToolBarVideo.xaml
	/// </summary>

	public partial class ToolBarVideo : UserControl {

		public event EventHandler VideoPlay;

		public event EventHandler VideoPause;

		public event EventHandler VideoPrevFrame;

		public event EventHandler VideoNextFrame;

		public event EventHandler VideoSoundOff;

		public event EventHandler VideoSoundOn;

		public event EventHandler<EventArgs<double>> VideoSpeed;

		public event EventHandler ShowPlayer;

		/// <summary>
		/// Speeds run from slowest to fastest; the starting index 3 selects 1.
		/// </summary>
		private readonly double[] _markupSpeeds = { 0.07, 0.2, 0.5, 1, 2, 3, 4, 5, 6 };

		private int _index = 3;

		public ToolBarVideo() {
			InitializeComponent();
		}

		private void ButtonPlay_Click(object sender, RoutedEventArgs e) {
			if (VideoPlay != null)
				VideoPlay(this, EventArgs.Empty);
		}

		private void ButtonPause_Click(object sender, RoutedEventArgs e) {
			if (VideoPause != null)
				VideoPause(this, EventArgs.Empty);
		}

		private void ButtonStop_Click(object sender, RoutedEventArgs e) {

		}

		private void ButtonPrev_Click(object sender, RoutedEventArgs e) {
			if (VideoPrevFrame != null)
				VideoPrevFrame(this, EventArgs.Empty);
		}

		private void ButtonNext_Click(object sender, RoutedEventArgs e) {
			if (VideoNextFrame != null)
				VideoNextFrame(this, EventArgs.Empty);
		}

		private void ButtonSpeedPlus_Click(object sender, RoutedEventArgs e) {

			// The index stops at the last entry, 6. The text and the event are still updated when
			// the index is already there, so a click at the top sends 6 again.
			if (_index < _markupSpeeds.Count() - 1)
				_index++;
			
			// Invariant culture keeps a dot as the decimal separator, as in 0.07, whatever the
			// user's locale.
			TextBoxMarkupSpeed.Text = _markupSpeeds[_index].ToString(System.Globalization.CultureInfo.InvariantCulture);

			if (VideoSpeed != null)
				VideoSpeed(this, new EventArgs<double>(_markupSpeeds[_index]));
		}

		private void ButtonSpeedMinus_Click(object sender, RoutedEventArgs e) {

			// The index stops at the first entry, 0.07; like the plus button, this raises
			// VideoSpeed even when the index did not move.
			if (_index > 0)
				_index--;

			TextBoxMarkupSpeed.Text = _markupSpeeds[_index].ToString(System.Globalization.CultureInfo.InvariantCulture);

			if (VideoSpeed != null)
				VideoSpeed(this, new EventArgs<double>(_markupSpeeds[_index]));
		}

		/// <summary>
		/// Checked means sound off, and unchecked means sound on.
		/// </summary>
		private void SoundOnOff_Checked(object sender, RoutedEventArgs e) {
			if (VideoSoundOff != null)
				VideoSoundOff(this, EventArgs.Empty);
		}

		private void SoundOnOff_Unchecked(object sender, RoutedEventArgs e) {
			if (VideoSoundOn != null)
				VideoSoundOn(this, EventArgs.Empty);
		}

		private void ButtonPlayer_Click(object sender, RoutedEventArgs e) {

			// Unlike the other events, the sender passed on is the clicked element, not the
			// toolbar.
			if (ShowPlayer != null)
				ShowPlayer(sender, EventArgs.Empty);
		}
	}

	/// <summary>
	/// конвертер из типа VideoState в видимость для play button
	/// </summary>
	public class MediaStateToVisiblePlayConverter : IValueConverter {

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// The cast throws if the bound value is not a VideoState; any state not listed keeps
			// the default Visible.
			VideoState mediaState = (VideoState)value;
			Visibility result = Visibility.Visible;
			switch (mediaState) {
				case VideoState.Stopped:
					result = Visibility.Visible;
					break;
				case VideoState.Playing:
					result = Visibility.Collapsed;
					break;
				case VideoState.Paused:
					result = Visibility.Visible;
					break;
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Binding back from visibility is not supported and throws.
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// конвертер из типа VideoState в видимость для pause button
	/// </summary>
	public class MediaStateToVisiblePauseConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Gives the opposite of the play converter for the three listed states; any other
			// state leaves the pause button Visible.
			VideoState mediaState = (VideoState)value;
			Visibility result = Visibility.Visible;
			switch (mediaState) {
				case VideoState.Stopped:
					result = Visibility.Collapsed;
					break;
				case VideoState.Playing:
					result = Visibility.Visible;
					break;
				case VideoState.Paused:
					result = Visibility.Collapsed;
					break;

			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

	public class RuleCurrentVideoFrame : RuleBase {
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
			// Max is read from the selected video's frame count on every call, so the limit
			// follows the current selection; a null project, video list or selected item makes
			// this throw.
			Max = (uint)AvsProject.CurrentProject.Videos.SelectedItem.DurationFrames;
			return base.Validate(value, cultureInfo);
		}
	}

	public class RuleCellSize : RuleBase {
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
			// Cell sizes below 2 fail validation; any other limit comes from the base rule.
			Min = 2;
			return base.Validate(value, cultureInfo);
		}
	}
}
