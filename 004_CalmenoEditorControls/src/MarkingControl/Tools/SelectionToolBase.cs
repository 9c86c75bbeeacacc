/*
 * Base class for selection tools that adds eight resize handles and the cursor bitmaps shown over
 * them. The constructor creates one Pivot per GrabType, loads the cursor images from the control
 * assembly's resources, and routes every handle's mouse events to virtual handlers for derived
 * tools to override. Entering a handle swaps the marking control's cursor image for the matching
 * resize arrow. Leaving it hides the image unless that handle holds mouse capture, and
 * _isNeedHideCursorImage records which of the two happened last.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Calmeno.Editor.Commands;
using System.Windows.Input;
using System.ComponentModel;
using Calmeno.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Calmeno.Api;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public abstract class SelectionToolBase : MarkupToolBase
    {
        protected Dictionary<SelectionCursorType, BitmapImage> _cursors;
        protected Dictionary<GrabType, Pivot> _pivots;
        protected PointT<int> _dragStartPointMatrix;
        protected Point _dragStartPointVideo;
        /// <summary>
        /// False while the pointer is over a handle and true after it leaves one.
        /// </summary>
        protected bool _isNeedHideCursorImage;
        protected PointT<int> _flipPointMatrix;
        protected Point _flipPointCanvasVisualObjects;
        public SelectionToolBase()
        {
            // One handle for each of the four corners and four edges, each keyed by the same
            // GrabType it is constructed with.
            _pivots = new Dictionary<GrabType, Pivot> 
            { 
                { GrabType.LeftTop, new Pivot(GrabType.LeftTop,new PivotPresenter()) }, 
                { GrabType.Top, new Pivot(GrabType.Top,new PivotPresenter()) }, 
                { GrabType.RightTop, new Pivot(GrabType.RightTop,new PivotPresenter()) }, 
                { GrabType.Right,  new Pivot(GrabType.Right,new PivotPresenter()) }, 
                { GrabType.RightBottom,  new Pivot(GrabType.RightBottom,new PivotPresenter()) }, 
                { GrabType.Bottom,  new Pivot(GrabType.Bottom,new PivotPresenter()) }, 
                { GrabType.LeftBottom,  new Pivot(GrabType.LeftBottom,new PivotPresenter()) }, 
                { GrabType.Left,  new Pivot(GrabType.Left,new PivotPresenter()) } 
            };

            _cursors = new Dictionary<SelectionCursorType, BitmapImage>();

            // Any exception stops the remaining Add calls and is swallowed. Images added before
            // the failure stay in the dictionary and the later ones are absent.
            try
            {
            _cursors.Add(SelectionCursorType.Inside, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/SizeAll.png","Calmeno.Editor.Controls")));
            _cursors.Add(SelectionCursorType.EW, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/EW.png", "Calmeno.Editor.Controls")));
            _cursors.Add(SelectionCursorType.NS, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NS.png", "Calmeno.Editor.Controls")));
            _cursors.Add(SelectionCursorType.NESW, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NESW.png", "Calmeno.Editor.Controls")));
            _cursors.Add(SelectionCursorType.NWSE, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NWSE.png", "Calmeno.Editor.Controls")));
            _cursors.Add(SelectionCursorType.HandFree, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/HandArrow.png", "Calmeno.Editor.Controls")));
            _cursors.Add(SelectionCursorType.HandDrag, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/HandMove.png", "Calmeno.Editor.Controls")));
            }
            catch (Exception) { }

            // Left and Top alignment places each handle at the top-left of its layout slot instead
            // of stretching it to fill the slot.
            foreach (Pivot pivot in _pivots.Values)
            {
                pivot.MouseLeftButtonDown += PivotMouseLeftButtonDown;
                pivot.MouseMove += PivotMouseMove;
                pivot.MouseLeftButtonUp += PivotMouseLeftButtonUp;
                pivot.MouseEnter += PivotMouseEnter;
                pivot.MouseLeave += PivotMouseLeave;
                pivot.HorizontalAlignment = HorizontalAlignment.Left;
                pivot.VerticalAlignment = VerticalAlignment.Top;
            }
        }
        protected virtual void PivotMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        protected virtual void PivotMouseMove(object sender, MouseEventArgs e)
        {

        }
        protected virtual void PivotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// The flag is cleared because the pointer is now over a handle.
        /// </summary>
        protected virtual void PivotMouseEnter(object sender, MouseEventArgs e)
        {
            Pivot pivot = (Pivot)sender;
            UpdatePivotCursor(pivot);
            _isNeedHideCursorImage = false;
        }
        /// <summary>
        /// Opposite corners share a diagonal arrow: LeftTop and RightBottom use NWSE, while
        /// RightTop and LeftBottom use NESW. Top and bottom edges use NS, and left and right edges
        /// use EW. The image is then shifted 16 units left and up from the pointer position.
        /// </summary>
        protected virtual void UpdatePivotCursor(Pivot pivot)
        {
            switch (pivot.GrabType)
            {
                case GrabType.LeftTop:
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.NWSE];
                    break;
                case GrabType.Top:
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.NS];
                    break;
                case GrabType.RightTop:
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.NESW];
                    break;
                case GrabType.Right:
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.EW];
                    break;
                case GrabType.RightBottom:
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.NWSE];
                    break;
                case GrabType.Bottom:
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.NS];
                    break;
                case GrabType.LeftBottom:
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.NESW];
                    break;
                case GrabType.Left:
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.EW];
                    break;
            }
            MarkingControl.CursorImageOffset.X = -16;
            MarkingControl.CursorImageOffset.Y = -16;
        }
        protected virtual void PivotMouseLeave(object sender, MouseEventArgs e)
        {
            // While a handle holds mouse capture during a drag, it keeps receiving input after the
            // pointer leaves it, so the image is not hidden in that case. The flag is set either
            // way.
            if (_mouseCaptureControl != sender && MarkingControl != null)
            {
                MarkingControl.HideCursorImage();
            }
            _isNeedHideCursorImage = true;
        }
    }
}
