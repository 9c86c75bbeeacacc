/*
 * Wraps a WPF Path whose position comes from its own TranslateTransform, and sets the Path's Tag
 * to the wrapper so code holding only the Path can get back to it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calmeno.Editor.Controls.MarkingControl
{
    public class PathWrapper
    {
        private readonly TranslateTransform _location;

        public Path Path { get;private set; }

        public Point Location
        {
            // Reads and writes the transform's offsets, so it moves the rendered path without
            // changing its geometry.
            get { return new Point(_location.X, _location.Y); }
            set
            {
                _location.X = value.X;
                _location.Y = value.Y;
            }
        }

        public PathWrapper()
        {
            Path = new Path();
            _location = new TranslateTransform();
            Path.RenderTransform = _location;
            Path.Opacity = 0.5;
            Path.Tag = this;
        }
    }
}
