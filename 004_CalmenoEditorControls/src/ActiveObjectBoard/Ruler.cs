using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.ActiveObjectBoard
{
    /// <summary>
    /// Frame ruler of the board: maps a position in the visible part of the timeline to a frame
    /// and back, and draws a RulerStep every few frames. A drag over the ruler selects the frames
    /// it passes (SelectedRange, shown as a band); a click clears the selection.
    /// </summary>
    public class Ruler : Canvas
    {
        /// <summary>
        /// Smallest width of one labelled step, in pixels.
        /// </summary>
        private const double MinStepWidth = 60;

        private double _fontSize = 9;
        private FontFamily _fontFamily = new FontFamily("Segoe UI");

        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        public FontFamily FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }

        /// <summary>
        /// Width of one frame in pixels.
        /// </summary>
        public double FrameWidth
        {
            get { return (double)GetValue(FrameWidthProperty); }
            set { SetValue(FrameWidthProperty, value); }
        }

        public static readonly DependencyProperty FrameWidthProperty = DependencyProperty.Register("FrameWidth",
            typeof(double), typeof(Ruler), new PropertyMetadata(1.0, RulerPropertyChanged));

        /// <summary>
        /// Pixels of the timeline scrolled out on the left.
        /// </summary>
        public double ScrollValue
        {
            get { return (double)GetValue(ScrollValueProperty); }
            set { SetValue(ScrollValueProperty, value); }
        }

        public static readonly DependencyProperty ScrollValueProperty = DependencyProperty.Register("ScrollValue",
            typeof(double), typeof(Ruler), new PropertyMetadata(0.0, RulerPropertyChanged));

        /// <summary>
        /// Width of the whole timeline: frame count times FrameWidth.
        /// </summary>
        public double VirtualWidth
        {
            get { return (double)GetValue(VirtualWidthProperty); }
            set { SetValue(VirtualWidthProperty, value); }
        }

        public static readonly DependencyProperty VirtualWidthProperty = DependencyProperty.Register("VirtualWidth",
            typeof(double), typeof(Ruler), new PropertyMetadata(0.0, RulerPropertyChanged));

        /// <summary>
        /// Selected frames; End is the first frame after them. The board binds it to the selected
        /// video's SelectedRange.
        /// </summary>
        public UInt32Range SelectedRange
        {
            get { return (UInt32Range)GetValue(SelectedRangeProperty); }
            set { SetValue(SelectedRangeProperty, value); }
        }

        public static readonly DependencyProperty SelectedRangeProperty = DependencyProperty.Register("SelectedRange",
            typeof(UInt32Range), typeof(Ruler), new PropertyMetadata(default(UInt32Range), RulerPropertyChanged));

        /// <summary>
        /// Position where the mouse was pressed, from the visible left edge.
        /// </summary>
        private double _pressPosition;

        public Ruler()
        {
            ClipToBounds = true;
            Background = Brushes.Transparent;
            SizeChanged += (sender, e) => UpdateRuler();
            MouseLeftButtonDown += Ruler_MouseLeftButtonDown;
            MouseMove += Ruler_MouseMove;
            MouseLeftButtonUp += (sender, e) => ReleaseMouseCapture();
        }

        private void Ruler_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press clears the selection; a drag from here selects again.
            _pressPosition = e.GetPosition(this).X;
            SelectedRange = default(UInt32Range);
            CaptureMouse();
        }

        private void Ruler_MouseMove(object sender, MouseEventArgs e)
        {
            double position = e.GetPosition(this).X;
            if (!IsMouseCaptured || Math.Abs(position - _pressPosition) < SystemParameters.MinimumHorizontalDragDistance)
                return;

            // The frames from the pressed one to the one under the mouse, both included, within
            // the video.
            uint frames = (uint)Math.Round(VirtualWidth / FrameWidth);
            uint first = Math.Min(GetFrameNumber(_pressPosition), GetFrameNumber(position));
            uint last = Math.Max(GetFrameNumber(_pressPosition), GetFrameNumber(position));
            SelectedRange = new UInt32Range(Math.Min(first, frames), Math.Min(last + 1, frames));
        }

        /// <summary>
        /// Frame under a position measured from the visible left edge; positions left of frame 0
        /// give 0.
        /// </summary>
        public uint GetFrameNumber(double position)
        {
            double frame = (position + ScrollValue) / FrameWidth;
            if (frame <= 0)
                return 0;
            return (uint)frame;
        }

        /// <summary>
        /// Position of a frame's left edge, measured from the visible left edge.
        /// </summary>
        public double GetFramePosition(uint frame)
        {
            return frame * FrameWidth - ScrollValue;
        }

        private static void RulerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Ruler)d).UpdateRuler();
        }

        private void UpdateRuler()
        {
            Children.Clear();
            if (FrameWidth <= 0 || ActualWidth <= 0)
                return;

            if (SelectedRange.Length > 0)
            {
                Rectangle band = new Rectangle { Fill = SystemColors.HighlightBrush, Opacity = 0.3 };
                band.Width = SelectedRange.Length * FrameWidth;
                band.Height = ActualHeight;
                SetLeft(band, GetFramePosition(SelectedRange.Start));
                Children.Add(band);
            }

            // Frames per step: 10, 20, 50, 100, 200, ... so that a step is at least MinStepWidth wide.
            uint stepFrames = 10;
            uint[] factors = { 2, 5, 10 };
            uint decade = 10;
            for (int i = 0; stepFrames * FrameWidth < MinStepWidth; i = (i + 1) % 3)
            {
                stepFrames = decade * factors[i];
                if (i == 2)
                    decade *= 10;
            }

            uint frame = GetFrameNumber(0) / stepFrames * stepFrames;
            while (GetFramePosition(frame) < ActualWidth && frame * FrameWidth < VirtualWidth)
            {
                RulerStep step = new RulerStep(this);
                step.ValueText = frame.ToString();
                step.Width = stepFrames * FrameWidth;
                step.Height = ActualHeight;
                SetLeft(step, GetFramePosition(frame));
                Children.Add(step);
                frame += stepFrames;
            }
        }
    }
}
