using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calmeno.Player
{
    /// <summary>
    /// Applies Transform to its content as a layout transform, so the layout measures the
    /// transformed size (a scroll viewer around it scrolls the scaled content).
    /// </summary>
    public class LayoutTransformControl : ContentControl
    {
        public static readonly DependencyProperty TransformProperty =
            DependencyProperty.Register("Transform", typeof(Transform), typeof(LayoutTransformControl), new PropertyMetadata(null, TransformPropertyChanged));

        public Transform Transform
        {
            get { return (Transform)GetValue(TransformProperty); }
            set { SetValue(TransformProperty, value); }
        }

        private static void TransformPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FrameworkElement)d).LayoutTransform = (Transform)e.NewValue;
        }

        /// <summary>
        /// Measures again after the transform's values changed.
        /// </summary>
        public void TransformUpdated()
        {
            InvalidateMeasure();
        }
    }
}
