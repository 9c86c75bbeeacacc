/*
 * A Grid that hosts a presenter control as a handle tagged with its GrabType. Its RenderTransform
 * chains a centering offset, reset on each size change to minus half the width and height, with
 * the Location translation. Location therefore places the handle's center relative to its layout
 * origin. Example: a 10×10 handle at Location (50, 20) has its top-left corner at (45, 15).
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public class Pivot : Grid
    {
        public GrabType GrabType { get; private set; }

        public Point Location
        {
            get
            {
                return new Point(_location.X, _location.Y);
            }
            set
            {
                _location.X = value.X;
                _location.Y = value.Y;
            }
        }

        public Control Presenter { get; private set; }

        TranslateTransform _centerOffset;  //central point of a control
        TranslateTransform _location;      //location in the object from _centerOffset

        public Pivot(GrabType grabType, Control pivotPresenter)
        {
            GrabType = grabType;
            Presenter = pivotPresenter;
            Children.Add(Presenter);
            _centerOffset = new TranslateTransform();
            _location = new TranslateTransform();

            var transform = new TransformGroup();
            transform.Children.Add(_centerOffset);
            transform.Children.Add(_location);

            RenderTransform = transform;

            SizeChanged += PivotSizeChanged;
        }

        private void PivotSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _centerOffset.X = -e.NewSize.Width / 2;
            _centerOffset.Y = -e.NewSize.Height / 2;
        }
    }
}
