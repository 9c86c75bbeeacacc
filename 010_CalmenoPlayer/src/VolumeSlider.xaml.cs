/*
 * A volume bar with a mute toggle. Volume is a dependency property; clicks and drags on the bar
 * set it from the pointer's horizontal position, and every change redraws the filled rectangle.
 * The toggle is checked while sound is on: unchecking stores the current volume and sets 0, and
 * checking restores it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calmeno.Player
{
    public partial class VolumeSlider : UserControl
    {
        #region Public properties and fields

        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof(double), typeof(VolumeSlider), new PropertyMetadata(0.0, VolumePropertyChanged));

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        #endregion

        #region Private properties and fields

        /// <summary>
        /// Holds the volume to restore on unmute. VolumePropertyChanged keeps it up to date while
        /// the toggle is checked.
        /// </summary>
        private double _muteVolume;
        private bool _isMouseCaptured;

        #endregion

        public VolumeSlider()
        {
            InitializeComponent();

            this.BorderSlider.SizeChanged += this.BorderSlider_SizeChanged;
        }

        private void BorderSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateSlider(this.Volume);
        }

        private static void VolumePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VolumeSlider slider = (VolumeSlider)d;

            if (slider.ButtonVolume.IsChecked == true)
                slider._muteVolume = slider.Volume;

            slider.UpdateSlider((double)e.NewValue);
        }

        /// <summary>
        /// Only the drawn width is clamped to 0..1, not the Volume value itself. Dragging past an
        /// end while the mouse is captured can therefore store values below 0 or above 1.
        /// </summary>
        private void UpdateSlider(double volume)
        {
            if (volume < 0.0)
                volume = 0.0;

            if (volume > 1.0)
                volume = 1.0;

            RectangleValuePresenter.Width = BorderSlider.ActualWidth * volume;
        }

        private void BorderSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If the toggle was unchecked, checking it first restores the saved volume through
            // ButtonVolume_Checked. The next lines then override that with the clicked position;
            // for example, x = 50 on a 200-wide bar gives 0.25.
            ButtonVolume.IsChecked = true; //Unmute
            _isMouseCaptured = true;

            Point position = e.GetPosition(BorderSlider);
            Volume = position.X / BorderSlider.ActualWidth;

            BorderSlider.CaptureMouse();
        }

        private void BorderSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseCaptured)
            {
                Point position = e.GetPosition(BorderSlider);
                Volume = position.X / BorderSlider.ActualWidth;
            }
        }

        private void BorderSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseCaptured = false;
            BorderSlider.ReleaseMouseCapture();
        }

        private void ButtonVolume_Checked(object sender, RoutedEventArgs e)
        {
            Volume = _muteVolume;
        }

        private void ButtonVolume_Unchecked(object sender, RoutedEventArgs e)
        {
            _muteVolume = Volume;
            Volume = 0;
        }
    }
}
