/*
 * Edits the popup of the selected active object on the marking control. Eight edge and corner
 * pivots resize it, dragging its outline path or the manual-tracking pivot moves it, and an anchor
 * pivot moves the pointer end of Dialog and Think popups. Static popups keep their position as
 * markers in the markup matrix: the location marker carries the object ID and the anchor marker
 * carries the negated ID. Other behaviours keep video coordinates on the object. Each drag records
 * start values on press, writes live values and redraws on move, then on release puts the object
 * back to its start values and submits the new ones through a command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
	public class PopupSelectionTool : VisualObjectSelectionBase
	{
		/// <summary>
		/// Marker for the popup's anchor point in matrix cells, identified by the negated object
		/// ID. It is null unless the popup is Dialog or Think.
		/// </summary>
		protected Markup.Marker _anchorMarker;

		/// <summary>
		/// Canvas location of the LeftTop pivot, taken on pivot press. Edge drags use its X or Y to
		/// keep the axis that is not being dragged fixed.
		/// </summary>
		private Point _leftTop;

		/// <summary>
		/// Offset from the cursor's matrix cell to the location marker, taken on press. Adding it
		/// back on each move keeps the grab point under the cursor instead of snapping the marker's
		/// corner to it.
		/// </summary>
		private Markup.PointT<int> _mouseDeltaMatrix;
		/// <summary>
		/// Offset in video coordinates from the cursor to the popup's left top, taken on path press
		/// for non-Static popups.
		/// </summary>
		private Point _mouseDeltaVideo;

		/// <summary>
		/// Offset of the anchor marker from the location marker in matrix cells.
		/// </summary>
		private Markup.PointT<int> _anchorDeltaMatrix;
		/// <summary>
		/// Offset of the anchor from the left top in video coordinates. It is taken on path press
		/// and keeps the anchor moving with the body, and it is also used to rebuild the pre-drag
		/// anchor on release.
		/// </summary>
		private Point _anchorDeltaVideo;

		/// <summary>
		/// Popup size at press, always held in pixels even for Percent popups. Release uses it to
		/// put the object back before submitting the new size.
		/// </summary>
		private Markup.SizeT<int> _startPopupSize;


		public PopupSelectionTool()
			: base()
		{
			// The anchor pivot is the one pivot this tool adds to the base set. Its mouse handlers
			// are the same overrides the resize pivots use, and PivotMouseMove branches on
			// GrabType.Anchor.
			var pivot = new Pivot(GrabType.Anchor, new PivotAnchorPresenter());

			_pivots.Add(GrabType.Anchor, pivot);

			pivot.MouseLeftButtonDown += PivotMouseLeftButtonDown;
			pivot.MouseMove += PivotMouseMove;
			pivot.MouseLeftButtonUp += PivotMouseLeftButtonUp;
			pivot.MouseEnter += PivotMouseEnter;
			pivot.MouseLeave += PivotMouseLeave;

			pivot.HorizontalAlignment = HorizontalAlignment.Left;
			pivot.VerticalAlignment = VerticalAlignment.Top;
			// A ZIndex of 200 draws the anchor pivot above siblings in the same panel that have a
			// lower ZIndex.
			pivot.SetValue(Panel.ZIndexProperty, 200);
		}

		/// <summary>
		/// Starts a pivot drag. It records the start size and start point so that release can
		/// restore them, picks the opposite pivot as the fixed flip point, and captures the mouse.
		/// Nothing starts when the selected object is blocked.
		/// </summary>
		protected override void PivotMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_selectedObject != null && !_selectedObject.IsNotBlocked) return;
			var pivot = (Pivot)sender;
			_dragStartPointMatrix = GetMatrixPosition(e);

			// Percent sizes are converted to pixels here, so _startPopupSize is in pixels whatever
			// the size type. The start point is the anchor for the anchor pivot and the left top
			// for any other pivot.
			if (_selectedObject != null && _selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
			{
				_startPopupSize = new Markup.SizeT<int>(
					_selectedObject.ConvertSizePercentsToPixels(_selectedObject.PopupWidth, Orientation.Horizontal),
					_selectedObject.ConvertSizePercentsToPixels(_selectedObject.PopupHeight, Orientation.Vertical));

				if (pivot.GrabType == GrabType.Anchor)
				{
					_dragStartPointVideo = new Point(_selectedObject.PopupAnchorX, _selectedObject.PopupAnchorY);
				}
				else
				{
					_dragStartPointVideo = new Point(_selectedObject.PopupLeftTopX, _selectedObject.PopupLeftTopY);
				}
			}
			else if (_selectedObject != null)
			{
				_startPopupSize = new Markup.SizeT<int>(_selectedObject.PopupWidth, _selectedObject.PopupHeight);

				if (pivot.GrabType == GrabType.Anchor)
				{
					_dragStartPointVideo = new Point(_selectedObject.PopupAnchorX, _selectedObject.PopupAnchorY);
				}
				else
				{
					_dragStartPointVideo = new Point(_selectedObject.PopupLeftTopX, _selectedObject.PopupLeftTopY);
				}
			}

			// The flip point is the pivot opposite the grabbed one. A corner uses the diagonal
			// corner and an edge uses the facing edge. Anchor has no case, so the flip point keeps
			// its previous value.
			switch (pivot.GrabType)
			{
				case GrabType.LeftTop:
					_flipPointCanvasVisualObjects = _pivots[GrabType.RightBottom].Location;
					break;
				case GrabType.Top:
					_flipPointCanvasVisualObjects = _pivots[GrabType.Bottom].Location;
					break;
				case GrabType.RightTop:
					_flipPointCanvasVisualObjects = _pivots[GrabType.LeftBottom].Location;
					break;
				case GrabType.Right:
					_flipPointCanvasVisualObjects = _pivots[GrabType.Left].Location;
					break;
				case GrabType.RightBottom:
					_flipPointCanvasVisualObjects = _pivots[GrabType.LeftTop].Location;
					break;
				case GrabType.Bottom:
					_flipPointCanvasVisualObjects = _pivots[GrabType.Top].Location;
					break;
				case GrabType.LeftBottom:
					_flipPointCanvasVisualObjects = _pivots[GrabType.RightTop].Location;
					break;
				case GrabType.Left:
					_flipPointCanvasVisualObjects = _pivots[GrabType.Right].Location;
					break;
			}
			// The flip point is passed through CalculateIntPoint and then truncated into
			// _flipPointMatrix.
			CalculateIntPoint(ref _flipPointCanvasVisualObjects);
			_flipPointMatrix = new Markup.PointT<int>(
				(int)_flipPointCanvasVisualObjects.X,
				(int)_flipPointCanvasVisualObjects.Y);

			_leftTop = _pivots[GrabType.LeftTop].Location;

			CaptureMouse(pivot);

			e.Handled = true;
		}

		/// <summary>
		/// Resizes the popup or moves the anchor while a pivot holds capture. Moves over pivots
		/// that do not hold capture are ignored.
		/// </summary>
		protected override void PivotMouseMove(object sender, MouseEventArgs e)
		{
			var pivot = (Pivot)sender;
			if (pivot == _mouseCaptureControl)
			{
				Markup.PointT<int> location = GetMatrixPosition(e);

				Rect rect;

				// The cursor is clamped to the media element bounds, so a pivot cannot be dragged
				// past the edge of the video. For example, with a width of 960 an X of 1010
				// becomes 960 and an X of -5 becomes 0.
				Point point = e.GetPosition(_markingControl.CanvasVisualObjects);

				if (point.X < 0)
					point.X = 0;
				else if (point.X > _markingControl.CanvasMarkup.MediaElementWidth)
					point.X = _markingControl.CanvasMarkup.MediaElementWidth;

				if (point.Y < 0)
					point.Y = 0;
				else if (point.Y > _markingControl.CanvasMarkup.MediaElementHeight)
					point.Y = _markingControl.CanvasMarkup.MediaElementHeight;

				switch (pivot.GrabType)
				{
					case GrabType.LeftTop:
						// A Rect built from two points spans both of them in any order. Dragging
						// LeftTop past the fixed RightBottom point therefore flips the popup
						// instead of giving a negative width.
						rect = new Rect(_flipPointCanvasVisualObjects, point);

						if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
						{
							rect.Width = _selectedObject.ConvertSizePixelsToPercents(rect.Width, Orientation.Horizontal);
							rect.Height = _selectedObject.ConvertSizePixelsToPercents(rect.Height, Orientation.Vertical);
						}
						BuildPopup(ref rect);
						break;
					case GrabType.Top:
						// A top-edge drag changes only the vertical span. X comes from _leftTop,
						// and the width is the current PopupWidth scaled from video to screen. For
						// example, 200 × 960 / 1920 gives 100.
						var topY = Math.Min(_flipPointCanvasVisualObjects.Y, point.Y);

						rect = new Rect(
							_leftTop.X,
							topY,
							(_markingControl.SelectedActiveObject.PopupWidth * MarkingControl.MediaElement.ActualWidth / MarkingControl.SelectedVideo.VideoWidth),
							Math.Max(_flipPointCanvasVisualObjects.Y, point.Y) - topY);

						if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
						{
							rect.Height = _selectedObject.ConvertSizePixelsToPercents(rect.Height, Orientation.Vertical);
						}
						BuildPopup(ref rect);
						break;
					case GrabType.RightTop:
						rect = new Rect(_flipPointCanvasVisualObjects, point);

						if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
						{
							rect.Width = _selectedObject.ConvertSizePixelsToPercents(rect.Width, Orientation.Horizontal);
							rect.Height = _selectedObject.ConvertSizePixelsToPercents(rect.Height, Orientation.Vertical);
						}
						BuildPopup(ref rect);
						break;
					case GrabType.Right:
						// A right-edge drag changes only the horizontal span. Y comes from
						// _leftTop, and the height is the current PopupHeight scaled from video to
						// screen.
						var leftX = Math.Min(_flipPointCanvasVisualObjects.X, point.X);
						rect = new Rect(
							leftX,
							_leftTop.Y,
							Math.Max(_flipPointCanvasVisualObjects.X, point.X) - leftX,
							(_markingControl.SelectedActiveObject.PopupHeight * MarkingControl.MediaElement.ActualHeight / MarkingControl.SelectedVideo.VideoHeight));

						if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
						{
							rect.Width = _selectedObject.ConvertSizePixelsToPercents(rect.Width, Orientation.Horizontal);
						}
						BuildPopup(ref rect);
						break;
					case GrabType.RightBottom:
						rect = new Rect(_flipPointCanvasVisualObjects, point);

						if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
						{
							rect.Width = _selectedObject.ConvertSizePixelsToPercents(rect.Width, Orientation.Horizontal);
							rect.Height = _selectedObject.ConvertSizePixelsToPercents(rect.Height, Orientation.Vertical);
						}
						BuildPopup(ref rect);
						break;
					case GrabType.Bottom:
						// Same as the Top case, but the fixed point is the top edge and the cursor
						// moves the bottom.
						var leftPointY = Math.Min(_flipPointCanvasVisualObjects.Y, point.Y);
						rect = new Rect(
							_leftTop.X,
							leftPointY,
							(_markingControl.SelectedActiveObject.PopupWidth * MarkingControl.MediaElement.ActualWidth / MarkingControl.SelectedVideo.VideoWidth),
							Math.Max(_flipPointCanvasVisualObjects.Y, point.Y) - leftPointY);

						if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
						{
							rect.Height = _selectedObject.ConvertSizePixelsToPercents(rect.Height, Orientation.Vertical);
						}
						BuildPopup(ref rect);
						break;
					case GrabType.LeftBottom:
						rect = new Rect(_flipPointCanvasVisualObjects, point);

						if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
						{
							rect.Width = _selectedObject.ConvertSizePixelsToPercents(rect.Width, Orientation.Horizontal);
							rect.Height = _selectedObject.ConvertSizePixelsToPercents(rect.Height, Orientation.Vertical);
						}
						BuildPopup(ref rect);
						break;
					case GrabType.Left:
						// Same as the Right case, but the fixed point is the right edge and the
						// cursor moves the left.
						var topPointX = Math.Min(_flipPointCanvasVisualObjects.X, point.X);
						rect = new Rect(
							topPointX,
							_leftTop.Y,
							Math.Max(_flipPointCanvasVisualObjects.X, point.X) - topPointX,
							(_markingControl.SelectedActiveObject.PopupHeight * MarkingControl.MediaElement.ActualHeight / MarkingControl.SelectedVideo.VideoHeight));

						if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
						{
							rect.Width = _selectedObject.ConvertSizePixelsToPercents(rect.Width, Orientation.Horizontal);
						}
						BuildPopup(ref rect);
						break;
					case GrabType.Anchor:
						// In Static the anchor is a marker moved in matrix coordinates.
						// Otherwise it is stored as video coordinates on the object.
						if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
						{
							var anchorMatrixPoint = new Point(location.X, location.Y);
							MoveMarker(ref anchorMatrixPoint, _anchorMarker);
							SetMarkers();
						}
						else
						{
							// GetVideoPosition converts the clamped canvas point to video
							// coordinates. The anchor is written straight onto the object, and
							// release reverts it before submitting.
							var p = GetVideoPosition(point);
							_selectedObject.PopupAnchorX = (int)p.X;
							_selectedObject.PopupAnchorY = (int)p.Y;
						}
						_markingControl.CanvasMarkup.DrawMarkup();
						_markingControl.CanvasVisualObjects.DrawMarkup();
						UpdatePivots();
						break;
				}
			}
		}

		/// <summary>
		/// Writes a rectangle given in visual-object canvas units onto the object. The width and
		/// height are scaled from screen to video, and the left top goes to the location marker in
		/// Static or to video coordinates otherwise. It then redraws both canvases and repositions
		/// the pivots. For example, with VideoWidth 1920 and ActualWidth 960 a width of 100 becomes
		/// PopupWidth 200.
		/// </summary>
		private void BuildPopup(ref Rect rect)
		{
			var topLeft = new Point(rect.Left, rect.Top);
			_selectedObject.PopupWidth = (int)(rect.Width * MarkingControl.SelectedVideo.VideoWidth / MarkingControl.MediaElement.ActualWidth);
			_selectedObject.PopupHeight = (int)(rect.Height * MarkingControl.SelectedVideo.VideoHeight / MarkingControl.MediaElement.ActualHeight);

			// The rect's position is not scaled; only its size is. Callers must pass the top left
			// in CanvasVisualObjects coordinates.
			if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
			{
				// In Static the popup's position is a marker in markup-canvas coordinates. The
				// point is mapped there and truncated to whole matrix cells before the marker is
				// moved.
				var transform = _markingControl.CanvasVisualObjects.TransformToVisual(_markingControl.CanvasMarkup);
				topLeft = transform.Transform(topLeft);
				topLeft.X = (int)topLeft.X;
				topLeft.Y = (int)topLeft.Y;
				MoveMarker(ref topLeft, _locationMarker);
				SetMarkers();
			}
			else
			{
				topLeft = GetVideoPosition(topLeft);
				_selectedObject.PopupLeftTopX = (int)topLeft.X;
				_selectedObject.PopupLeftTopY = (int)topLeft.Y;
			}
			_markingControl.CanvasMarkup.DrawMarkup();
			_markingControl.CanvasVisualObjects.DrawMarkup();
			UpdatePivots();
		}

		/// <summary>
		/// Ends a pivot drag. The values that are live now go into args, the object is put back to
		/// its values from press, and the args are then submitted through a command rather than
		/// left set directly on the object.
		/// </summary>
		protected override void PivotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_mouseCaptureControl == sender)
			{
				ReleaseMouse();

				var args = new Dictionary<string, object>();

				args.Add("PopupWidth", _selectedObject.PopupWidth);
				args.Add("PopupHeight", _selectedObject.PopupHeight);

				if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
				{
					// _startPopupSize is in pixels, so for Percent popups it is converted back to
					// percent before being restored.
					_selectedObject.PopupWidth = _selectedObject.ConvertSizePixelsToPercents(_startPopupSize.Width, Orientation.Horizontal);
					_selectedObject.PopupHeight = _selectedObject.ConvertSizePixelsToPercents(_startPopupSize.Height, Orientation.Vertical);
				}
				else
				{
					_selectedObject.PopupWidth = _startPopupSize.Width;
					_selectedObject.PopupHeight = _startPopupSize.Height;
				}

				// In Static the position is already in the matrix, so the encoded matrix is
				// submitted together with the size.
				if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
				{
					_batchCommand.Execute(new object[]
                    {
                        _markingControl.CanvasMarkup.Matrix.Encode(),
                        args
                    });
				}
				else
				{
					// An anchor drag submits only the anchor coordinates. Clearing args drops the
					// size that was added above.
					if (sender == _pivots[GrabType.Anchor])
					{
						args.Clear();
						args.Add("PopupAnchorX", _selectedObject.PopupAnchorX);
						args.Add("PopupAnchorY", _selectedObject.PopupAnchorY);
						_selectedObject.PopupAnchorX = (int)_dragStartPointVideo.X;
						_selectedObject.PopupAnchorY = (int)_dragStartPointVideo.Y;
					}
					else
					{
						args.Add("PopupLeftTopX", _selectedObject.PopupLeftTopX);
						args.Add("PopupLeftTopY", _selectedObject.PopupLeftTopY);
						_selectedObject.PopupLeftTopX = (int)_dragStartPointVideo.X;
						_selectedObject.PopupLeftTopY = (int)_dragStartPointVideo.Y;
					}
					_changeActiveObjectProperties.Execute(args);
				}

				// _isNeedHideCursorImage is set when the pointer left the pivot during the drag,
				// so the cursor image is hidden now that capture is released.
				if (_isNeedHideCursorImage)
				{
					if (_markingControl != null)
					{
						_markingControl.HideCursorImage();
					}
					_isNeedHideCursorImage = false;
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// Coming back onto the captured pivot cancels the pending hide of the cursor image.
		/// </summary>
		protected override void PivotMouseEnter(object sender, MouseEventArgs e)
		{
			base.PivotMouseEnter(sender, e);
			if (_mouseCaptureControl == sender)
			{
				_isNeedHideCursorImage = false;
			}
		}

		/// <summary>
		/// Leaving a pivot while it holds capture defers hiding the cursor image until release.
		/// </summary>
		protected override void PivotMouseLeave(object sender, MouseEventArgs e)
		{
			base.PivotMouseLeave(sender, e);
			if (_mouseCaptureControl == sender)
			{
				_isNeedHideCursorImage = true;
			}
		}

		/// <summary>
		/// Places all pivots for the current popup, or hides them when nothing is selected. The
		/// anchor pivot is shown only for Dialog and Think popups, and its location comes from the
		/// object's anchor or from the anchor marker, depending on behaviour.
		/// </summary>
		protected override void UpdatePivots()
		{
			if (_selectedObject == null)
			{
				HidePivots();
				return;
			}
			Point location;

			// OnClick and OnHover popups keep their position as video coordinates on the object,
			// while Static popups take it from the markers in the matrix.
			if (_selectedObject.PopupBehaviour == EnableBehaviour.OnHover ||
				_selectedObject.PopupBehaviour == EnableBehaviour.OnClick)
			{
				/* split/parallel functionality */

				switch (_selectedObject.PopupType)
				{
					// Default and Transparent popups have no pointer, so the anchor pivot is
					// collapsed.
					case ActiveObjectPopupType.Default:
					case ActiveObjectPopupType.Transparent:
						_pivots[GrabType.Anchor].Visibility = Visibility.Collapsed;
						break;
					case ActiveObjectPopupType.Dialog:
					case ActiveObjectPopupType.Think:
						location = new Point(_selectedObject.PopupAnchorX, _selectedObject.PopupAnchorY);
						_pivots[GrabType.Anchor].Location = _markingControl.CanvasVisualObjects.VideoToScreen(location);
						_pivots[GrabType.Anchor].Visibility = Visibility.Visible;
						break;
				}

				location = new Point(_selectedObject.PopupLeftTopX, _selectedObject.PopupLeftTopY);
				location = _markingControl.CanvasVisualObjects.VideoToScreen(location);
				UpdatePivotsToRectangle(location);
			}
			else if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
			{
				/* over mask functionality */

				GetMarkers();

				// A Static popup with no location marker in the matrix has nothing to place, so
				// the pivots are hidden.
				if (_locationMarker == null)
				{
					HidePivots();
					return;
				}

				location = new Point(_locationMarker.X, _locationMarker.Y);
				location = _markingControl.CanvasVisualObjects.MatrixToScreen(location);

				switch (_selectedObject.PopupType)
				{
					case ActiveObjectPopupType.Default:
					case ActiveObjectPopupType.Transparent:
						_pivots[GrabType.Anchor].Visibility = Visibility.Collapsed;
						break;
					case ActiveObjectPopupType.Dialog:
					case ActiveObjectPopupType.Think:
						_pivots[GrabType.Anchor].Visibility = Visibility.Visible;
						// When a Dialog or Think popup has no anchor marker, one is created on the
						// location marker's cell and added straight to the matrix markers.
						if (_anchorMarker == null)
						{
							_anchorMarker = new Markup.Marker
								{
									IdActiveObject = (short)-_selectedObject.ID,
									X = _locationMarker.X,
									Y = _locationMarker.Y
								};
							_markingControl.CanvasMarkup.Matrix.Markers.Add(_anchorMarker);
							_markingControl.CanvasMarkup.DrawMarkup();
							_markingControl.CanvasVisualObjects.DrawMarkup();
						}
						var anchorLocation = new Point(_anchorMarker.X, _anchorMarker.Y);
						anchorLocation = _markingControl.CanvasVisualObjects.MatrixToScreen(anchorLocation);
						_pivots[GrabType.Anchor].Location = anchorLocation;
						break;
				}

				UpdatePivotsToRectangle(location);
			}
		}

		/// <summary>
		/// Builds the markers this tool contributes: the location marker with the object ID, plus
		/// an anchor marker with the negated ID for Dialog and Think. Both are new instances. The
		/// location coordinates are cast to ushort, while the anchor coordinates go through
		/// Math.Abs and Convert.ToUInt16, which throws OverflowException above 65535.
		/// </summary>
		protected override IList<Markup.Marker> GetMarkersList()
		{
			var res = new List<Markup.Marker>
			{
				new Markup.Marker
				{
					IdActiveObject = (short)_selectedObject.ID,
					X = (ushort)_locationMarker.X,
					Y = (ushort)_locationMarker.Y,
				}
			};

			if (_selectedObject.PopupType == ActiveObjectPopupType.Dialog ||
				_selectedObject.PopupType == ActiveObjectPopupType.Think)
			{
				res.Add(new Markup.Marker
				{
					IdActiveObject = (short)-_selectedObject.ID,
					X = Convert.ToUInt16(Math.Abs(_anchorMarker.X)),
					Y = Convert.ToUInt16(Math.Abs(_anchorMarker.Y)),
				});
			}

			return res;
		}

		/// <summary>
		/// Lays the eight resize pivots and the manual-tracking pivot around a popup whose top left
		/// is the given screen point. The size is taken in video pixels and scaled to screen. For
		/// example, PopupWidth 200 with ActualWidth 960 and VideoWidth 1920 gives 100. The method
		/// returns without moving any pivot when the media element or selected video is null.
		/// </summary>
		private void UpdatePivotsToRectangle(Point location)
		{
			if (MarkingControl.MediaElement == null) return;
			if (MarkingControl.SelectedVideo == null) return;

			double width;
			double height;

			if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
			{
				width = _selectedObject.ConvertSizePercentsToPixels(_selectedObject.PopupWidth, Orientation.Horizontal);
				height = _selectedObject.ConvertSizePercentsToPixels(_selectedObject.PopupHeight, Orientation.Vertical);
			}
			else
			{
				width = _selectedObject.PopupWidth;
				height = _selectedObject.PopupHeight;
			}

			width *= MarkingControl.MediaElement.ActualWidth / MarkingControl.SelectedVideo.VideoWidth;
			height *= MarkingControl.MediaElement.ActualHeight / MarkingControl.SelectedVideo.VideoHeight;

			var rect = new Rect(location, new Size(width, height));

			// Edge pivots sit at the midpoints of their sides, and the manual-tracking pivot sits
			// at the centre.
			var half_width = rect.Width / 2.0;
			var half_height = rect.Height / 2.0;

			_pivots[GrabType.LeftTop].Location = new Point(rect.X, rect.Y);
			_pivots[GrabType.Top].Location = new Point(rect.X + half_width, rect.Y);
			_pivots[GrabType.RightTop].Location = new Point(rect.X + rect.Width, rect.Y);
			_pivots[GrabType.Right].Location = new Point(rect.Right, rect.Y + half_height);
			_pivots[GrabType.RightBottom].Location = new Point(rect.Right, rect.Bottom);
			_pivots[GrabType.Bottom].Location = new Point(rect.X + half_width, rect.Bottom);
			_pivots[GrabType.LeftBottom].Location = new Point(rect.X, rect.Bottom);
			_pivots[GrabType.Left].Location = new Point(rect.X, rect.Y + half_height);
			_pivots[GrabType.ManualTracking].Location = new Point(rect.X + half_width, rect.Y + half_height);

			// The anchor pivot's visibility is decided in UpdatePivots and is left alone here.
			// Taken together, the branches show the manual-tracking pivot exactly when
			// PopupBehaviour is Static, whatever the tool mode.
			foreach (var p in _pivots.Values)
			{
				if (p.GrabType == GrabType.Anchor)
				{
					/* ничего не делаем */
				}
				else if (p.GrabType == GrabType.ManualTracking &&
					(_selectedObject.PopupBehaviour != EnableBehaviour.Static ||
					VisualObjectToolMode != VisualObjectToolMode.ManualTracking))
				{
					if (_selectedObject.PopupBehaviour != EnableBehaviour.Static)
					{
						p.Visibility = Visibility.Collapsed;
					}
					else
					{
						p.Visibility = Visibility.Visible;
					}
				}
				else
				{
					p.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// The anchor pivot uses the Inside cursor image shifted by -16 on both axes instead of the
		/// base cursor for its grab type.
		/// </summary>
		protected override void UpdatePivotCursor(Pivot pivot)
		{
			base.UpdatePivotCursor(pivot);
			if (pivot.GrabType == GrabType.Anchor)
			{
				_markingControl.CursorImage.Source = _cursors[SelectionCursorType.Inside];
				_markingControl.CursorImageOffset.X = -16;
				_markingControl.CursorImageOffset.Y = -16;
			}
		}

		/// <summary>
		/// Selects the active object that was clicked. A click on a Path whose Tag is a PathWrapper
		/// is matched against the visual-object dictionary by value. Any other click reads the
		/// markup matrix cell under the pointer, where 0 means no object, and selects the first
		/// active object with that ID.
		/// </summary>
		public void SelectObject(MouseButtonEventArgs e)
		{
			if (MarkingControl.CurrentMarkupTool == null) return;
			if (MarkingControl.CurrentMarkupTool.MarkingControl == null) return;

			var path = e.OriginalSource as System.Windows.Shapes.Path;
			if (path != null && path.Tag != null)
			{
				var pathWrapper = path.Tag as PathWrapper;

				// FirstOrDefault returns a default pair with a null Value when nothing matches,
				// which is why Value is tested before the key is used.
				var pair = MarkingControl.CurrentMarkupTool.MarkingControl.CanvasVisualObjects._visualObjects.FirstOrDefault((v) => v.Value == pathWrapper);
				if (pair.Value != null)
				{
					AvsProject.CurrentProject.ActiveObjects.SelectedItem = pair.Key;
				}
			}
			else
			{
				var point = e.GetPosition(MarkingControl.CurrentMarkupTool.MarkingControl.CanvasMarkup);

				// Negative coordinates would index the matrix before its start, so the click is
				// ignored.
				if (point.X < 0 || point.Y < 0) return;

				// The markup canvas point is truncated to integers and used directly as the matrix
				// cell index.
				var id = MarkingControl.CurrentMarkupTool.MarkingControl.CanvasMarkup.Matrix[(int)point.X, (int)point.Y];
				if (id != 0)
				{
					for (int i = 0; i < AvsProject.CurrentProject.ActiveObjects.Count; ++i)
					{
						if (AvsProject.CurrentProject.ActiveObjects[i].ID == id)
						{
							AvsProject.CurrentProject.ActiveObjects.SelectedItem = AvsProject.CurrentProject.ActiveObjects[i];
							break;
						}
					}
				}
			}
		}

		protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			SelectObject(e);
		}

		/// <summary>
		/// Resets the popup to a default placement. It removes every marker of the object, adds a
		/// location marker at cell (1,1), and for Dialog and Think adds an anchor marker 10 cells
		/// below it. The markers are then rewritten, both canvases are redrawn and the pivots are
		/// updated.
		/// </summary>
		public override void DrawDefault()
		{
			// Math.Abs matches both the location marker (ID) and the anchor marker (negated ID).
			var markers = _markingControl.CanvasMarkup.Matrix.Markers
				.Where((marker) => Math.Abs(marker.IdActiveObject) == _selectedObject.ID)
				.ToArray();
			for (int i = 0; i < markers.Length; ++i)
			{
				_markingControl.CanvasMarkup.Matrix.Markers.Remove(markers[i]);
			}

			_dragStartPointMatrix = new Markup.PointT<int>(10, 10);
			_flipPointMatrix = _dragStartPointMatrix;

			_dragStartPointVideo = new Point(20, 20);
			_flipPointCanvasVisualObjects = _dragStartPointVideo;

			_locationMarker = new Markup.Marker();
			_locationMarker.IdActiveObject = (short)_selectedObject.ID;
			_locationMarker.X = 1;
			_locationMarker.Y = 1;
			_markingControl.CanvasMarkup.Matrix.Markers.Add(_locationMarker);
			if (_selectedObject.PopupType == ActiveObjectPopupType.Dialog ||
				_selectedObject.PopupType == ActiveObjectPopupType.Think)
			{
				_anchorMarker = new Markup.Marker();
				_anchorMarker.IdActiveObject = (short)-_selectedObject.ID;
				var anchorPoint = new Point(_locationMarker.X, _locationMarker.Y + 10);
				MoveMarker(ref anchorPoint, _anchorMarker);
				_anchorDeltaMatrix = new Markup.PointT<int>(0, 10);
				_markingControl.CanvasMarkup.Matrix.Markers.Add(_anchorMarker);
			}
			// When CurrentObjectMapList is null, the new matrix and a 30 by 40 size are submitted
			// before the markers are rewritten.
			if (_markingControl.CurrentObjectMapList == null)
			{
				var settings = new Dictionary<string, object>();
				settings.Add("PopupWidth", 30);
				settings.Add("PopupHeight", 40);
				_batchCommand.Execute(new object[]
				{
					_markingControl.CanvasMarkup.Matrix.Encode(),
					settings,
				});
			}
			SetMarkers();
			_markingControl.CanvasMarkup.DrawMarkup();
			_markingControl.CanvasVisualObjects.DrawMarkup();
			UpdatePivots();
			var popupSettings = new Dictionary<string, object>();
			popupSettings.Add("PopupWidth", 30);
			popupSettings.Add("PopupHeight", 40);
			// The object is given the 30 by 40 default size directly; the matrix and size are
			// submitted together through the batch command only in Static.
			_selectedObject.PopupWidth = 30;
			_selectedObject.PopupHeight = 40;
			if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
			{
				_batchCommand.Execute(new object[]
				{
					_markingControl.CanvasMarkup.Matrix.Encode(),
					popupSettings,
				});
			}
		}

		#region CanvasVisualObjects

		/// <summary>
		/// Draws out a popup while the visual-object canvas itself holds capture. The rectangle
		/// runs from the flip point to the cursor, and the cursor is not clamped here.
		/// </summary>
		protected override void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
		{
			if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
			{
				var location = GetMatrixPosition(e);

				Rect rect;

				var point = e.GetPosition(_markingControl.CanvasVisualObjects);

				rect = new Rect(_flipPointCanvasVisualObjects, point);

				// Percent popups get the width divided by one percent of the media width. For
				// example, 480 / (960 / 100) gives 50.
				if (_selectedObject.PopupSizeType == VisualObjectSizeType.Percent)
				{
					rect.Width = rect.Width / (_markingControl.CanvasVisualObjects.MediaElementWidth / 100.0);
					rect.Height = rect.Height / (_markingControl.CanvasVisualObjects.MediaElementHeight / 100.0);
				}

				BuildPopup(ref rect);

				// The anchor follows the new popup. In Static it goes to the location marker's
				// column, 10 cells below the cursor row. Otherwise it is set to the popup's left
				// top.
				if (_selectedObject.PopupType == ActiveObjectPopupType.Think ||
					_selectedObject.PopupType == ActiveObjectPopupType.Dialog)
				{
					if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
					{
					var anchorMatrixPoint = new Point(_locationMarker.X, location.Y + 10);
					MoveMarker(ref anchorMatrixPoint, _anchorMarker);
					}
					else
					{
						_selectedObject.PopupAnchorX = _selectedObject.PopupLeftTopX;
						_selectedObject.PopupAnchorY = _selectedObject.PopupLeftTopY;
					}
				}
			}
		}

		/// <summary>
		/// Ends a draw on the canvas. The live size, plus the position and anchor for non-Static
		/// popups, is put into args, the object is put back, and the args are submitted. The size
		/// is restored to _startPopupSize without any percent conversion.
		/// </summary>
		protected override void CanvasVisualObjects_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
			{
				ReleaseMouse();

				var args = new Dictionary<string, object>();

				args.Add("PopupWidth", _selectedObject.PopupWidth);
				args.Add("PopupHeight", _selectedObject.PopupHeight);

				_selectedObject.PopupWidth = _startPopupSize.Width;
				_selectedObject.PopupHeight = _startPopupSize.Height;

				if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
				{
					_batchCommand.Execute(new object[]
					{
						_markingControl.CanvasMarkup.Matrix.Encode(),
						args
					});
				}
				else
				{
					args.Add("PopupLeftTopX", _selectedObject.PopupLeftTopX);
					args.Add("PopupLeftTopY", _selectedObject.PopupLeftTopY);
					_selectedObject.PopupLeftTopX = (int)_dragStartPointVideo.X;
					_selectedObject.PopupLeftTopY = (int)_dragStartPointVideo.Y;

					if (_selectedObject.PopupType == ActiveObjectPopupType.Dialog ||
						_selectedObject.PopupType == ActiveObjectPopupType.Think)
					{
						args.Add("PopupAnchorX", _selectedObject.PopupAnchorX);
						args.Add("PopupAnchorY", _selectedObject.PopupAnchorY);
						// After the left top is restored, the anchor is reset to that restored
						// left top rather than to a stored anchor value.
						_selectedObject.PopupAnchorX = _selectedObject.PopupLeftTopX;
						_selectedObject.PopupAnchorY = _selectedObject.PopupLeftTopY;
					}

					_changeActiveObjectProperties.Execute(args);
				}
			}
		}

		/// <summary>
		/// With no cursor image source set, the custom cursor image is hidden on entering the
		/// canvas.
		/// </summary>
		protected override void CanvasVisualObjects_MouseEnter(object sender, MouseEventArgs e)
		{
			if (_markingControl.CursorImage.Source == null)
			{
				_markingControl.HideCursorImage();
			}
		}

		#endregion CanvasVisualObjects

		#region Path

		/// <summary>
		/// Shows the Inside cursor image over the popup outline, offset by -16 on both axes. When
		/// the path holds capture, this also cancels a pending hide.
		/// </summary>
		private void PathMouseEnter(object sender, MouseEventArgs e)
		{
			_markingControl.CursorImage.Source = _cursors[SelectionCursorType.Inside];
			_markingControl.UpdateCursorPosition(e);
			MarkingControl.CursorImageOffset.X = -16;
			MarkingControl.CursorImageOffset.Y = -16;
			_markingControl.ShowCursorImage();
			if (_mouseCaptureControl == _pathWrapper.Path)
			{
				_isNeedHideCursorImage = false;
			}
		}

		/// <summary>
		/// While the path holds capture, hiding is deferred to release; otherwise the image is
		/// hidden at once.
		/// </summary>
		private void PathMouseLeave(object sender, MouseEventArgs e)
		{
			if (_mouseCaptureControl == _pathWrapper.Path)
			{
				_isNeedHideCursorImage = true;
			}
			else
			{
				_markingControl.HideCursorImage();
			}
		}

		/// <summary>
		/// Starts moving the whole popup by its outline. It records how far the cursor is from the
		/// left top, in matrix cells for Static and in video coordinates otherwise, and how far the
		/// anchor is from the left top. For example, left top (100,50) with the cursor at (130,70)
		/// gives a delta of (-30,-20).
		/// </summary>
		private void PathMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_selectedObject != null && !_selectedObject.IsNotBlocked) return;
			CaptureMouse(_pathWrapper.Path);

			if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
			{
				_dragStartPointMatrix = GetMatrixPosition(e);
				_mouseDeltaMatrix = new Markup.PointT<int>(
					_locationMarker.X - _dragStartPointMatrix.X,
					_locationMarker.Y - _dragStartPointMatrix.Y);
				if (_anchorMarker != null)
				{
					_anchorDeltaMatrix = new Markup.PointT<int>(
						_anchorMarker.X - _locationMarker.X,
						_anchorMarker.Y - _locationMarker.Y);
				}
			}
			else
			{
				Point position = e.GetPosition(_markingControl.CanvasVisualObjects);
				position = GetVideoPosition(position);

				_mouseDeltaVideo = new Point(
					_selectedObject.PopupLeftTopX - position.X,
					_selectedObject.PopupLeftTopY - position.Y);

				// The left top at press is kept for release, which restores it before submitting
				// the new position.
				_dragStartPointVideo = new Point(_selectedObject.PopupLeftTopX, _selectedObject.PopupLeftTopY);

				if (_selectedObject.PopupType == ActiveObjectPopupType.Dialog ||
					_selectedObject.PopupType == ActiveObjectPopupType.Think)
				{
					_anchorDeltaVideo = new Point(
						_selectedObject.PopupAnchorX - _selectedObject.PopupLeftTopX,
						_selectedObject.PopupAnchorY - _selectedObject.PopupLeftTopY);
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Moves the popup while the path holds capture. Each move adds the press delta to the
		/// cursor position. Continuing the example, the cursor at (200,100) puts the left top at
		/// (170,80). In Static the result is clamped through CheckLocation and written to the
		/// location marker. Otherwise it is written to the object, the anchor keeps its offset, and
		/// CheckPopupSize runs on the object.
		/// </summary>
		private void PathMouseMove(object sender, MouseEventArgs e)
		{
			if (_mouseCaptureControl == _pathWrapper.Path)
			{
				if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
				{
					var location = GetMatrixPosition(e);

					var newLocationPoint = new Point(
						location.X + _mouseDeltaMatrix.X,
						location.Y + _mouseDeltaMatrix.Y);
					CheckLocation(ref newLocationPoint);

					MoveMarker(ref newLocationPoint, _locationMarker);

					SetMarkers();
					_markingControl.CanvasMarkup.DrawMarkup();
					_markingControl.CanvasVisualObjects.DrawMarkup();
					UpdatePivots();
				}
				else
				{
					Point point = e.GetPosition(_markingControl.CanvasVisualObjects);
					point = GetVideoPosition(point);

					// The point and the delta are truncated separately before they are added.
					_selectedObject.PopupLeftTopX = (int)point.X + (int)_mouseDeltaVideo.X;
					_selectedObject.PopupLeftTopY = (int)point.Y + (int)_mouseDeltaVideo.Y;

					if (_selectedObject.PopupType == ActiveObjectPopupType.Dialog ||
						_selectedObject.PopupType == ActiveObjectPopupType.Think)
					{
						_selectedObject.PopupAnchorX = _selectedObject.PopupLeftTopX + (int)_anchorDeltaVideo.X;
						_selectedObject.PopupAnchorY = _selectedObject.PopupLeftTopY + (int)_anchorDeltaVideo.Y;
					}

					_selectedObject.CheckPopupSize();
					_markingControl.CanvasMarkup.DrawMarkup();
					_markingControl.CanvasVisualObjects.DrawMarkup();
					UpdatePivots();
				}
			}
		}

		/// <summary>
		/// Applies the object's own CheckPopupSize rule to a candidate location given in matrix
		/// cells. The point is converted to pixels and written temporarily into PopupLeftTop so
		/// that CheckPopupSize can adjust it, and the adjusted values are read back. The original
		/// left top is then restored, so the object itself is left unchanged, and the result is
		/// converted back to matrix cells.
		/// </summary>
		private void CheckLocation(ref Point location)
		{
			var point = ConvertPointFromMatrixToValue(location, VisualObjectSizeType.Pixel);
			var topX = _selectedObject.PopupLeftTopX;
			var topY = _selectedObject.PopupLeftTopY;
			_selectedObject.PopupLeftTopX = (int)point.X;
			_selectedObject.PopupLeftTopY = (int)point.Y;
			_selectedObject.CheckPopupSize();
			point.X = _selectedObject.PopupLeftTopX;
			point.Y = _selectedObject.PopupLeftTopY;
			_selectedObject.PopupLeftTopX = topX;
			_selectedObject.PopupLeftTopY = topY;
			location = ConvertPointFromValueToMatrix(point, VisualObjectSizeType.Pixel);
		}

		/// <summary>
		/// Ends a body drag. It hides the cursor image if the pointer left during the drag, submits
		/// the new position, and releases capture last.
		/// </summary>
		private void PathMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_mouseCaptureControl == _pathWrapper.Path)
			{
				if (_isNeedHideCursorImage)
				{
					_markingControl.HideCursorImage();
					_isNeedHideCursorImage = false;
				}

				if (_selectedObject.PopupBehaviour == EnableBehaviour.Static)
				{
					// In Static the popup's position lives only in the marker matrix, so the
					// encoded matrix is all that is submitted.
					_processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
				}
				else
				{
					var args = new Dictionary<string, object>();
					args.Add("PopupLeftTopX", _selectedObject.PopupLeftTopX);
					args.Add("PopupLeftTopY", _selectedObject.PopupLeftTopY);
					_selectedObject.PopupLeftTopX = (int)_dragStartPointVideo.X;
					_selectedObject.PopupLeftTopY = (int)_dragStartPointVideo.Y;
					if (_selectedObject.PopupType == ActiveObjectPopupType.Dialog ||
						_selectedObject.PopupType == ActiveObjectPopupType.Think)
					{
						args.Add("PopupAnchorX", _selectedObject.PopupAnchorX);
						args.Add("PopupAnchorY", _selectedObject.PopupAnchorY);
						// The anchor offset was taken at press, so the start point plus that
						// offset gives the anchor as it was before the drag.
						_selectedObject.PopupAnchorX = (int)_dragStartPointVideo.X + (int)_anchorDeltaVideo.X;
						_selectedObject.PopupAnchorY = (int)_dragStartPointVideo.Y + (int)_anchorDeltaVideo.Y;
					}
					_changeActiveObjectProperties.Execute(args);
				}
				e.Handled = true;

				ReleaseMouse();
			}
		}

		#endregion Path

		#region ManualTracking

		/// <summary>
		/// Starts manual tracking. It needs a location marker and an unblocked object, and it
		/// records the cursor-to-marker and anchor-to-marker offsets. It then switches the cursor
		/// to HandDrag and the control to the ManualTracking state, copies the control's tracking
		/// speed, captures the mouse, calls VirtualMarkupInit and starts the timer.
		/// </summary>
		protected override void ManualTrackingLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_selectedObject != null && !_selectedObject.IsNotBlocked) return;
			if (_locationMarker == null) return;

			_dragStartPointMatrix = GetMatrixPosition(e);

			_mouseDeltaMatrix = new Markup.PointT<int>(
				_locationMarker.X - _dragStartPointMatrix.X,
				_locationMarker.Y - _dragStartPointMatrix.Y);

			if (_anchorMarker != null)
			{
				_anchorDeltaMatrix = new Markup.PointT<int>(
					_anchorMarker.X - _locationMarker.X,
					_anchorMarker.Y - _locationMarker.Y);
			}

			e.Handled = true;

			_markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandDrag];
			_markingControl.CurrentState = VideoState.ManualTracking;

			TrackingSpeed = _markingControl.TrackingSpeed;

			CaptureMouse(_manualTracking);
			VirtualMarkupInit();
			Timer.Start();
		}

		/// <summary>
		/// Moves the location marker like a Static body drag, using the delta from press and
		/// clamping through CheckLocation.
		/// </summary>
		protected override void ManualTrackingMouseMove(object sender, MouseEventArgs e)
		{
			if (_mouseCaptureControl == _manualTracking)
			{
				var location = GetMatrixPosition(e);

				var newLocationPoint = new Point(
						location.X + _mouseDeltaMatrix.X,
						location.Y + _mouseDeltaMatrix.Y);
				CheckLocation(ref newLocationPoint);

				MoveMarker(ref newLocationPoint, _locationMarker);

				SetMarkers();
				_markingControl.CanvasMarkup.DrawMarkup();
				_markingControl.CanvasVisualObjects.DrawMarkup();
				UpdatePivots();
			}
		}

		#endregion ManualTracking

		protected override void SetMarkersManual()
		{
			SetMarkers();
			_markingControl.CanvasMarkup.DrawMarkup();
			_markingControl.CanvasVisualObjects.DrawMarkup();
		}

		/// <summary>
		/// Rebinds the outline path of the newly selected object. The previous path's handlers are
		/// removed first, so a path that is bound again does not run each handler twice. An object
		/// whose popup is None is first given defaults through the command: OnClick behaviour,
		/// Percent size, 30 by 30.
		/// </summary>
		protected override void UpdateMarkingControl()
		{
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
				// A popup that is None is given defaults through the command: OnClick
				// behaviour, relative size, 30 by 30.
				if (_selectedObject.PopupBehaviour == EnableBehaviour.None)
				{
					var args = new Dictionary<string, object>();
					args.Add("PopupBehaviour", EnableBehaviour.OnClick);
					args.Add("PopupSizeType", VisualObjectSizeType.Percent);
					args.Add("PopupWidth", 30);
					args.Add("PopupHeight", 30);
					_changeActiveObjectProperties.Execute(args);
				}

				_markingControl.CursorImage.Source = null;
				DrawDefaultIfStaticWithoutMarker(_selectedObject.PopupBehaviour);
				// Only an object that already has a visual object on the canvas gets a path to
				// drag; otherwise _pathWrapper keeps its previous value.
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

		protected override void SelectedObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.SelectedObjectPropertyChanged(sender, e);

			switch (e.PropertyName)
			{
				// Switching the popup to None drops this tool from the marking control.
				case "PopupBehaviour":
					if (_selectedObject.PopupBehaviour == EnableBehaviour.None)
					{
						_markingControl.CurrentMarkupTool = null;
					}
					break;
			}
		}

		/// <summary>
		/// Stopping marking does nothing for this tool.
		/// </summary>
		public override void StopMarking()
		{
		}

		/// <summary>
		/// Loads the tool's marker fields from the matrix. The location marker is the first one
		/// with the object ID. The anchor marker is the first one with the negated ID, and it is
		/// looked up only for Dialog and Think popups (read from SelectedActiveObject); otherwise
		/// it is null. When there is no location marker, the pivots are hidden and the anchor field
		/// is left as it was.
		/// </summary>
		private void GetMarkers()
		{
			_locationMarker = _markingControl.CanvasMarkup.Matrix.Markers.FirstOrDefault(
				(m) => m.IdActiveObject == _selectedObject.ID);
			if (_locationMarker == null)
			{
				HidePivots();
				return;
			}
			switch (_markingControl.SelectedActiveObject.PopupType)
			{
				case ActiveObjectPopupType.Dialog:
				case ActiveObjectPopupType.Think:
					_anchorMarker = _markingControl.CanvasMarkup.Matrix.Markers.FirstOrDefault(
						(m) => m.IdActiveObject == -_selectedObject.ID);
					break;
				default:
					_anchorMarker = null;
					break;
			}
		}

		/// <summary>
		/// Rewrites the selected object's markers in the matrix. All markers whose absolute ID
		/// equals the object's ID are removed, then new Marker instances built from the location
		/// and anchor fields are added. The matrix therefore never holds the field objects
		/// themselves, which is why each move calls this after MoveMarker.
		/// </summary>
		private void SetMarkers()
		{
			var toRemove = _markingControl.CanvasMarkup.Matrix.Markers.Where(
				(m) => Math.Abs(m.IdActiveObject) == _markingControl.SelectedActiveObject.ID)
				.ToArray();
			foreach (var marker in toRemove)
			{
				_markingControl.CanvasMarkup.Matrix.Markers.Remove(marker);
			}

			if (_locationMarker != null)
			{
				_markingControl.CanvasMarkup.Matrix.Markers.Add(
					new Markup.Marker(_locationMarker));
			}

			if (_anchorMarker != null)
			{
				_markingControl.CanvasMarkup.Matrix.Markers.Add(
					new Markup.Marker(_anchorMarker));
			}
		}
	}
}
