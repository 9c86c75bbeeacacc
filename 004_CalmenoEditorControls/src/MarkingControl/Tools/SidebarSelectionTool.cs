/*
 * Editing tool for the sidebar band of the selected active object. Dragging the band's pivot
 * resizes it, dragging the band's path moves it to another side, and a click on the visual-objects
 * canvas selects the object under the pointer. Drags change the object live and redraw both
 * canvases. On button up, the new value goes into a property dictionary, the start value is put
 * back, and one command commits the change. For Static sidebars, the batch command also carries
 * the encoded marker matrix. Path handlers are attached only in UpdateMarkingControl, which also
 * gives defaults to objects that have no sidebar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using Calmeno.Api;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;
using Point = System.Windows.Point;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public class SidebarSelectionTool : VisualObjectSelectionBase
    {
        /// <summary>
        /// The one pivot from the base set that this sidebar uses, chosen from SidebarLocation by
        /// SetCurrentPivot. It stays null until UpdatePivots or a pivot hover picks it.
        /// </summary>
        private Pivot _currentPivot;
        /// <summary>
        /// Location at the moment the path is pressed. At button up it is compared with the current
        /// location, so a press that does not change the side sends no command.
        /// </summary>
        private ActiveObjectSidebarLocation _startSidebarLocation;
        /// <summary>
        /// DrawDefault sets this to 20, which then acts as the prior size for its second commit.
        /// </summary>
        private int _startSidebarSize;

        public SidebarSelectionTool()
        {
        }

        /// <summary>
        /// The size is saved before the drag so that button-up can restore it and let the command
        /// apply the whole change in one step. In Static mode the marker list is rebuilt first, so
        /// the drag edits a single marker for this object.
        /// </summary>
        protected override void PivotMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startSidebarSize = _selectedObject.SidebarSize;

            if (_selectedObject.SidebarBehaviour == EnableBehaviour.Static)
            {
                SetMarker();
            }

            BuildSidebar(e);
            // After capture, the move and up handlers act only while _mouseCaptureControl is this
            // same pivot.
            CaptureMouse((Pivot) sender);
            e.Handled = true;
        }

        protected override void PivotMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl == sender)
            {
                BuildSidebar(e);
            }
        }

        protected override void PivotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseCaptureControl == sender)
            {
                ReleaseMouse();
                // The dragged size must be read into the dictionary before the next statements
                // restore the start value. Otherwise the command would receive the old size.
                var properties = new Dictionary<string, object>();
                properties.Add("SidebarSize", _selectedObject.SidebarSize);
                _selectedObject.SidebarSize = _startSidebarSize;

                if (_selectedObject.SidebarBehaviour == EnableBehaviour.Static)
                {
                    // Static sidebars also carry the encoded marker matrix, so the marker position
                    // and the size are committed together.
                    _batchCommand.Execute(new object[] { _markingControl.CanvasMarkup.Matrix.Encode(), properties });
                }
                else
                {
                    // Non-Static sidebars have no marker to commit, so only the property change is
                    // sent.
                    _changeActiveObjectProperties.Execute(properties);
                }

                e.Handled = true;
            }
        }

        protected override void UpdatePivots()
        {
            // With no selection, every pivot is hidden and nothing is placed.
            if (_selectedObject == null)
            {
                HidePivots();
                return;
            }
            // The pivot is chosen here on first use, since a location change may not have happened
            // yet.
            if (_currentPivot == null)
            {
                SetCurrentPivot();
            }

            // Only a marker whose ID matches exactly counts here. With none, an Static sidebar has
            // no band at the current time.
            _locationMarker = _markingControl.CanvasMarkup.Matrix.Markers.FirstOrDefault(
                    m => m.IdActiveObject == _selectedObject.ID);

            if ((_selectedObject.SidebarBehaviour == EnableBehaviour.Static) && _locationMarker == null)
            {
                _currentPivot.Visibility = Visibility.Collapsed;
                _manualTracking.Visibility = Visibility.Collapsed;
                return;
            }

            _currentPivot.Visibility = Visibility.Visible;
            _manualTracking.Visibility = Visibility.Visible;
            // The stored size is converted back to media-element pixels in each case. Percent
            // sizes use one percent of the relevant dimension. Pixel sizes are scaled from video
            // pixels.
            double size = _selectedObject.SidebarSize;

            switch (_selectedObject.SidebarLocation)
            {
                case ActiveObjectSidebarLocation.Left:

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        // For example, a media width of 800 and a size of 30 percent give 800 /
                        // 100 * 30 = 240 px.
                        size = _markingControl.CanvasVisualObjects.MediaElementWidth / 100 * size;
                    }
                    else
                    {
                        if (_markingControl.SelectedVideo != null)
                        {
                            // For example, 400 video pixels * 960 / 1920 = 200 px. If no video is
                            // selected, the stored number is used unchanged.
                            size *= _markingControl.CanvasVisualObjects.MediaElementWidth /
                                _markingControl.SelectedVideo.VideoWidth;
                        }
                    }

                    // For Left, the band is measured in from the right edge of the media area. The
                    // pivot sits at half the height, size pixels in from that edge: with width 800
                    // and size 240, it is at X 560.
                    _currentPivot.Location = new Point(_markingControl.CanvasVisualObjects.MediaElementWidth - size,
                                                                 _markingControl.CanvasVisualObjects.MediaElementHeight / 2);

                    // The tracking handle sits halfway across the band: 560 + 240 / 2 = 680.
                    _manualTracking.Location = new Point(_currentPivot.Location.X + size / 2, _currentPivot.Location.Y);

                    break;

                case ActiveObjectSidebarLocation.Right:

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size = _markingControl.CanvasVisualObjects.MediaElementWidth / 100 * size;
                    }
                    else
                    {
                        if (_markingControl.SelectedVideo != null)
                        {
                            size *= _markingControl.CanvasVisualObjects.MediaElementWidth /
                                _markingControl.SelectedVideo.VideoWidth;
                        }
                    }

                    // For Right, the band starts at X 0, so the pivot is at X = size and the
                    // handle at size / 2.
                    _currentPivot.Location = new Point(size,
                                                       _markingControl.CanvasVisualObjects.MediaElementHeight / 2);

                    _manualTracking.Location = new Point(size / 2, _currentPivot.Location.Y);
                    break;

                case ActiveObjectSidebarLocation.Top:

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        // Top and Bottom scale against MediaElementHeight and VideoHeight instead
                        // of the widths.
                        size = _markingControl.CanvasVisualObjects.MediaElementHeight / 100 * size;
                    }
                    else
                    {
                        if (_markingControl.SelectedVideo != null)
                        {
                            size *= _markingControl.CanvasVisualObjects.MediaElementHeight /
                                _markingControl.SelectedVideo.VideoHeight;
                        }
                    }

                    // For Top, the band starts at Y 0. The pivot is centred horizontally at Y =
                    // size, and the handle sits at half that Y.
                    _currentPivot.Location = new Point(_markingControl.CanvasVisualObjects.MediaElementWidth / 2, size);
                    _manualTracking.Location = new Point(_currentPivot.Location.X, _currentPivot.Location.Y / 2);
                    break;

                case ActiveObjectSidebarLocation.Bottom:

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size = _markingControl.CanvasVisualObjects.MediaElementHeight / 100 * size;
                    }
                    else
                    {
                        if (_markingControl.SelectedVideo != null)
                        {
                            size *= _markingControl.CanvasVisualObjects.MediaElementHeight /
                                _markingControl.SelectedVideo.VideoHeight;
                        }
                    }

                    // For Bottom, the band is measured up from the bottom edge, mirroring the Left
                    // case on the vertical axis.
                    _currentPivot.Location =
                        new Point(_markingControl.CanvasVisualObjects.MediaElementWidth / 2,
                                  _markingControl.CanvasVisualObjects.MediaElementHeight - size);

                    _manualTracking.Location = new Point(_currentPivot.Location.X, _currentPivot.Location.Y + size / 2);
                    break;
            }

            // The tracking handle is shown only in ManualTracking mode for Static sidebars. For
            // other Static modes it keeps whatever state it had.
            _currentPivot.Visibility = Visibility.Visible;

            if (VisualObjectToolMode == VisualObjectToolMode.ManualTracking
                && _selectedObject.SidebarBehaviour == EnableBehaviour.Static)
            {
                _manualTracking.Visibility = Visibility.Visible;
            }
            else if (_selectedObject.SidebarBehaviour != EnableBehaviour.Static)
            {
                _manualTracking.Visibility = Visibility.Collapsed;
            }
        }

        protected override void SelectedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SidebarLocation":
                    // On a location change, all four pivots are hidden before the new current one
                    // is picked. UpdatePivots then shows and places only that one.
                    foreach (Pivot pivot in _pivots.Values)
                    {
                        pivot.Visibility = Visibility.Collapsed;
                    }

                    SetCurrentPivot();

                    break;

                case "SidebarBehaviour":

                    // Turning the sidebar off clears CurrentMarkupTool, so this tool stops being
                    // the active one.
                    if (_selectedObject.SidebarBehaviour == EnableBehaviour.None)
                    {
                        _markingControl.CurrentMarkupTool = null;
                    }

                    break;
            }
        }

        protected override void PivotMouseEnter(object sender,
                                                MouseEventArgs e)
        {
            // The pivot the mouse entered is set Hidden, so it keeps its layout slot. The base
            // hover logic, the pivot cursor and the cursor image are then driven by the pivot for
            // the current location, not by the sender.
            var pivot = sender as Pivot;
            if (pivot != null) pivot.Visibility = Visibility.Hidden;
            SetCurrentPivot();
            base.PivotMouseEnter(_currentPivot, e);
            UpdatePivotCursor(_currentPivot);
            _markingControl.ShowCursorImage();
        }

        /// <summary>
        /// Left and Right use the pivots of the same name. Bottom uses the Top pivot and Top uses
        /// the Bottom pivot, matching the edge where UpdatePivots places each one.
        /// </summary>
        private void SetCurrentPivot()
        {
            switch (_selectedObject.SidebarLocation)
            {
                case ActiveObjectSidebarLocation.Left:
                    _currentPivot = _pivots[GrabType.Left];
                    break;

                case ActiveObjectSidebarLocation.Right:
                    _currentPivot = _pivots[GrabType.Right];
                    break;

                case ActiveObjectSidebarLocation.Bottom:
                    _currentPivot = _pivots[GrabType.Top];
                    break;

                case ActiveObjectSidebarLocation.Top:
                    _currentPivot = _pivots[GrabType.Bottom];
                    break;
            }
        }

        /// <summary>
        /// Used by the base manual-tracking flow. It re-seats this object's marker and redraws both
        /// canvases.
        /// </summary>
        protected override void SetMarkersManual()
        {
            SetMarker();
            _markingControl.CanvasMarkup.DrawMarkup();
            _markingControl.CanvasVisualObjects.DrawMarkup();
        }

        private void PathMouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the inside cursor image, shifted 16 units left and up from the pointer
            // position.
            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.Inside];
            _markingControl.UpdateCursorPosition(e);
            MarkingControl.CursorImageOffset.X = -16;
            MarkingControl.CursorImageOffset.Y = -16;
            _markingControl.ShowCursorImage();

            // If the path still holds capture from a drag, a hide that was deferred on leaving is
            // cancelled.
            if (_mouseCaptureControl == _pathWrapper.Path)
            {
                _isNeedHideCursorImage = false;
            }
        }

        private void PathMouseLeave(object sender, MouseEventArgs e)
        {
            // During a path drag, leaving the path only flags the cursor image to be hidden at
            // button up. Otherwise it is hidden at once.
            if (_mouseCaptureControl == _pathWrapper.Path)
            {
                _isNeedHideCursorImage = true;
            }
            else
            {
                _markingControl.HideCursorImage();
            }
        }

        private void PathMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CaptureMouse(_pathWrapper.Path);
            // The drag itself works by changing SidebarLocation in PathMouseMove. This value is
            // only the reference point for the commit.
            _startSidebarLocation = _selectedObject.SidebarLocation;
            e.Handled = true;
        }

        private void PathMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl == _pathWrapper.Path)
            {
                Point position = e.GetPosition(_markingControl.CanvasVisualObjects);
                // The position is normalised to fractions of the media area. The left quarter
                // selects Right and the right quarter selects Left. The middle half, including
                // exactly 0.25 and 0.75, selects Top above the midline and Bottom from it down.
                // For example, (0.5, 0.3) gives Top and (0.9, 0.5) gives Left.
                position.X /= _markingControl.CanvasVisualObjects.MediaElementWidth;
                position.Y /= _markingControl.CanvasVisualObjects.MediaElementHeight;

                if (position.X < 0.25)
                {
                    _selectedObject.SidebarLocation = ActiveObjectSidebarLocation.Right;
                }
                else
                {
                    if (position.X >= 0.25 && position.X <= 0.75)
                    {
                        if (position.Y < 0.5)
                        {
                            _selectedObject.SidebarLocation = ActiveObjectSidebarLocation.Top;
                        }
                        else
                        {
                            _selectedObject.SidebarLocation = ActiveObjectSidebarLocation.Bottom;
                        }
                    }
                    else
                    {
                        _selectedObject.SidebarLocation = ActiveObjectSidebarLocation.Left;
                    }
                }

                // The object is changed and redrawn live on every move. Nothing is committed until
                // button up.
                _markingControl.CanvasMarkup.DrawMarkup();
                _markingControl.CanvasVisualObjects.DrawMarkup();
                UpdatePivots();
            }
        }

        private void PathMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseCaptureControl == _pathWrapper.Path)
            {
                ReleaseMouse();

                if (_isNeedHideCursorImage)
                {
                    _markingControl.HideCursorImage();
                }

                // The location is committed in the same restore-then-commit order as the size, but
                // always through the properties command, whatever the behaviour.
                if (_startSidebarLocation != _selectedObject.SidebarLocation)
                {
                    var properties = new Dictionary<string, object>();
                    properties.Add("SidebarLocation", _selectedObject.SidebarLocation);
                    _selectedObject.SidebarLocation = _startSidebarLocation;
                    _changeActiveObjectProperties.Execute(properties);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Selects the active object under a click. A press on a tagged Path is matched by its
        /// PathWrapper among the canvas's visual objects. Any other press reads the object ID from
        /// the markup matrix cell under the pointer, where 0 means no object.
        /// </summary>
        public void SelectObject(MouseButtonEventArgs e)
        {
            if (MarkingControl.CurrentMarkupTool == null)
                return;

            if (MarkingControl.CurrentMarkupTool.MarkingControl == null)
                return;

            var path = e.OriginalSource as Path;
            if (path != null && path.Tag != null)
            {
                var wrapper = path.Tag as PathWrapper;

                // FirstOrDefault on the dictionary returns a default pair with a null Value when
                // nothing matches, and the next test catches that case.
                var element = MarkingControl.CurrentMarkupTool.MarkingControl.CanvasVisualObjects._visualObjects
                        .FirstOrDefault(v => v.Value == wrapper);

                if (element.Value != null)
                {
                    AvsProject.CurrentProject.ActiveObjects.SelectedItem = element.Key;
                }
            }
            else
            {
                Point position = e.GetPosition(MarkingControl.CurrentMarkupTool.MarkingControl.CanvasMarkup);

                // Negative coordinates are rejected before the int casts index the matrix. The
                // casts truncate toward zero, so -0.5 would otherwise become cell 0.
                if (position.X < 0 || position.Y < 0)
                {
                    return;
                }

                var objectId = MarkingControl.CurrentMarkupTool.MarkingControl.CanvasMarkup.Matrix[(int) position.X, (int) position.Y];
                if (objectId != 0)
                {
                    // The first active object with that ID becomes the selection. An ID that
                    // matches no object leaves the selection unchanged.
                    for (int i = 0; i < AvsProject.CurrentProject.ActiveObjects.Count; i++)
                    {
                        if (AvsProject.CurrentProject.ActiveObjects[i].ID == objectId)
                        {
                            AvsProject.CurrentProject.ActiveObjects.SelectedItem = AvsProject.CurrentProject.ActiveObjects[i];
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A canvas press only selects here; the resize handlers for the canvas act only while the
        /// canvas itself holds capture.
        /// </summary>
        protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectObject(e);
        }

        /// <summary>
        /// Removes every marker whose ID equals the selected object's ID in absolute value, so
        /// negative IDs for the same object are removed too. It then adds a new Marker built from
        /// _locationMarker.
        /// </summary>
        private void SetMarker()
        {
            // The matches are copied to an array first, so the removals do not change the
            // collection while the query is still enumerating it.
            Marker[] markers = _markingControl.CanvasMarkup.Matrix.Markers.Where(
                marker => Math.Abs(marker.IdActiveObject) == _selectedObject.ID).ToArray();

            for (int i = 0; i < markers.Length; i++)
            {
                _markingControl.CanvasMarkup.Matrix.Markers.Remove(markers[i]);
            }

            _markingControl.CanvasMarkup.Matrix.Markers.Add(new Marker(_locationMarker));
        }

        protected override void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
            {
                BuildSidebar(e);
            }
        }

        /// <summary>
        /// Gives the object a starting sidebar. A fresh marker for its ID replaces any existing
        /// ones, the band is sized from the point (100, 100), and the result is committed with the
        /// encoded matrix.
        /// </summary>
        public override void DrawDefault()
        {
            _startSidebarSize = 20;

            _locationMarker = new Marker()
            {
                    IdActiveObject = (short) _selectedObject.ID,
            };

            SetMarker();

            // With location Right, (100, 100) gives size 100; with Left, the media width minus
            // 100. In Percent mode the size is further divided by one percent of the width, so a
            // width of 800 gives 12.5, stored as 12.
            BuildSidebar(new Point(100, 100));

            var properties = new Dictionary<string, object>();
            properties.Add("SidebarSize", _selectedObject.SidebarSize);

            // This first commit sends the size as built.
            _batchCommand.Execute(new object[] { _markingControl.CanvasMarkup.Matrix.Encode(), properties });

            // The second commit repeats the restore-then-commit pattern of the button-up handlers,
            // with 20 as the restored prior value.
            properties = new Dictionary<string, object>();
            properties.Add("SidebarSize", _selectedObject.SidebarSize);
            _selectedObject.SidebarSize = _startSidebarSize;

            _batchCommand.Execute(new object[] { _markingControl.CanvasMarkup.Matrix.Encode(), properties });
        }

        protected override void CanvasVisualObjects_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a canvas-captured resize with the same steps as the pivot button-up handler,
            // except that e.Handled is not set.
            if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
            {
                ReleaseMouse();

                var properties = new Dictionary<string, object>();
                properties.Add("SidebarSize", _selectedObject.SidebarSize);
                _selectedObject.SidebarSize = _startSidebarSize;

                if (_selectedObject.SidebarBehaviour == EnableBehaviour.Static)
                {
                    _batchCommand.Execute(new object[] { _markingControl.CanvasMarkup.Matrix.Encode(), properties });
                }
                else
                {
                    _changeActiveObjectProperties.Execute(properties);
                }
            }
        }

        /// <summary>
        /// Converts the cursor position into a sidebar size, clamps it, stores it, and in Static
        /// mode moves the object's marker to match.
        /// </summary>
        private void BuildSidebar(MouseEventArgs e)
        {
            // Size is the distance from the band's anchored edge to the cursor: from the right
            // edge for Left, X for Right, Y for Top, and from the bottom edge for Bottom. In
            // Percent mode it is divided by one percent of that dimension, e.g. X 200 on an
            // 800-wide media area gives 25 for Right.
            Point position = e.GetPosition(_markingControl.CanvasVisualObjects);
            double size = 0;

            switch (_selectedObject.SidebarLocation)
            {
                case ActiveObjectSidebarLocation.Left:
                    size = _markingControl.CanvasVisualObjects.MediaElementWidth - position.X;

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size /= _markingControl.CanvasVisualObjects.MediaElementWidth / 100;
                    }

                    break;

                case ActiveObjectSidebarLocation.Right:
                    size = position.X;

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size /= _markingControl.CanvasVisualObjects.MediaElementWidth / 100;
                    }

                    break;

                case ActiveObjectSidebarLocation.Top:
                    size = position.Y;

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size /= _markingControl.CanvasVisualObjects.MediaElementHeight / 100;
                    }

                    break;

                case ActiveObjectSidebarLocation.Bottom:
                    size = _markingControl.CanvasVisualObjects.MediaElementHeight - position.Y;

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size /= _markingControl.CanvasVisualObjects.MediaElementHeight / 100;
                    }

                    break;
            }

            // A cursor past the anchored edge gives a negative size, which is floored to 0. The
            // upper bound that follows uses the MediaElement's actual height for Top and Bottom
            // and its actual width for Left and Right.
            if (size < 0)
            {
                size = 0;
            }

            switch (_selectedObject.SidebarLocation)
            {
                case ActiveObjectSidebarLocation.Bottom:
                    if (size > _markingControl.MediaElement.ActualHeight)
                    {
                        size = _markingControl.MediaElement.ActualHeight;
                    }

                    break;

                case ActiveObjectSidebarLocation.Top:
                    if (size > _markingControl.MediaElement.ActualHeight)
                    {
                        size = _markingControl.MediaElement.ActualHeight;
                    }

                    break;

                case ActiveObjectSidebarLocation.Right:
                    if (size > _markingControl.MediaElement.ActualWidth)
                    {
                        size = _markingControl.MediaElement.ActualWidth;
                    }

                    break;

                case ActiveObjectSidebarLocation.Left:
                    if (size > _markingControl.MediaElement.ActualWidth)
                    {
                        size = _markingControl.MediaElement.ActualWidth;
                    }
                    break;
            }

            if (_selectedObject.SidebarSizeType != VisualObjectSizeType.Percent)
            {
                // Pixel sizes are stored in video pixels, against the width for Left and Right and
                // the height for Top and Bottom. For example, 200 px * 1920 / 960 = 400. The cast
                // truncates.
                _selectedObject.SidebarSize = (int) (_selectedObject.SidebarLocation == ActiveObjectSidebarLocation.Top || _selectedObject.SidebarLocation == ActiveObjectSidebarLocation.Bottom
                    ? size * MarkingControl.SelectedVideo.VideoHeight / MarkingControl.MediaElement.ActualHeight
                    : size * MarkingControl.SelectedVideo.VideoWidth / MarkingControl.MediaElement.ActualWidth);
            }
            else
            {
                // Percent sizes are stored as whole percents; 25.9 becomes 25.
                _selectedObject.SidebarSize = (int) size;
            }

            if (_selectedObject.SidebarBehaviour == EnableBehaviour.Static)
            {
                // The marker goes to the matrix cell under the cursor, with the coordinate along
                // the band's length set to 0. That is Y for Left and Right and X for Top and
                // Bottom, so only the distance across the band is kept.
                PointT<int> pos = GetMatrixPosition(e);

                switch (_selectedObject.SidebarLocation)
                {
                    case ActiveObjectSidebarLocation.Left:
                        pos.Y = 0;
                        break;

                    case ActiveObjectSidebarLocation.Right:
                        pos.Y = 0;
                        break;

                    case ActiveObjectSidebarLocation.Bottom:
                        pos.X = 0;
                        break;

                    case ActiveObjectSidebarLocation.Top:
                        pos.X = 0;
                        break;
                }

                var p = new Point(pos.X, pos.Y);

                // A marker is created on demand when UpdatePivots found none with the object's ID.
                if (_locationMarker == null)
                {
                    _locationMarker = new Marker()
                                          {
                                              IdActiveObject = (short) _selectedObject.ID,
                                          };
                }

                MoveMarker(ref p, _locationMarker);
            }

            // Both canvases are redrawn and the pivots re-placed after every size change.
            _markingControl.CanvasMarkup.DrawMarkup();
            _markingControl.CanvasVisualObjects.DrawMarkup();
            UpdatePivots();
        }

        /// <summary>
        /// Point overload used by DrawDefault. It derives the size the same way but stores it
        /// without the MediaElement clamp or video-pixel scaling. For Static sidebars, it takes the
        /// marker cell straight from the point instead of calling GetMatrixPosition.
        /// </summary>
        private void BuildSidebar(Point position)
        {
            var pos = position;
            double size = 0;

            switch (_selectedObject.SidebarLocation)
            {
                case ActiveObjectSidebarLocation.Left:
                    size = _markingControl.CanvasVisualObjects.MediaElementWidth - pos.X;

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size /= _markingControl.CanvasVisualObjects.MediaElementWidth / 100;
                    }

                    break;

                case ActiveObjectSidebarLocation.Right:
                    size = pos.X;

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size /= _markingControl.CanvasVisualObjects.MediaElementWidth / 100;
                    }

                    break;

                case ActiveObjectSidebarLocation.Top:
                    size = pos.Y;

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size /= _markingControl.CanvasVisualObjects.MediaElementHeight / 100;
                    }

                    break;

                case ActiveObjectSidebarLocation.Bottom:
                    size = _markingControl.CanvasVisualObjects.MediaElementHeight - pos.Y;

                    if (_selectedObject.SidebarSizeType == VisualObjectSizeType.Percent)
                    {
                        size /= _markingControl.CanvasVisualObjects.MediaElementHeight / 100;
                    }

                    break;
            }

            if (size < 0)
            {
                size = 0;
            }

            _selectedObject.SidebarSize = (int) size;

            if (_selectedObject.SidebarBehaviour == EnableBehaviour.Static)
            {
                // The casts truncate, so (100.7, 100) becomes cell (100, 100) before one axis is
                // zeroed.
                var abspos = new PointT<int>((int) position.X, (int) position.Y);

                switch (_selectedObject.SidebarLocation)
                {
                    case ActiveObjectSidebarLocation.Left:
                        abspos.Y = 0;
                        break;

                    case ActiveObjectSidebarLocation.Right:
                        abspos.Y = 0;
                        break;

                    case ActiveObjectSidebarLocation.Bottom:
                        abspos.X = 0;
                        break;

                    case ActiveObjectSidebarLocation.Top:
                        abspos.X = 0;
                        break;
                }

                var p = new Point(abspos.X, abspos.Y);

                if (_locationMarker == null)
                {
                    _locationMarker = new Marker()
                                          {
                                              IdActiveObject = (short) _selectedObject.ID,
                                          };
                }

                MoveMarker(ref p, _locationMarker);
            }

            _markingControl.CanvasMarkup.DrawMarkup();
            _markingControl.CanvasVisualObjects.DrawMarkup();
            UpdatePivots();
        }

        protected override void CanvasVisualObjects_MouseEnter(object sender, MouseEventArgs e)
        {
            // UpdateMarkingControl clears the cursor image source, so entering the canvas with no
            // image set hides the cursor image.
            if (_markingControl.CursorImage.Source == null)
            {
                _markingControl.HideCursorImage();
            }
        }

        public override void StopMarking()
        {
        }

        protected override void UpdateMarkingControl()
        {
            // Handlers on any earlier path are removed first, so repeated calls do not stack them
            // on the same Path.
            base.UpdateMarkingControl();

            if (_pathWrapper != null)
            {
                _pathWrapper.Path.MouseEnter -= PathMouseEnter;
                _pathWrapper.Path.MouseLeave -= PathMouseLeave;
                _pathWrapper.Path.MouseLeftButtonDown -= PathMouseLeftButtonDown;
                _pathWrapper.Path.MouseMove -= PathMouseMove;
                _pathWrapper.Path.MouseLeftButtonUp -= PathMouseLeftButtonUp;
            }

            if (_markingControl != null && _selectedObject != null)
            {
                _markingControl.CursorImage.Source = null;

                // An object with no sidebar is first given an OnClick sidebar sized at 30 percent,
                // applied through the properties command.
                if (_selectedObject.SidebarBehaviour == EnableBehaviour.None)
                {
                    var properties = new Dictionary<string, object>();
                    properties.Add("SidebarBehaviour", EnableBehaviour.OnClick);
                    properties.Add("SidebarSizeType", VisualObjectSizeType.Percent);
                    properties.Add("SidebarSize", 30);
                    _changeActiveObjectProperties.Execute(properties);
                }

                DrawDefaultIfStaticWithoutMarker(_selectedObject.SidebarBehaviour);

                // Path events are hooked only if the canvas already holds a wrapper for the
                // selected object. Dragging the band to another side depends on these handlers.
                if (_markingControl.CanvasVisualObjects._visualObjects.ContainsKey(_selectedObject))
                {
                    _pathWrapper = _markingControl.CanvasVisualObjects._visualObjects[_selectedObject];
                    _pathWrapper.Path.MouseEnter += PathMouseEnter;
                    _pathWrapper.Path.MouseLeave += PathMouseLeave;
                    _pathWrapper.Path.MouseLeftButtonDown += PathMouseLeftButtonDown;
                    _pathWrapper.Path.MouseMove += PathMouseMove;
                    _pathWrapper.Path.MouseLeftButtonUp += PathMouseLeftButtonUp;
                }
            }
        }
    }
}
