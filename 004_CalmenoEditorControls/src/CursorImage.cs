/*
 * Draws a picture of the current editing tool on a transparent Canvas that ignores hit testing, so
 * it can lie over other content without taking mouse input. The image and its offset are chosen
 * only when the Loaded event fires, so CursorType has to be set before the control is loaded. The
 * offset is one TranslateTransform, set as the image's RenderTransform, that shifts the picture
 * relative to the canvas origin. Hide and Show only change the image's opacity and leave the
 * canvas in place.
 */
#region Usings


using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Log;
using CursorType = Calmeno.Api.CursorType;
#endregion

namespace Calmeno.Editor.Controls
{
    /// <summary>
    /// Because InkCanvas does not allow full cursor changing we will use a custom renderer for the cursor
    /// </summary>
    class CursorImage : Canvas
    {
        #region Properties
        /// <summary>
        /// Read only in the Loaded handler, so setting it after loading has no effect until Loaded
        /// fires again.
        /// </summary>
        public CursorType CursorType { get; set; }

        /// <summary>
        /// Reads and writes the X shift of the shared transform. A value set before loading is
        /// overwritten for every listed cursor type except Pen, which sets only Y.
        /// </summary>
        public double ImageOffsetX { get { return _imageOffset.X; } set { _imageOffset.X = value; } }
        /// <summary>
        /// Every case of the switch assigns Y, so a value set here before loading survives only for
        /// a CursorType the switch does not list.
        /// </summary>
        public double ImageOffsetY { get { return _imageOffset.Y; } set { _imageOffset.Y = value; } }
        #endregion

        public CursorImage()
        {
            // The transform and image are created here, not on load, so the offset properties can
            // be read or set before the control is loaded.
            _imageOffset = new TranslateTransform();
            _image = new Image();

            // Setup waits for Loaded so that a CursorType set after construction, from XAML or by
            // the caller, is already known.
            Loaded += CursorImage_Loaded;
        }
        #region TranslateTransform

        /// <summary>
        /// Negative values move the image up and to the left. For example, Pen's Y of -27 draws the
        /// image 27 units above the canvas origin.
        /// </summary>
        private TranslateTransform _imageOffset;
        private Image _image;
        #endregion

        #region Events
        void CursorImage_Loaded(object sender, RoutedEventArgs e)
        {
            // Each case loads a PNG resource from the Calmeno.Editor.Controls assembly and sets
            // the shift that places that picture against the origin. A CursorType with no case
            // leaves the image source and the offset unchanged.
            switch (CursorType)
            {
                // Only Y is set here, so X keeps its previous value: 0 from a fresh transform, or
                // whatever ImageOffsetX was given.
                case CursorType.Pen:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Pen.png","Calmeno.Editor.Controls"));
                    _imageOffset.Y = -27;
                    break;

                case CursorType.Eraser:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Eraser.png","Calmeno.Editor.Controls"));
                    _imageOffset.X = -5;
                    _imageOffset.Y = -27;
                    break;

                case CursorType.Rectangle:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Rectangle.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -10;
                    _imageOffset.Y = -13;
                    break;

                case CursorType.Ellipse:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Ellipse.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -10;
                    _imageOffset.Y = -13;
                    break;

                case CursorType.Polyline:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Polyline.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -10;
                    _imageOffset.Y = -13;
                    break;

                case CursorType.Fill:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Fill.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -21;
                    _imageOffset.Y = -21;
                    break;

                case CursorType.EditRect:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/SelectionRect.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -10;
                    _imageOffset.Y = -13;
                    break;

                case CursorType.Marking:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/MarkingRect.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -10;
                    _imageOffset.Y = -13;
                    break;
                // Marker and EraserMarker reset both axes to 0, so their images are drawn with the
                // top-left corner at the origin.
                case CursorType.Marker:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Marker.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = 0;
                    _imageOffset.Y = 0;
                    break;

                case CursorType.EraserMarker:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/MarkerEraser.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = 0;
                    _imageOffset.Y = 0;
                    break;

                // SizeAll and the four resize directions share the shift -16,-16, so they all sit
                // the same way around the origin.
                case CursorType.SizeAll:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/SizeAll.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -16;
                    _imageOffset.Y = -16;
                    break;

                case CursorType.SizeNESW:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NESW.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -16;
                    _imageOffset.Y = -16;
                    break;

                case CursorType.SizeNWSE:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NWSE.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -16;
                    _imageOffset.Y = -16;
                    break;

                case CursorType.SizeNS:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NS.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -16;
                    _imageOffset.Y = -16;
                    break;

                case CursorType.SizeEW:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/EW.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -16;
                    _imageOffset.Y = -16;
                    break;

                case CursorType.HandArrow:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/HandArrow.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -12;
                    _imageOffset.Y = -1;
                    break;

                case CursorType.HandMove:
                    _image.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/HandMove.png", "Calmeno.Editor.Controls"));
                    _imageOffset.X = -12;
                    _imageOffset.Y = -7;
                    break;
            }

            // Assign hittest here
            _image.IsHitTestVisible = false;
            // Both the image and the canvas are left out of hit testing, so mouse input passes
            // through to the elements beneath the cursor picture.
            this.IsHitTestVisible = false;

            // The transform is assigned again on each load, so later changes to the offset
            // properties move the image straight away.
            _image.RenderTransform = _imageOffset;
            // Loaded can fire again when the control is re-attached to the tree. Adding an element
            // that already has a parent throws, hence this guard.
            if (!this.Children.Contains(_image))
                this.Children.Add(_image);
            Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);

        }
        #endregion

        #region Methods
        /// <summary>
        /// Only fades the image out. The canvas and image stay in the tree, so Show brings the
        /// picture back without reloading it.
        /// </summary>
        public void Hide()
        {
            _image.Opacity = 0;
        }

        public void Show()
        {
            _image.Opacity = 1;
        }
        #endregion
    }
}
