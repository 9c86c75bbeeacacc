/*
 * Shows a popup for an active object on the player's canvas: it hosts a browser control for URL,
 * HTML or subtitle content and draws its background as a path shape whose outline depends on the
 * object's popup type. The constructor takes the player and the active object, applies the
 * object's colour and close-button setting, and reports an on-click popup to the player's
 * statistics manager. Callers position the popup through the Canvas-backed Left and Top, then call
 * SetPopupFigure. That method turns the anchor into popup-local coordinates and hands it to the
 * rounded-rectangle, speech-bubble or thought-cloud builder. Each builder works out the popup size
 * from the object's pixel or percent settings and replaces PathPopupShape.Data. Moving the mouse
 * over the popup raises it above other popups by bumping a z-order counter kept on the player.
 */
namespace Calmeno.Player
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    using Calmeno.Editor.ViewModel;
    using Calmeno.Player.Statistics;

    public partial class CalmenoPopup : UserControl
    {
        #region Constants

        /// <summary>
        /// Radius of every rounded corner, in popup-local units. GetArc sizes each corner arc with
        /// it, and the builders start and end the straight edges this far from each corner.
        /// </summary>
        private const double POPUP_CORNER_RADIUS = 8.0;

        #endregion

        #region Fields

        /// <summary>
        /// Object whose popup settings (colour, type, size, anchor, close button) drive this popup.
        /// It is assigned once in the constructor after a null check.
        /// </summary>
        private ActiveObject _activeObject;
        /// <summary>
        /// Owning player. It supplies the browser's player, the player size used for percent
        /// sizing, the shared z-order counter, and the statistics builder and manager.
        /// </summary>
        public InteractivePlayer _player;
        /// <summary>
        /// BuildPopupDialog stores here the popup-local anchor of the latest dialog-type build; the
        /// other popup types leave it unchanged.
        /// </summary>
        internal Point _anchorPoint;

        #endregion

        #region Public Properties

        /// <summary>
        /// Refreshed to the current local time on every mouse move over the popup.
        /// </summary>
        public DateTime LastShowTime
        {
            get;
            set;
        }

        /// <summary>
        /// Reads and writes the Canvas.Left attached property, so it positions the popup only when
        /// its parent is a Canvas. WPF's default for this property is NaN, so it must be assigned
        /// before SetPopupFigure subtracts it from the anchor.
        /// </summary>
        public new double Left
        {
            get
            {
                return (double)base.GetValue(Canvas.LeftProperty);
            }
            set
            {
                this.SetValue(Canvas.LeftProperty, value);
            }
        }

        /// <summary>
        /// Works like Left but for Canvas.Top. It must also be set before SetPopupFigure, which
        /// subtracts it from the anchor's Y.
        /// </summary>
        public new double Top
        {
            get
            {
                return (double)base.GetValue(Canvas.TopProperty);
            }
            set
            {
                this.SetValue(Canvas.TopProperty, value);
            }
        }

        /// <summary>
        /// Canvas.ZIndex of the popup. The mouse-move handler raises it to the player's running
        /// z-order counter.
        /// </summary>
        public new int ZIndex
        {
            get
            {
                return (int)base.GetValue(Canvas.ZIndexProperty);
            }
            set
            {
                this.SetValue(Canvas.ZIndexProperty, value);
            }
        }

        public ActiveObject ActiveObject
        {
            get
            {
                return _activeObject;
            }
        }

        #endregion

        #region Constructor and Initialize

        /// <summary>
        /// Throws ArgumentNullException for either null argument before any component is loaded.
        /// The outline is not built here; SetPopupFigure must be called once Left, Top and the size
        /// are known.
        /// </summary>
        public CalmenoPopup(InteractivePlayer player, ActiveObject activeObject)
        {
            if (player == null)
            {
                throw new ArgumentNullException("player");
            }

            if (activeObject == null)
            {
                throw new ArgumentNullException("activeObject");
            }

            // Loads the XAML parts first, because Browser, PathPopupShape and ButtonClose are used
            // right after.
            this.InitializeComponent();

            _player = player;
            _activeObject = activeObject;
            this.Browser.Player = _player;

            // The fill colour comes from the active object; the outline geometry is supplied later
            // by the SetPopupFigure builders.
            this.PathPopupShape.Fill = new SolidColorBrush(_activeObject.PopupColor);

            // When the object turns the close button off, the button is collapsed so it takes no
            // layout space.
            if (_activeObject.PopupСloseButton == false)
            {
                this.ButtonClose.Visibility = Visibility.Collapsed;
            }

            this.MouseMove +=new MouseEventHandler(CalmenoPopup_MouseMove);

            // A statistics record is sent only for popups that open on click, and it is sent at
            // construction, so each such popup constructed is reported once.
            if (_activeObject.PopupBehaviour == EnableBehaviour.OnClick)
            {
                // The builder is shared on the player, so it is cleared first to drop fields left
                // from an earlier record, then filled and serialized with ToString for the
                // manager.
                _player._statisticsStringBuilder.Clear();
                _player._statisticsStringBuilder.ObjectType = StatisticsObjectType.Popup;
                _player._statisticsStringBuilder.ObjectName = _activeObject.Title;
                _player._statisticsStringBuilder.ObjectID = _activeObject.ID;
                _player.StatisticsManager.Send(_player._statisticsStringBuilder.ToString());
            }
        }

        /// <summary>
        /// Records the time of this movement and brings the popup to the front. If its z-index is
        /// below the player's counter, the counter is incremented and taken as the new z-index.
        /// Example: with the counter at 5 and this popup at 3, the counter becomes 6 and the popup
        /// gets 6; a second move finds 6 not below 6 and changes nothing.
        /// </summary>
        private void CalmenoPopup_MouseMove(object sender, MouseEventArgs e)
        {
            LastShowTime = DateTime.Now;

            if (ZIndex < _player._currentZIndex)
            {
                _player._currentZIndex++;
                this.ZIndex = _player._currentZIndex;
            }
        }

        /// <summary>
        /// Each content setter forwards straight to the hosted Browser control.
        /// </summary>
        public void SetContentUrl(string url)
        {
            this.Browser.SetContentUrl(url);
        }

        public void SetContentHtml(string html)
        {
            this.Browser.SetContentHtml(html);
        }

        public void SetContentSubtitles(string subtitles)
        {
            this.Browser.SetContentSubtitles(subtitles);
        }

        /// <summary>
        /// Only hides the popup by collapsing it; the control stays in the tree and shows again if
        /// Visibility is set back.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Applies one factor to both axes of the ScaleContent transform, so the content keeps its
        /// aspect ratio; for example, 1.5 makes it half as large again.
        /// </summary>
        public void SetContentScale(double scale)
        {
            ScaleContent.ScaleX = scale;
            ScaleContent.ScaleY = scale;

            this.LayoutTransform.TransformUpdated();
        }

        /// <summary>
        /// The anchor comes from the active object's PopupAnchorX and PopupAnchorY, in player
        /// coordinates.
        /// </summary>
        public void SetPopupFigure()
        {
            SetPopupFigure(new Point(_activeObject.PopupAnchorX, _activeObject.PopupAnchorY));
        }

        /// <summary>
        /// Builds the outline for the object's popup type from an anchor given in player
        /// coordinates.
        /// </summary>
        public void SetPopupFigure(Point anchorPoint)
        {
            // Converts the anchor to popup-local coordinates. Example: anchor (500, 300) with Left
            // 350 and Top 200 becomes (150, 100).
            anchorPoint = new Point(anchorPoint.X - this.Left, anchorPoint.Y - this.Top);

            switch (_activeObject.PopupType)
            {
                case ActiveObjectPopupType.Default:
                    {
                        this.BuildPopupDefault();
                    } break;

                case ActiveObjectPopupType.Dialog:
                    {
                        this.BuildPopupDialog(ref anchorPoint);
                    } break;

                case ActiveObjectPopupType.Think:
                    {
                        this.BuildPopupThink(ref anchorPoint);
                    } break;

                // Transparent builds nothing, so PathPopupShape.Data keeps whatever it held
                // before. Default ignores the anchor entirely.
                case ActiveObjectPopupType.Transparent:
                    break;
            }
        }

        /// <summary>
        /// Draws a rounded rectangle clockwise from (0, 8). Each corner arc is followed by the
        /// straight edge to the next corner, and the figure is closed and filled.
        /// </summary>
        private void BuildPopupDefault()
        {
            double width = this.Width;
            double height = this.Height;

            // Size starts from the control's Width and Height. Pixel mode overrides width and
            // height independently, each only when positive. Percent mode needs both to be
            // positive and then scales the player's size: PopupWidth 50 on an 800-wide player
            // gives 400. Any other size type keeps the control's own size.
            switch (_activeObject.PopupSizeType)
            {
                case VisualObjectSizeType.Pixel:
                    {
                        if (_activeObject.PopupWidth > 0)
                        {
                            width = _activeObject.PopupWidth;
                        }

                        if (_activeObject.PopupHeight > 0)
                        {
                            height = _activeObject.PopupHeight;
                        }
                    } break;

                case VisualObjectSizeType.Percent:
                    {
                        if (_activeObject.PopupWidth > 0 && _activeObject.PopupHeight > 0)
                        {
                            width = _activeObject.PopupWidth / 100.0 * _player.Width;
                            height = _activeObject.PopupHeight / 100.0 * _player.Height;
                        }
                    } break;
            }

            PathFigure pathFigure1 = new PathFigure();
            pathFigure1.IsClosed = true;
            pathFigure1.IsFilled = true;
            // Starts just below the top-left corner, so the first segment is that corner's arc.
            pathFigure1.StartPoint = new Point(0, POPUP_CORNER_RADIUS);
            pathFigure1.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
            pathFigure1.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
            pathFigure1.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
            pathFigure1.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
            pathFigure1.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
            pathFigure1.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
            pathFigure1.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
            pathFigure1.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure1);

            this.PathPopupShape.Data = pathGeometry;
        }

        /// <summary>
        /// Builds a speech bubble whose tail points to the local anchor. If the anchor lies inside
        /// or on the border of the resolved rectangle, no tail can reach outward, so a plain
        /// rounded rectangle is drawn instead.
        /// </summary>
        private void BuildPopupDialog(ref Point anchorPoint)
        {
            // Stored before the inside test, so it is recorded even when the plain rectangle is
            // drawn.
            _anchorPoint = anchorPoint;

            double width = this.Width;
            double height = this.Height;

            // Size is resolved with the same pixel and percent rules as BuildPopupDefault.
            switch (_activeObject.PopupSizeType)
            {
                case VisualObjectSizeType.Pixel:
                    {
                        if (_activeObject.PopupWidth > 0)
                        {
                            width = _activeObject.PopupWidth;
                        }

                        if (_activeObject.PopupHeight > 0)
                        {
                            height = _activeObject.PopupHeight;
                        }
                    } break;

                case VisualObjectSizeType.Percent:
                    {
                        if (_activeObject.PopupWidth > 0 && _activeObject.PopupHeight > 0)
                        {
                            width = _activeObject.PopupWidth / 100.0 * _player.Width;
                            height = _activeObject.PopupHeight / 100.0 * _player.Height;
                        }
                    } break;
            }

            double halfWidth = width * 0.5;
            double halfHeight = height * 0.5;

            // The bounds are inclusive, so an anchor exactly on an edge, such as X = 0, also gets
            // the plain rectangle.
            if (anchorPoint.X >= 0 && anchorPoint.X <= width && anchorPoint.Y >= 0 && anchorPoint.Y <= height)
            {
                this.BuildPopupDefault();
                return;
            }

            PathFigure pathFigure1 = new PathFigure();
            pathFigure1.IsClosed = true;
            pathFigure1.IsFilled = true;

            // Fills the figure in place with the tailed outline; the size values are passed by
            // reference but only read.
            BuildDialogFigure(ref anchorPoint, ref width, ref height, ref halfWidth, ref halfHeight, pathFigure1);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure1);

            this.PathPopupShape.Data = pathGeometry;
        }

        /// <summary>
        /// Picks the edge the tail leaves from. The anchor's quadrant relative to the centre
        /// narrows the choice to two edges. The side of a diagonal through the centre then decides
        /// between them: the top-left to bottom-right diagonal serves the top-left and bottom-right
        /// quadrants, and the other diagonal serves the remaining two. Every outline runs clockwise
        /// and inserts the tail as two line segments, out to the anchor and back, on one edge. The
        /// tail's base runs between the edge's midpoint and a point one-twelfth of the side in from
        /// a corner.
        /// </summary>
        private void BuildDialogFigure(ref Point anchorPoint, ref double width, ref double height, ref double halfWidth, ref double halfHeight, PathFigure figure)
        {
            // k and b describe the main diagonal. It runs through (0, 0), so b always works out to
            // 0; for a 120 × 60 popup, b = 30 − 0.5 × 60.
            double k = height / width;
            double b = halfHeight - (k * halfWidth);
            // One-twelfth of each side, where one end of the tail base sits; for 120 × 60 that is
            // 10 and 5.
            Point smallPathWidthHeight = new Point(width / 12.0, height / 12.0);

            // The quadrant tests use ≤ and ≥, so an anchor on a centre line goes to the first
            // matching branch in this order. This branch handles the top-left quadrant.
            if (anchorPoint.X <= halfWidth && anchorPoint.Y <= halfHeight)
            {
                // With y growing downwards, k·x + b > y means the anchor is above the main
                // diagonal and nearer the top edge. The tail then leaves the top between x =
                // width/12 and the midpoint. Example for 120 × 60: anchor (20, −40) gives 10 >
                // −40, so the base runs from (10, 0) to (60, 0).
                if ((k * anchorPoint.X) + b > anchorPoint.Y)
                {
                    figure.StartPoint = new Point(POPUP_CORNER_RADIUS, 0);
                    figure.Segments.Add(new LineSegment() { Point = new Point(smallPathWidthHeight.X, 0) });
                    figure.Segments.Add(new LineSegment() { Point = anchorPoint });
                    figure.Segments.Add(new LineSegment() { Point = new Point(halfWidth, 0) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
                    figure.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
                }
                else
                {
                    // Otherwise the tail leaves the left edge between y = height/2 and y =
                    // height/12. For 120 × 60, anchor (−30, 10) gives −15, which is not greater
                    // than 10, so the base spans (0, 30) to (0, 5). Closing the figure returns
                    // from the bottom-left arc to the mid-edge start.
                    figure.StartPoint = new Point(0, halfHeight);
                    figure.Segments.Add(new LineSegment() { Point = anchorPoint });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, smallPathWidthHeight.Y) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
                    figure.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
                }
            }
            else if (anchorPoint.X >= halfWidth && anchorPoint.Y <= halfHeight)
            {
                // The top-right and bottom-left quadrants use the other diagonal. Negating k and
                // recomputing b gives the line from (0, height) to (width, 0), with b equal to
                // height.
                k = -k;
                b = halfHeight - (k * halfWidth);

                // Above that diagonal, the tail leaves the top edge between the midpoint and width
                // − width/12. Otherwise it leaves the right edge between height/12 and the
                // midpoint.
                if ((k * anchorPoint.X) + b > anchorPoint.Y)
                {
                    figure.StartPoint = new Point(halfWidth, 0);
                    figure.Segments.Add(new LineSegment() { Point = anchorPoint });
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - smallPathWidthHeight.X, 0) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
                    figure.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
                }
                else
                {
                    figure.StartPoint = new Point(width, POPUP_CORNER_RADIUS);
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, smallPathWidthHeight.Y) });
                    figure.Segments.Add(new LineSegment() { Point = anchorPoint });
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, halfHeight) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
                    figure.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
                }
            }
            else if (anchorPoint.X >= halfWidth && anchorPoint.Y >= halfHeight)
            {
                // k and b still describe the main diagonal here, because only the other branches
                // negate them. Above it, the anchor is nearer the right edge, so the tail goes
                // there between the midpoint and height − height/12. Otherwise it uses the bottom
                // edge, between width − width/12 and the midpoint.
                if ((k * anchorPoint.X) + b > anchorPoint.Y)
                {
                    figure.StartPoint = new Point(width, halfHeight);
                    figure.Segments.Add(new LineSegment() { Point = anchorPoint });
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - smallPathWidthHeight.Y) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
                    figure.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
                }
                else
                {
                    figure.StartPoint = new Point(width - POPUP_CORNER_RADIUS, height);
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - smallPathWidthHeight.X, height) });
                    figure.Segments.Add(new LineSegment() { Point = anchorPoint });
                    figure.Segments.Add(new LineSegment() { Point = new Point(halfWidth, height) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
                    figure.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
                }
            }
            else if (anchorPoint.X <= halfWidth && anchorPoint.Y >= halfHeight)
            {
                // The other diagonal again. Above it, the tail leaves the left edge between height
                // − height/12 and the midpoint; below it, the tail leaves the bottom edge between
                // the midpoint and width/12.
                k = -k;
                b = halfHeight - (k * halfWidth);

                if ((k * anchorPoint.X) + b > anchorPoint.Y)
                {
                    figure.StartPoint = new Point(0, height - POPUP_CORNER_RADIUS);
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, height - smallPathWidthHeight.Y) });
                    figure.Segments.Add(new LineSegment() { Point = anchorPoint });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, halfHeight) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
                    figure.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
                }
                else
                {
                    figure.StartPoint = new Point(halfWidth, height);
                    figure.Segments.Add(new LineSegment() { Point = anchorPoint });
                    figure.Segments.Add(new LineSegment() { Point = new Point(smallPathWidthHeight.X, height) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(POPUP_CORNER_RADIUS, height) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftBottom, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.LeftTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width - POPUP_CORNER_RADIUS, 0) });
                    figure.Segments.Add(GetArc(ArcDirection.RightTop, width, height));
                    figure.Segments.Add(new LineSegment() { Point = new Point(width, height - POPUP_CORNER_RADIUS) });
                    figure.Segments.Add(GetArc(ArcDirection.RightBottom, width, height));
                }
            }
        }

        /// <summary>
        /// Returns the corner arc that ends at the given corner's far point when the outline is
        /// traced clockwise, with radius POPUP_CORNER_RADIUS. Width and height place the right and
        /// bottom end points. Both radii are equal, so the 90° rotation on three of the arcs does
        /// not change the curve.
        /// </summary>
        private ArcSegment GetArc(ArcDirection direction, double width, double height)
        {
            switch (direction)
            {
                case ArcDirection.LeftTop:
                    {
                        return new ArcSegment()
                                   {
                                       Point = new Point(POPUP_CORNER_RADIUS, 0),
                                       SweepDirection = SweepDirection.Clockwise,
                                       Size = new Size(POPUP_CORNER_RADIUS, POPUP_CORNER_RADIUS)
                                   };
                    }
                case ArcDirection.RightTop:
                    {
                        return new ArcSegment()
                                   {
                                       Point = new Point(width, POPUP_CORNER_RADIUS),
                                       SweepDirection = SweepDirection.Clockwise,
                                       RotationAngle = 90,
                                       Size = new Size(POPUP_CORNER_RADIUS, POPUP_CORNER_RADIUS)
                                   };
                    }
                case ArcDirection.RightBottom:
                    {
                        return new ArcSegment()
                                   {
                                       Point = new Point(width - POPUP_CORNER_RADIUS, height),
                                       RotationAngle = 90,
                                       Size = new Size(POPUP_CORNER_RADIUS, POPUP_CORNER_RADIUS),
                                       SweepDirection = SweepDirection.Clockwise
                                   };
                    }
                case ArcDirection.LeftBottom:
                    {
                        return new ArcSegment()
                                    {
                                       Point = new Point(0, height - POPUP_CORNER_RADIUS),
                                       Size = new Size(POPUP_CORNER_RADIUS, POPUP_CORNER_RADIUS),
                                       RotationAngle = 90,
                                       SweepDirection = SweepDirection.Clockwise
                                   };
                    }
            }

            // Used only for a value outside the four named directions; it matches the top-left
            // arc.
            return new ArcSegment()
                       {
                            Point = new Point(POPUP_CORNER_RADIUS, 0),
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(POPUP_CORNER_RADIUS, POPUP_CORNER_RADIUS)
                       };
        }

        /// <summary>
        /// Draws a thought cloud: a large ellipse around the popup plus three small ellipses
        /// stepping from the anchor toward the cloud's centre. The line from the anchor to the
        /// centre is intersected with the large ellipse to measure the gap, and that gap sets both
        /// the spacing and the size of the small ellipses.
        /// </summary>
        private void BuildPopupThink(ref Point anchorPoint)
        {
            double width = this.Width;
            double height = this.Height;

            // Size is resolved with the same pixel and percent rules as BuildPopupDefault.
            switch (_activeObject.PopupSizeType)
            {
                case VisualObjectSizeType.Pixel:
                    {
                        if (_activeObject.PopupWidth > 0)
                        {
                            width = _activeObject.PopupWidth;
                        }

                        if (_activeObject.PopupHeight > 0)
                        {
                            height = _activeObject.PopupHeight;
                        }
                    } break;

                case VisualObjectSizeType.Percent:
                    {
                        if (_activeObject.PopupWidth > 0 && _activeObject.PopupHeight > 0)
                        {
                            width = _activeObject.PopupWidth / 100.0 * _player.Width;
                            height = _activeObject.PopupHeight / 100.0 * _player.Height;
                        }
                    } break;
            }

            // A zero dimension stops the build, keeping whatever shape was set before.
            if (width == 0 || height == 0)
            {
                return;
            }

            // Vector from the anchor to the centre of the rectangle.
            double shiftX = (width / 2.0) - anchorPoint.X;
            double shiftY = (height / 2.0) - anchorPoint.Y;

            // k and b describe the line y = k·x + b through the anchor and the centre. When the
            // anchor is straight above or below the centre (shiftX is 0), the line is vertical, so
            // k stays 0 and b holds its x, width/2.
            double k = 0;
            if (shiftX != 0)
            {
                k = shiftY / shiftX;
            }

            // Semi-axes of the large ellipse, √2 times half the width and height. With these the
            // ellipse passes through the rectangle's four corners: (w/2)²/y1² + (h/2)²/y2² = ½ + ½
            // = 1.
            double y1 = width * Math.Sqrt(2.0) / 2.0;
            double y2 = height * Math.Sqrt(2.0) / 2.0;
            double b = shiftX != 0 ? anchorPoint.Y - (k * anchorPoint.X) : width / 2.0;

            double d;
            double rootX1, rootX2;
            double rootY1, rootY2;

            // Substituting the line into the ellipse equation gives a quadratic in x. d is the
            // square root of a quarter of its discriminant, and the two roots are where the line
            // meets the ellipse. The line passes through the ellipse's centre, so it always
            // crosses it and d is real.
            if (shiftX != 0)
            {
                d = Math.Sqrt(
                        (-2 * y1 * y1 * k * b * y2 * y2 * (width / 2.0)) +
                        (2 * y2 * y2 * (width / 2.0) * y1 * y1 * k * (height / 2.0)) - (y2 * y2 * y1 * y1 * b * b) +
                        (2 * y2 * y2 * y1 * y1 * b * (height / 2.0)) - (y2 * y2 * y1 * y1 * (height / 2.0) * (height / 2.0)) + (y2 * y2 * y2 * y2 * y1 * y1) -
                        (y1 * y1 * k * k * y2 * y2 * (width/2.0) * (width/2.0)) + (y1 * y1 * y1 * y1 * k * k * y2 * y2));

                rootX1 = (-y1 * y1 * k * b + y2 * y2 * (width / 2.0) + y1 * y1 * k * (height / 2.0) + d) / (y2 * y2 + y1 * y1 * k * k);
                rootY1 = k * rootX1 + b;

                rootX2 = (-y1 * y1 * k * b + y2 * y2 * (width / 2.0) + y1 * y1 * k * (height / 2.0) - d) / (y2 * y2 + y1 * y1 * k * k);
                rootY2 = k * rootX2 + b;
            }
            else
            {
                // Vertical case: with x fixed at b = width/2, d reduces to y1·y2, giving the
                // ellipse's top and bottom at height/2 ∓ y2.
                d = Math.Sqrt((-y2 * y2 * b * b) + (2 * y2 * y2 * b * (width / 2.0)) - ((width / 2.0) * (width / 2.0) * y2 * y2) + (y1 * y1 * y2 * y2));
                rootX1 = rootX2 = (width / 2.0);
                rootY1 = (height / 2.0 * y1 - d) / y1;
                rootY2 = (height / 2.0 * y1 + d) / y1;
            }

            // ro is the distance from the anchor to the nearer crossing, the gap the bubbles fill,
            // and roUnit splits it into ninths. Example for 200 × 100 with anchor (100, 200): the
            // crossings are at y ≈ −20.71 and 120.71, so ro ≈ 79.29 and roUnit ≈ 8.81.
            double ro = Math.Min(Math.Sqrt(
                       Math.Pow(rootX1 - anchorPoint.X, 2) + Math.Pow(rootY1 - anchorPoint.Y, 2)),
                       Math.Sqrt(Math.Pow(rootX2 - anchorPoint.X, 2) + Math.Pow(rootY2 - anchorPoint.Y, 2)));

            double roUnit = ro / 9.0;
            // Direction from the anchor toward the centre, used to step the bubble centres; in the
            // example it is −π/2, straight up.
            double angle = Math.Atan2(shiftY, shiftX);

            GeometryGroup figure = new GeometryGroup();
            Point point;

            // Base bubble size: roUnit capped at half of each semi-axis and never below 3. In the
            // example, min(8.81, 35.36, 70.71) = 8.81.
            double radius2 = Math.Max(Math.Min(Math.Min(roUnit, y2 / 2), y1 / 2), 3);
            point = new Point(width * 1.0 / 2.0, height * 1.0 / 2.0);
            // Large cloud ellipse centred on the rectangle, with semi-axes y1 and y2, so it
            // extends past the popup's bounds.
            EllipseGeometry geometry1 = new EllipseGeometry()
            {
                Center = point,
                RadiusX = (width / 2.0) * Math.Sqrt(2.0),
                RadiusY = (height / 2.0) * Math.Sqrt(2.0)
            };
            figure.Children.Add(geometry1);

            // The smallest bubble sits on the anchor itself, 0.75 by 0.5 of radius2.
            point = new Point(anchorPoint.X, anchorPoint.Y);
            EllipseGeometry geometry2 = new EllipseGeometry()
            {
                Center = point,
                RadiusX = (1.5 * radius2) / 2.0,
                RadiusY = radius2 / 2.0
            };
            figure.Children.Add(geometry2);

            // Second bubble centre, 2.5 roUnit along the line toward the centre. Its y comes from
            // the line equation, while the vertical case steps y with sin(angle) instead. In the
            // example it lands at (100, ≈177.97).
            if (shiftX != 0)
            {
                point = new Point(anchorPoint.X + (2.5 * roUnit * Math.Cos(angle)), k * (anchorPoint.X + (2.5 * roUnit * Math.Cos(angle))) + b);
            }
            else
            {
                point = new Point(anchorPoint.X, (anchorPoint.Y + (2.5 * roUnit * Math.Sin(angle))));
            }
            EllipseGeometry geometry3 = new EllipseGeometry()
            {
                Center = point,
                RadiusX = (2.5 * radius2) / 2.0,
                RadiusY = radius2
            };
            figure.Children.Add(geometry3);

            // The third and largest bubble sits 6 roUnit along the same line (y ≈ 147.14 in the
            // example), sized 1.5 by 1.25 of radius2.
            if (shiftX != 0)
            {
                point = new Point(anchorPoint.X + (6 * roUnit * Math.Cos(angle)), k * (anchorPoint.X + (6 * roUnit * Math.Cos(angle))) + b);
            }
            else
            {
                point = new Point(anchorPoint.X, (anchorPoint.Y + (6 * roUnit * Math.Sin(angle))));
            }
            EllipseGeometry geometry4 = new EllipseGeometry()
            {
                Center = point,
                RadiusX = (3 * radius2) / 2.0,
                RadiusY = (2.5 * radius2) / 2.0
            };
            figure.Children.Add(geometry4);

            // The group of four ellipses replaces the shape's data as a single geometry.
            this.PathPopupShape.Data = figure;
        }

        /// <summary>
        /// Names the four rounded corners for GetArc.
        /// </summary>
        enum ArcDirection
        {
            LeftTop, RightTop, RightBottom, LeftBottom
        }
        #endregion
    }
}
