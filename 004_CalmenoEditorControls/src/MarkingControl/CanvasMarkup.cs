/*
 * Draws an active-object markup over a video as a grid of cells, one bitmap pixel per cell, and
 * lets a click on a cell select the object stored in it. The grid size is the bound natural video
 * size divided by the cell size. NaturalVideoSizeChanged resizes the MarkupMatrix, reallocates the
 * pixel buffer and bitmap, decodes the marking control's current map list and redraws. UpdateSize
 * scales the cell-sized canvas up to the media element's size. Map, frame and selection events
 * from the MarkingControl each end in DrawMarkup, which recolors every cell from the matrix.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;

namespace Calmeno.Editor.Controls.MarkingControl
{
    public class CanvasMarkup : Canvas
    {
        #region Private input fields

        #region DependencyProperties
        /// <summary>
        /// All three properties share one callback, so changing the width, the height or the cell
        /// size rebuilds the grid.
        /// </summary>
        public static readonly DependencyProperty NaturalVideoWidthProperty = DependencyProperty.Register("NaturalVideoWidth", typeof(uint), typeof(CanvasMarkup), new PropertyMetadata((uint)0, new PropertyChangedCallback(NaturalVideoSizeChanged)));
        public static readonly DependencyProperty NaturalVideoHeightProperty = DependencyProperty.Register("NaturalVideoHeight", typeof(uint), typeof(CanvasMarkup), new PropertyMetadata((uint)0, new PropertyChangedCallback(NaturalVideoSizeChanged)));
        public static readonly DependencyProperty CellSizeProperty = DependencyProperty.Register("CellSize", typeof(int), typeof(CanvasMarkup), new PropertyMetadata(0, new PropertyChangedCallback(NaturalVideoSizeChanged)));
        #endregion

        /// <summary>
        /// Used as the RenderTransform, so layout and mouse coordinates stay in cells while the
        /// canvas is drawn at the media element's size.
        /// </summary>
        private ScaleTransform _scaleTransform;

        private double _mediaElementWidth;
        private double _mediaElementHeight;
        /// <summary>
        /// Cell-boundary lines in cell units, rebuilt on each size change.
        /// </summary>
        private GeometryGroup _geometryGroupSnapToPixels;
        private MarkupMatrix _matrix;

        private bool _showPixelGrid;

        /// <summary>
        /// One pixel per cell, matrix width by height; replaced on each size change together with
        /// _pixelsMarkup, whose row-major index is x + y * width.
        /// </summary>
        private WriteableBitmap _bitmapMarkup;
        private PixelateEffect _pixelateEffect;
        private ImageBrush _brushMarkup;
        private Canvas _canvasMarkup;
        private int[] _pixelsMarkup;
        private RectangleGeometry _clipRect;
        private MarkingControl _markingControl;
        #endregion

        public uint NaturalVideoWidth
        {
            get { return (uint)GetValue(NaturalVideoWidthProperty); }
            set { SetValue(NaturalVideoWidthProperty, value); }
        }

        public uint NaturalVideoHeight
        {
            get { return (uint)GetValue(NaturalVideoHeightProperty); }
            set { SetValue(NaturalVideoHeightProperty, value); }
        }

        public int CellSize
        {
            get { return (int)GetValue(CellSizeProperty); }
            set { SetValue(CellSizeProperty, value); }
        }

        #region Public input=>output fields
        public double MediaElementWidth
        {
            get { return _mediaElementWidth; }
            set { _mediaElementWidth = value; UpdateSize(); }
        }

        public double MediaElementHeight
        {
            get { return _mediaElementHeight; }
            set { _mediaElementHeight = value; UpdateSize(); }
        }

        public bool ShowPixelGrid
        {
            get { return _showPixelGrid; }
            set { _showPixelGrid = value; UpdateSize(); }
        }

        public MarkupMatrix Matrix { get { return _matrix; } }
        #endregion

        #region Public Output fields

        /// <summary>
        /// Inverse of the horizontal scale, e.g. a ScaleX of 8 gives 0.125.
        /// </summary>
        internal double InvertScale { get { return (1 / _scaleTransform.ScaleX); } }
        #endregion

        #region Construction
        /// <summary>
        /// The transparent Background makes the whole canvas hit-testable for the click handler.
        /// The inner canvas shows the markup bitmap through the pixelate effect at 0.4 opacity,
        /// with nearest-neighbour scaling so each cell stays a sharp square. The bindings resolve
        /// against the DataContext's selected video.
        /// </summary>
        public CanvasMarkup(MarkingControl markingControl)
        {
            _markingControl = markingControl;
            _markingControl.CurrentObjectMapListChanged += CurrentObjectMapListChanged;
            _markingControl.FramesCollectionChanged += FramesCollectionChanged;
            _markingControl.SelectedActiveObjectChanged += SelectedActiveObjectChanged;

            _scaleTransform = new ScaleTransform();
            RenderTransform = _scaleTransform;

            _clipRect = new RectangleGeometry();
            _clipRect.Rect = new Rect();
            Clip = _clipRect;

            _pixelateEffect = new PixelateEffect();
            _pixelateEffect.Opacity = 0.4;
            _brushMarkup = new ImageBrush();
            Background = new SolidColorBrush(Colors.Transparent);

            _canvasMarkup = new Canvas();
            _canvasMarkup.Effect = _pixelateEffect;
            RenderOptions.SetBitmapScalingMode(_canvasMarkup, BitmapScalingMode.NearestNeighbor);
            _canvasMarkup.Background = _brushMarkup;
            Children.Add(_canvasMarkup);

            _geometryGroupSnapToPixels = new GeometryGroup();
            _matrix = new MarkupMatrix();
            SetBinding(NaturalVideoWidthProperty, new Binding("Videos.SelectedItem.VideoWidth"));
            SetBinding(NaturalVideoHeightProperty, new Binding("Videos.SelectedItem.VideoHeight"));
            SetBinding(CellSizeProperty, new Binding("Videos.SelectedItem.CellSize"));
            MouseLeftButtonDown += CanvasMarkupMouseLeftButtonDown;
        }
        #endregion

        /// <summary>
        /// Integer division drops partial cells: a 1920 by 1080 video with CellSize 16 gives a 120
        /// by 67 matrix. With a CellSize of 0 or less the matrix keeps its size, but the rest still
        /// runs. The buffers are allocated before Decode and DrawMarkup because DrawMarkup writes
        /// width times height entries, 8040 here.
        /// </summary>
        private static void NaturalVideoSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvasMarkup = (CanvasMarkup)d;
            if (canvasMarkup.CellSize > 0)
            {
                int mWidth = (int)(canvasMarkup.NaturalVideoWidth / canvasMarkup.CellSize);
                int mHeight = (int)(canvasMarkup.NaturalVideoHeight / canvasMarkup.CellSize);

                if (canvasMarkup._matrix.Width != mWidth)
                    canvasMarkup._matrix.Width = mWidth;

                if (canvasMarkup._matrix.Height != mHeight)
                    canvasMarkup._matrix.Height = mHeight;

                if (canvasMarkup._matrix.CellSize != canvasMarkup.CellSize)
                    canvasMarkup._matrix.CellSize = canvasMarkup.CellSize;
            }

            canvasMarkup.UpdateSize();

            #region Draw Geometry
            canvasMarkup._geometryGroupSnapToPixels.Children.Clear();
            // Interior lines only: a grid 120 cells wide gets 119 vertical lines at x = 1 to 119,
            // and the rows follow the same rule.
            for (int i = 1; i < canvasMarkup._matrix.Width; i++)
                canvasMarkup._geometryGroupSnapToPixels.Children.Add(new LineGeometry() { StartPoint = new Point(i, 0), EndPoint = new Point(i, canvasMarkup._matrix.Height) });
            for (int i = 1; i < canvasMarkup._matrix.Height; i++)
                canvasMarkup._geometryGroupSnapToPixels.Children.Add(new LineGeometry() { StartPoint = new Point(0, i), EndPoint = new Point(canvasMarkup._matrix.Width, i) });
            #endregion

            // Skipped for an empty matrix, which leaves the previous buffers in place.
            if (canvasMarkup._matrix.Width > 0 && canvasMarkup._matrix.Height > 0) {
                canvasMarkup._pixelsMarkup = new int[canvasMarkup._matrix.Width * canvasMarkup._matrix.Height];
                canvasMarkup._bitmapMarkup = ApiHelper.BitmapConverter.CreateEmpty(canvasMarkup._matrix.Width, canvasMarkup._matrix.Height);
                canvasMarkup._brushMarkup.ImageSource = canvasMarkup._bitmapMarkup;

                canvasMarkup._pixelateEffect.Input = canvasMarkup._brushMarkup;
                canvasMarkup._pixelateEffect.BitmapSize = new Point(canvasMarkup._matrix.Width, canvasMarkup._matrix.Height);
                
                canvasMarkup._canvasMarkup.Width = canvasMarkup._matrix.Width;
                canvasMarkup._canvasMarkup.Height = canvasMarkup._matrix.Height;
            }

            if (canvasMarkup._markingControl.CurrentObjectMapList != null)
            {
                canvasMarkup._matrix.Decode(canvasMarkup._markingControl.CurrentObjectMapList);
            }

            canvasMarkup.DrawMarkup();
        }

        /// <summary>
        /// Sizes the canvas in cells and scales it to the media element; e.g. a 960-wide element
        /// over 120 cells gives a ScaleX of 8. Returns before dividing when the matrix has no
        /// cells. It must rerun whenever the matrix or the element size changes, which the setters
        /// above do.
        /// </summary>
        public void UpdateSize()
        {
            if (_matrix.Width == 0 || _matrix.Height == 0)
                return;

            Width = _matrix.Width;
            Height = _matrix.Height;
            var scale = new Point(MediaElementWidth / Width, MediaElementHeight / Height);

            _scaleTransform.ScaleX = scale.X;
            _scaleTransform.ScaleY = scale.Y;	
            // Clips to the cell area so nothing drawn past the grid is shown.
            _clipRect.Rect = new Rect(0, 0, Width, Height);
        }

        /// <summary>
        /// Packs each color as the bytes B, G, R, A and reads them as one int, so on a
        /// little-endian machine opaque yellow becomes 0xFFFFFF00. Requires
        /// AvsProject.CurrentProject to be non-null and the buffers from NaturalVideoSizeChanged to
        /// exist.
        /// </summary>
        public void DrawMarkup()
        {
            if (_matrix.Width == 0 || _matrix.Height == 0)
                return;

            var bytes = new byte[4];

            Color selectedPixel = Color.FromArgb(255, 255, 255, 0);
            bytes[3] = selectedPixel.A;
            bytes[2] = selectedPixel.R;
            bytes[1] = selectedPixel.G;
            bytes[0] = selectedPixel.B;
            int intSelectedPixel = BitConverter.ToInt32(bytes, 0);

            Color otherPixel = Color.FromArgb(255, 127, 127, 127);
            bytes[3] = otherPixel.A;
            bytes[2] = otherPixel.R;
            bytes[1] = otherPixel.G;
            bytes[0] = otherPixel.B;
            int intOtherPixel = BitConverter.ToInt32(bytes, 0);

            Color transparentPixel = Color.FromArgb(0, 0, 0, 0);
            bytes[3] = transparentPixel.A;
            bytes[2] = transparentPixel.R;
            bytes[1] = transparentPixel.G;
            bytes[0] = transparentPixel.B;
            int intTransparentPixel = BitConverter.ToInt32(bytes, 0);

            // Project IDs are gathered again on each redraw, so cells of objects removed from the
            // project turn transparent without any change to the matrix.
            var currentActiveObjects = AvsProject.CurrentProject.ActiveObjects.Select(activeObject => activeObject.ID).ToList();

            for (var y = 0; y < _matrix.Height; y++)
            {
                for (int x = 0; x < _matrix.Width; x++)
                {
                    // Cell states: ID 0, or an ID not among the project's active objects, is
                    // transparent. The selected object gets intSelectedPixel and every other object
                    // gets intOtherPixel.
                    uint id = _matrix[x, y];
                    if (id != 0)
                    {
                        // With width 120, the cell at (3, 2) writes index 243.
                        if (!currentActiveObjects.Contains(id))
                            _pixelsMarkup[x + y * _matrix.Width] = intTransparentPixel;
                        else if (_markingControl.SelectedActiveObject != null && _markingControl.SelectedActiveObject.ID == id)
                            _pixelsMarkup[x + y * _matrix.Width] = intSelectedPixel;
                        else
                            _pixelsMarkup[x + y * _matrix.Width] = intOtherPixel;
                    }
                    else
                        _pixelsMarkup[x + y * _matrix.Width] = intTransparentPixel;
                }
            }

            ApiHelper.BitmapConverter.ConvertToWriteableBitmap(_pixelsMarkup, _bitmapMarkup);
            _brushMarkup.ImageSource = _bitmapMarkup;
        }

        /// <summary>
        /// Frame and map changes clear the matrix before decoding, so with no current map list the
        /// grid is left empty instead of keeping the previous cells.
        /// </summary>
        private void FramesCollectionChanged(object sender, EventArgs e)
        {
            _matrix.Clear();
            if (_markingControl.CurrentObjectMapList != null) 
                _matrix.Decode(_markingControl.CurrentObjectMapList);

            DrawMarkup();
        }

        private void CurrentObjectMapListChanged(object sender, EventArgs e)
        {
            _matrix.Clear();
            if (_markingControl.CurrentObjectMapList != null) 
                _matrix.Decode(_markingControl.CurrentObjectMapList);

            DrawMarkup();
        }

        /// <summary>
        /// Only the colors change here, so no decode is needed.
        /// </summary>
        private void SelectedActiveObjectChanged(object sender, EventArgs e)
        {
            DrawMarkup();
        }

        /// <summary>
        /// Canvas coordinates are already in cells because the scale is a RenderTransform, and
        /// truncation maps 3.7 to cell 3. Selects the first active object whose ID matches and
        /// marks the event handled; clicks on empty cells or unknown IDs are left unhandled.
        /// </summary>
        private void CanvasMarkupMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(this);
            var id = Matrix[(int)position.X, (int)position.Y];
            if (id != 0)
                for (var i = 0; i < AvsProject.CurrentProject.ActiveObjects.Count; i++)
                    if (AvsProject.CurrentProject.ActiveObjects[i].ID == id)
                    {
                        AvsProject.CurrentProject.ActiveObjects.SelectedItem = AvsProject.CurrentProject.ActiveObjects[i];
                        e.Handled = true;
                        return;
                    }
        }
    }
}
