/*
 * Draws a ripple marker centred on the control's own origin. Three dots, green, red and blue, grow
 * from 2 to 20 units wide while fading out. They start half a second apart and repeat forever. The
 * animations begin in the constructor, so the marker pulses from the moment it is created.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows;

namespace Calmeno.Player
{
    public class VisualMarker : ContentControl
    {
        private Canvas _layoutRoot;

        public VisualMarker()
        {
            _layoutRoot = new Canvas();
            this.Content = _layoutRoot;

            AnimateCircle(TimeSpan.Zero, Colors.Green);
            AnimateCircle(TimeSpan.FromSeconds(0.5), Colors.Red);
            AnimateCircle(TimeSpan.FromSeconds(1), Colors.Blue);
        }

        private void AnimateCircle(TimeSpan beginTime, Color color)
        {
            var ellipse = new Ellipse()
            {
                Width = 2,
                Height = 2,
                Fill = new SolidColorBrush(color),
                Opacity = 1,
                IsHitTestVisible = false
            };
            // An offset of -1 centres the 2-unit dot on the origin. The animated offset of -10
            // keeps the 20-unit circle centred too.
            Canvas.SetLeft(ellipse, -1);
            Canvas.SetTop(ellipse, -1);
            _layoutRoot.Children.Add(ellipse);

            // Each cycle lasts 1.5 s. With starts at 0, 0.5 and 1 s, the three rings stay evenly
            // spaced.
            var storyboard = new Storyboard()
            {
                BeginTime = beginTime,
                Duration = new Duration(TimeSpan.FromSeconds(1.5)),
                RepeatBehavior = RepeatBehavior.Forever
            };
            Storyboard.SetTarget(storyboard, ellipse);
            storyboard.Children.Add(CreateDoubleAnimation(20, "Width"));
            storyboard.Children.Add(CreateDoubleAnimation(20, "Height"));
            storyboard.Children.Add(CreateDoubleAnimation(-10, "(Canvas.Top)"));
            storyboard.Children.Add(CreateDoubleAnimation(-10, "(Canvas.Left)"));
            storyboard.Children.Add(CreateDoubleAnimation(0, "Opacity"));
            storyboard.Begin();
        }

        private static DoubleAnimation CreateDoubleAnimation(double to, string targetProperty)
        {
            // With no From, each animation starts at the property's current value. With no
            // Duration, it runs one second, so a ring stays invisible for the last half second of
            // each cycle.
            var animation = new DoubleAnimation() { To = to };
            Storyboard.SetTargetProperty(animation, new PropertyPath(targetProperty));
            return animation;
        }
    }
}
