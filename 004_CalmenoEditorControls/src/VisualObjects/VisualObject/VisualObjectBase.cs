/*
 * Abstract canvas for a visual object with eight resize handles, one Pivot with its own
 * PivotPresenter for each corner and edge GrabType. The constructor routes every handle's press,
 * move and release events to virtual hooks that are empty here and left for subclasses. It also
 * routes enter and leave to handlers that manage the marking control's cursor image. Entering a
 * handle shows a directional resize cursor taken from the controller's cursor set. Leaving hides
 * the image unless that handle holds mouse capture. Subclasses render themselves through Draw.
 */
using System.Collections.Generic;
using Calmeno.Editor.Controls.MarkingControl;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Calmeno.Editor.Controls.VisualObjects.VisualObject
{
    public abstract class VisualObjectBase : Canvas
    {
        //layout size of a VisualObject
        public VisualObjectSizeType SizeType;

        /// <summary>
        /// One Pivot per GrabType, keyed by the corner or edge it drags.
        /// </summary>
        protected Dictionary<GrabType, Pivot> Pivots;

        public DispatcherTimer Timer { get; protected set; }
        protected VisualObjectsController ObjectsController { get; set; }

        /// <summary>
        /// Set to false on entering a pivot and to true on leaving one.
        /// </summary>
        protected bool IsNeedHideCursorImage;

        //this is needed for MouseMove events of the object(MouseMove event when a mouse button just pressed down is captured)
        protected FrameworkElement MouseCaptureControl;
        
        #region Initializations
        protected VisualObjectBase(VisualObjectsController controller)
        {
            // With a null controller the constructor stops here, so ObjectsController and Pivots
            // stay null and no handles exist.
            if (controller ==null)
                return;

            ObjectsController = controller;

            Pivots = new Dictionary<GrabType, Pivot>
            {
                {GrabType.LeftTop, new Pivot(GrabType.LeftTop, new PivotPresenter())},
                {GrabType.Top, new Pivot(GrabType.Top, new PivotPresenter()) },
                {GrabType.RightTop, new Pivot(GrabType.RightTop, new PivotPresenter()) },
                {GrabType.Right, new Pivot(GrabType.Right, new PivotPresenter()) },
                {GrabType.RightBottom, new Pivot(GrabType.RightBottom, new PivotPresenter())},
                {GrabType.Bottom, new Pivot(GrabType.Bottom, new PivotPresenter())},
                {GrabType.LeftBottom, new Pivot(GrabType.LeftBottom, new PivotPresenter())},
                {GrabType.Left, new Pivot(GrabType.Left, new PivotPresenter())},
            };

            foreach (var pivot in Pivots.Values)
            {
                pivot.MouseLeftButtonDown += PivotMouseLeftButtonDown;
                pivot.MouseMove += PivotMouseMove;
                pivot.MouseLeftButtonUp += PivotMouseLeftButtonUp;
                pivot.MouseEnter += PivotMouseEnter;
                pivot.MouseLeave += PivotMouseLeave;
                // Left/top alignment keeps each pivot's layout origin at the top-left, which the
                // centering transform of Pivot relies on.
                pivot.HorizontalAlignment = HorizontalAlignment.Left;
                pivot.VerticalAlignment = VerticalAlignment.Top;
            }
        }
        #endregion

        #region Events handlers: pivots, object
        /// <summary>
        /// The press, move and release hooks do nothing here; derived tools override them to resize
        /// or move.
        /// </summary>
        protected virtual void PivotMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        protected virtual void PivotMouseMove(object sender, MouseEventArgs e)
        {
        }

        protected virtual void PivotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        protected virtual void PivotMouseEnter(object sender, MouseEventArgs e)
        {
            var pivot = (Pivot)sender;
            UpdatePivotCursor(pivot);
            IsNeedHideCursorImage = false;
        }

        protected virtual void PivotMouseLeave(object sender, MouseEventArgs e)
        {
            // While the leaving pivot holds mouse capture, the cursor image stays visible so a
            // drag that slips off the handle keeps its resize cursor; it also stays when no
            // marking control exists.
            if (MouseCaptureControl != sender && ObjectsController.MarkingControl!=null)
            {
                ObjectsController.MarkingControl.HideCursorImage();
            }
            IsNeedHideCursorImage = true;
        }
        #endregion

        #region Updating anykind of stuff(cursor)
        protected virtual void UpdatePivotCursor(Pivot pivot)
        {
            System.Windows.Media.Imaging.BitmapImage selectionCursor;
            // Opposite corners share a diagonal cursor (LeftTop and RightBottom use NWSE, RightTop
            // and LeftBottom use NESW), and opposite edges share NS or EW. Any other GrabType
            // returns without touching the cursor.
            switch (pivot.GrabType)
            {
                case GrabType.LeftTop:
                    selectionCursor = ObjectsController.Cursors[SelectionCursorType.NWSE];
                    break;
                case GrabType.Top:
                    selectionCursor = ObjectsController.Cursors[SelectionCursorType.NS];
                    break;
                case GrabType.RightTop:
                    selectionCursor = ObjectsController.Cursors[SelectionCursorType.NESW];
                    break;
                case GrabType.Right:
                    selectionCursor = ObjectsController.Cursors[SelectionCursorType.EW];
                    break;
                case GrabType.RightBottom:
                    selectionCursor = ObjectsController.Cursors[SelectionCursorType.NWSE];
                    break;
                case GrabType.Bottom:
                    selectionCursor = ObjectsController.Cursors[SelectionCursorType.NS];
                    break;
                case GrabType.LeftBottom:
                    selectionCursor = ObjectsController.Cursors[SelectionCursorType.NESW];
                    break;
                case GrabType.Left:
                    selectionCursor = ObjectsController.Cursors[SelectionCursorType.EW];
                    break;
                default:
                    return;
            }

            ObjectsController.MarkingControl.CursorImage.Source = selectionCursor;
            // Shifts the cursor image 16 units left and up from the pointer.
            ObjectsController.MarkingControl.CursorImageOffset.X = -16;
            ObjectsController.MarkingControl.CursorImageOffset.Y = -16;
        }
        #endregion

        /// <summary>
        /// Each concrete object lays out its own visuals here.
        /// </summary>
        public abstract void Draw();
    }
}
