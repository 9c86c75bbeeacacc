/*
 * Draws editing overlays for active objects' popups, sidebars and pictures as WPF Path shapes on a
 * canvas sized to the video display. The constructor subscribes to the marking control's redraw
 * events and to the static project-change event, and a project change moves the collection and
 * selection subscriptions to the new project. UpdateVisualObjects keeps one PathWrapper per
 * qualifying object in step with the canvas children, and DrawMarkup collapses every path, then
 * reshapes and shows the ones that the object's behaviours, the current tool and the selection
 * call for. Popup, sidebar and picture share one path per object, so when an object qualifies for
 * several, the picture overwrites the sidebar and the sidebar overwrites the popup. Positions come
 * from marker-matrix or video-pixel coordinates and are converted to screen units by
 * MatrixToScreen and VideoToScreen.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Markup;
using Calmeno.Log;

namespace Calmeno.Editor.Controls.MarkingControl
{
	/// <summary>
	/// Each child of this canvas is the Path of a PathWrapper; geometries are built with their
	/// top-left at the origin and placed through PathWrapper.Location.
	/// </summary>
	public class CanvasVisualObjects : Canvas
	{
		/// <summary>
		/// Applied to popups and pictures in every case, and to sidebars only when their
		/// SidebarTransparency is zero.
		/// </summary>
		private const double SELECTED_PATH_OPACITY = 0.6;
		private const double UNSELECTED_PATH_OPACITY = 0.5;

		/// <summary>
		/// The project whose ActiveObjects events are currently subscribed, kept so the handlers
		/// can be detached when another project becomes current.
		/// </summary>
		private AvsProject _prevProject;

		/// <summary>
		/// Supplies the current markup tool, the selected video and the marker matrix, and raises
		/// the events that trigger redraws.
		/// </summary>
		private MarkingControl _markingControl;
		/// <summary>
		/// Holds one path per active object that has at least one behaviour other than None.
		/// Every draw call indexes this dictionary directly, so it must be refreshed before
		/// drawing.
		/// </summary>
		internal Dictionary<ActiveObject, PathWrapper> _visualObjects;

		/// <summary>
		/// Fill given to a new path when it is created; each draw call then replaces it with the
		/// popup, sidebar or picture fill.
		/// </summary>
		private SolidColorBrush _brushUnselectedObjectsFill;
		private SolidColorBrush _brushSelectedObjectFill;

		private SolidColorBrush _brushSelectedPictureFill;
		private SolidColorBrush _brushUnselectedPictureFill;

		private SolidColorBrush _brushSelectedSidebar;
		private SolidColorBrush _brushUnselectedSidebar;

		private SolidColorBrush _brushStroke;

		/// <summary>
		/// Compared by reference in every draw method to choose the highlight fill, z-order and
		/// opacity; only this object's PropertyChanged is subscribed.
		/// </summary>
		private ActiveObject _selectedObject;

		/// <summary>
		/// Screen size of the video display; while either dimension is zero, DrawMarkup only hides
		/// the paths.
		/// </summary>
		private double _mediaElementWidth;
		private double _mediaElementHeight;
		private readonly SolidColorBrush _transparentSelectedObjectBrush = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0));

		public double MediaElementWidth
		{
			get { return _mediaElementWidth; }
			// Each setter resizes the canvas and redraws, so setting width and then height draws
			// twice; the first pass is empty if the height is still zero.
			set
			{
				_mediaElementWidth = value;
				UpdateSize();
			}
		}

		public double MediaElementHeight
		{
			get { return _mediaElementHeight; }
			set
			{
				_mediaElementHeight = value;
				UpdateSize();
			}
		}

		/// <summary>
		/// Project-level subscriptions are made only in CurrentProjectChanged, so no ActiveObjects
		/// handler is attached until that event fires.
		/// </summary>
		public CanvasVisualObjects(MarkingControl markingControl)
		{
			_markingControl = markingControl;
			_markingControl.CurrentObjectMapListChanged += CurrentObjectMapListChanged;
			_markingControl.FramesCollectionChanged += FramesCollectionChanged;
			_markingControl.CurrentMarkupToolChanged += CurrentMarkupToolChanged;
			_visualObjects = new Dictionary<ActiveObject, PathWrapper>();


			_brushStroke = new SolidColorBrush(Colors.Black);
			_brushSelectedObjectFill = new SolidColorBrush(Colors.LightGray);
			_brushUnselectedObjectsFill = new SolidColorBrush(Colors.Gray);

			_brushSelectedPictureFill = new SolidColorBrush(new Color(){A = 255, R = 80, G = 80, B = 255});
			_brushUnselectedPictureFill = new SolidColorBrush(Colors.Blue);

			_brushSelectedSidebar = new SolidColorBrush(new Color(){A = 255, R = 87, G = 118, B = 141});
			_brushUnselectedSidebar = new SolidColorBrush(new Color(){A = 255, R = 60, G = 92, B = 111});

			AvsProject.CurrentProjectChanged += CurrentProjectChanged;
		}

		/// <summary>
		/// Handlers are detached from the previous project before _prevProject is overwritten;
		/// reversing that order would leave them attached to a project that is no longer current.
		/// </summary>
		private void CurrentProjectChanged(object sender, EventArgs e)
		{
			if (_prevProject != null)
			{
				_prevProject.ActiveObjects.CollectionChanged -= ActiveObjectsCollectionChanged;
				_prevProject.ActiveObjects.SelectedItemChanged -= SelectedObjectChanged;
			}

			if (AvsProject.CurrentProject != null)
			{
				AvsProject.CurrentProject.ActiveObjects.CollectionChanged += ActiveObjectsCollectionChanged;
				AvsProject.CurrentProject.ActiveObjects.SelectedItemChanged += SelectedObjectChanged;
			}

			_prevProject = AvsProject.CurrentProject;

			// Rebuilds the path set for the new project, or empties it when no project is current.
			UpdateVisualObjects();

		}

		/// <summary>
		/// Moves the PropertyChanged subscription from the previously selected object to the new
		/// one, so property edits redraw only the selected object.
		/// </summary>
		private void SelectedObjectChanged(object sender, EventArgs e)
		{
			if (_selectedObject != null)
			{
				_selectedObject.PropertyChanged -= ActiveObjectPropertyChanged;
			}

			if (AvsProject.CurrentProject.ActiveObjects.SelectedItem != null)
			{
				AvsProject.CurrentProject.ActiveObjects.SelectedItem.PropertyChanged += ActiveObjectPropertyChanged;
			}

			_selectedObject = AvsProject.CurrentProject.ActiveObjects.SelectedItem;

			// Redraws after _selectedObject is updated, so the highlight and tool-only shapes
			// follow the new selection before the project is notified.
			DrawMarkup();

			AvsProject.CurrentProject.OnSelectActiveObject(_selectedObject);
		}

		/// <summary>
		/// Seeks the selected video to the StartVideoFrame of the first frame, in collection order,
		/// whose ObjectMapList contains the selected object's ID; nothing changes when no object or
		/// no video is selected, or when no frame contains the ID.
		/// </summary>
		private void SetVideoFrameToSelectObjectFrame()
		{
			if (_selectedObject == null) return;

			if (AvsProject.CurrentProject.Videos == null || AvsProject.CurrentProject.Videos.SelectedItem == null)
			{
				return;
			}

			try
			{
				foreach (Calmeno.Editor.ViewModel.Frame frame in AvsProject.CurrentProject.Videos.SelectedItem.Frames)
				{
					if (frame.ObjectMapList.ContainsKey(_selectedObject.ID))
					{
						AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame = (uint)frame.StartVideoFrame;
						break;
					}
				}

			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Behaviour changes can add an object to the path set or remove it, so the set is rebuilt
		/// before drawing; PopupType and SidebarLocation only change a shape, so they just redraw.
		/// </summary>
		private void ActiveObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "SidebarBehaviour":
				case "PopupBehaviour":
				case "PictureBehaviour":
					UpdateVisualObjects();
					DrawMarkup();
					break;
				case "PopupType":
				case "SidebarLocation":
					DrawMarkup();
					break;
			}
		}

		private void CurrentMarkupToolChanged(object sender, EventArgs e)
		{
			DrawMarkup();
		}

		/// <summary>
		/// Any add, remove or reset rebuilds the path set first, so every object that DrawMarkup
		/// draws already has a path.
		/// </summary>
		private void ActiveObjectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateVisualObjects();
			DrawMarkup();
		}

		private void UpdateSize()
		{
			Width = MediaElementWidth;
			Height = MediaElementHeight;
			DrawMarkup();
		}

		/// <summary>
		/// With no current project an empty list is passed, which removes every path from the
		/// canvas and the dictionary.
		/// </summary>
		private void UpdateVisualObjects()
		{
			if (AvsProject.CurrentProject == null)
			{
				UpdatePathList(_visualObjects, new ActiveObject[0]);
				return;
			}
			// Only objects with at least one behaviour other than None get a path; DrawMarkup
			// draws nothing for the others, so they never need one.
			ActiveObject[] activeObjects = (from ActiveObject obj in AvsProject.CurrentProject.ActiveObjects
				where (obj.SidebarBehaviour != EnableBehaviour.None ||
				       obj.PopupBehaviour != EnableBehaviour.None) ||
				      obj.PictureBehaviour != EnableBehaviour.None
				select obj).ToArray();
			UpdatePathList(_visualObjects, activeObjects);
		}

		/// <summary>
		/// Adds a path for each missing object, then removes stale entries. After the first pass
		/// the dictionary holds every active object, so equal counts mean nothing is stale.
		/// Example: entries {A, B, C} and active objects [A, D]: D is added (4 entries), 4 differs
		/// from 2, and B and C are removed.
		/// </summary>
		private void UpdatePathList(Dictionary<ActiveObject, PathWrapper> visualObjects, ActiveObject[] activeObjects)
		{
			for (int i = 0; i < activeObjects.Length; i++)
			{
				if (!visualObjects.ContainsKey(activeObjects[i]))
				{
					var pathWrapper = new PathWrapper();
					pathWrapper.Path.Stroke = _brushStroke;
					pathWrapper.Path.Fill = _brushUnselectedObjectsFill;
					// The path must be a canvas child to be rendered; the dictionary entry is what
					// lets later passes find it again.
					Children.Add(pathWrapper.Path);
					visualObjects.Add(activeObjects[i], pathWrapper);
				}
			}

			if (activeObjects.Length != visualObjects.Count)
			{
				// The stale keys are copied into an array first because removing entries while
				// enumerating Keys would throw.
				ActiveObject[] forDeleting =
					visualObjects.Keys.Where(activeObject => activeObjects.Count(obj => obj == activeObject) == 0).
						ToArray();
				for (int i = 0; i < forDeleting.Length; i++)
				{
					// The Path is taken off the canvas before the entry is removed, since the
					// wrapper can only be reached through the dictionary.
					Children.Remove(visualObjects[forDeleting[i]].Path);
					visualObjects.Remove(forDeleting[i]);
				}
			}
		}

		/// <summary>
		/// Every path is collapsed first, so an object that no longer meets any condition
		/// disappears. Objects are walked by index through the project's ActiveObjects; each draw
		/// call indexes _visualObjects directly, and every branch needs a behaviour other than
		/// None, which matches the filter in UpdateVisualObjects.
		/// </summary>
		public void DrawMarkup()
		{
			HideAllObjects();
			if (MediaElementWidth == 0 || MediaElementHeight == 0) return;

			int objectsCount = 0;
			if (AvsProject.CurrentProject != null && AvsProject.CurrentProject.ActiveObjects != null)
				objectsCount = AvsProject.CurrentProject.ActiveObjects.Count;

			for (int j = 0; j < objectsCount; j++)
			{
				ActiveObject activeObject = AvsProject.CurrentProject.ActiveObjects[j];

				// A Static popup is placed from the object's marker in the markup matrix rather
				// than from its own coordinates.
				if (activeObject.PopupBehaviour == EnableBehaviour.Static)
				{
					DrawStaticPopup(activeObject);
				}

				// OnClick and OnHover shapes are drawn only for the selected object, and only while
				// the matching selection tool is active; Static shapes are drawn whenever a marker
				// exists.
				if ((activeObject.PopupBehaviour == EnableBehaviour.OnClick || activeObject.PopupBehaviour == EnableBehaviour.OnHover)
						&& _markingControl.CurrentMarkupTool is PopupSelectionTool && _selectedObject == activeObject)
				{
					// Tool-driven popups use the position and anchor stored on the object in video
					// pixels, converted to screen units.
					Point position = VideoToScreen(new Point(activeObject.PopupLeftTopX, activeObject.PopupLeftTopY));

					Point anchorPoint = VideoToScreen(new Point(activeObject.PopupAnchorX, activeObject.PopupAnchorY));

					DrawPopup(activeObject, position, anchorPoint);
				}

				if (activeObject.SidebarBehaviour == EnableBehaviour.Static)
				{
					DrawStaticSidebar(activeObject);
				}

				if ((activeObject.SidebarBehaviour == EnableBehaviour.OnClick || activeObject.SidebarBehaviour == EnableBehaviour.OnHover)
						 && _markingControl.CurrentMarkupTool is SidebarSelectionTool && _selectedObject == activeObject)
				{
					DrawSidebar(activeObject);
				}

				// The picture is drawn last, so it replaces any popup or sidebar geometry this
				// object's shared path received above.
				if (activeObject.PictureBehaviour == EnableBehaviour.Static)
				{
					DrawStaticPicture(activeObject);
				}
				if ((activeObject.PictureBehaviour == EnableBehaviour.OnClick || activeObject.PictureBehaviour == EnableBehaviour.OnHover)
						&& _markingControl.CurrentMarkupTool is PictureSelectionTool && _selectedObject == activeObject)
				{
					Point location = VideoToScreen(new Point(activeObject.PicturePosX, activeObject.PicturePosY));
					DrawPicture(activeObject, location);
				}
			}
		}

		/// <summary>
		/// Uses the first marker whose IdActiveObject equals the object ID; with no such marker the
		/// path stays collapsed.
		/// </summary>
		private void DrawStaticPicture(ActiveObject activeObject)
		{
			Marker marker =
				_markingControl.CanvasMarkup.Matrix.Markers.FirstOrDefault(
					m => m.IdActiveObject == (long)activeObject.ID);
			if (marker != null)
			{
				Point location = MatrixToScreen(new Point(marker.X, marker.Y));

				DrawPicture(activeObject, location);
			}
		}

		/// <summary>
		/// Loads the image named by PictureContent as the fill of the selected object, falling back
		/// to a solid fill when the string is empty or loading fails; unselected pictures always
		/// get the solid fill.
		/// </summary>
		private void DrawPicture(ActiveObject activeObject, Point location)
		{
			PathWrapper path = _visualObjects[activeObject];

			ImageBrush brush = null;
			if (!string.IsNullOrEmpty(activeObject.PictureContent))
			{
				try
				{
					var bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					// new Uri throws for a relative or malformed string; the catch logs it and
					// keeps the solid-fill fallback.
					bitmapImage.UriSource = new Uri(activeObject.PictureContent);
					bitmapImage.EndInit();

					brush = new ImageBrush(bitmapImage);
				}
				catch (Exception ex)
				{
					brush = null;
					BugReporter.Log(ex);
				}
			}

			if (activeObject == _selectedObject)
			{
				if (brush != null) path.Path.Fill = brush;
				else
				{
					path.Path.Fill = _brushSelectedPictureFill;
				}

				// Z-index 100 lifts the selected object's shape above the others, which are set to
				// 0.
				path.Path.SetValue(ZIndexProperty, 100);
				path.Path.Opacity = SELECTED_PATH_OPACITY;
			}
			else
			{
				path.Path.Fill = _brushUnselectedPictureFill;
				path.Path.SetValue(ZIndexProperty, 0);
				path.Path.Opacity = UNSELECTED_PATH_OPACITY;
			}

			var rectGeometry = new RectangleGeometry();

			// Picture size is stored in video pixels and scaled to the display: a PictureWidth of
			// 200 on a 1920-wide video shown 960 wide gives 100. Without a selected video the raw
			// size is used.
			if (_markingControl.SelectedVideo != null)
				rectGeometry.Rect = new Rect(0, 0, (activeObject.PictureWidth * (MediaElementWidth / _markingControl.SelectedVideo.VideoWidth)),
						(activeObject.PictureHeight * (MediaElementHeight / _markingControl.SelectedVideo.VideoHeight)));
			else
				rectGeometry.Rect = new Rect(0, 0, activeObject.PictureWidth, activeObject.PictureHeight);

			path.Path.Data = rectGeometry;
			path.Location = location;
			path.Path.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The marker only decides whether the sidebar is shown; its position is not used, because
		/// a sidebar is pinned to an edge.
		/// </summary>
		private void DrawStaticSidebar(ActiveObject activeObject)
		{
			Marker marker =
				_markingControl.CanvasMarkup.Matrix.Markers.FirstOrDefault(
					m => m.IdActiveObject == (long)activeObject.ID);
			if (marker != null)
			{
				DrawSidebar(activeObject);
			}
		}

		/// <summary>
		/// Opacity comes from SidebarTransparency as a percentage, so 30 gives 0.7. Above 80 the
		/// fill is set to brush, which is null at that point, and opacity is 1, so only the stroke
		/// set at creation remains.
		/// </summary>
		private void DrawSidebar(ActiveObject activeObject)
		{
			VisualBrush brush = null;

			PathWrapper path = _visualObjects[activeObject];

			if (activeObject.SidebarTransparency > 80)
			{
				path.Path.Fill = brush;
				path.Path.Opacity = 1;
			}
			else
			{
				if (brush != null)
					path.Path.Fill = brush;
				else
					path.Path.Fill = new SolidColorBrush(activeObject.SidebarColor);

				// The 100D literal forces floating-point division; integer division would turn
				// every value from 0 to 99 into 0.
				path.Path.Opacity = 1 - (activeObject.SidebarTransparency / 100D);
			}

			// A sidebar with zero transparency uses the shared selected or unselected opacity
			// instead of 1.
			if (activeObject == _selectedObject)
			{
				path.Path.SetValue(ZIndexProperty, 100);

				if (activeObject.SidebarTransparency == 0)
					path.Path.Opacity = SELECTED_PATH_OPACITY;
			}
			else
			{
				path.Path.SetValue(ZIndexProperty, 0);

				if (activeObject.SidebarTransparency == 0)
					path.Path.Opacity = UNSELECTED_PATH_OPACITY;
			}

			// Both dimensions start at SidebarSize; each location case below replaces one of them
			// with the full display dimension.
			double width = activeObject.SidebarSize;
			double height = activeObject.SidebarSize;

			switch (activeObject.SidebarLocation)
			{
				case ActiveObjectSidebarLocation.Right:
					// Percent size is taken from the display: 25 on a display 800 wide gives 200.
					// Pixel size is scaled from the video: 100 on a 1920-wide video shown 960 wide
					// gives 50.
					if (activeObject.SidebarSizeType == VisualObjectSizeType.Percent)
					{
						width = MediaElementWidth * (activeObject.SidebarSize / 100f);
					}
					else
					{
						if (_markingControl.SelectedVideo != null)
						{
							width *= MediaElementWidth / _markingControl.SelectedVideo.VideoWidth;
						}
					}

					height = MediaElementHeight;
					// A Right sidebar stands at the left edge, where SidebarSelectionTool puts its
					// handle and the player shows it.
					path.Location = new Point(0, 0);
					break;
				case ActiveObjectSidebarLocation.Left:
					if (activeObject.SidebarSizeType == VisualObjectSizeType.Percent)
					{
						width = MediaElementWidth * (activeObject.SidebarSize / 100f);
					}
					else
					{
						if (_markingControl.SelectedVideo != null)
						{
							width *= MediaElementWidth / _markingControl.SelectedVideo.VideoWidth;
						}
					}

					height = MediaElementHeight;
					// A Left sidebar is pushed against the right edge by subtracting its scaled
					// width.
					path.Location = new Point(MediaElementWidth - width, 0);
					break;
				// A Top sidebar spans the full width and sits at the origin; only its height comes
				// from SidebarSize.
				case ActiveObjectSidebarLocation.Top:
					if (activeObject.SidebarSizeType == VisualObjectSizeType.Percent)
					{
						height = MediaElementHeight * (activeObject.SidebarSize / 100f);
					}
					else
					{
						if (_markingControl.SelectedVideo != null)
						{
							height *= MediaElementHeight / _markingControl.SelectedVideo.VideoHeight;
						}
					}

					width = MediaElementWidth;
					path.Location = new Point(0, 0);
					break;
				case ActiveObjectSidebarLocation.Bottom:
					if (activeObject.SidebarSizeType == VisualObjectSizeType.Percent)
					{
						height = MediaElementHeight * (activeObject.SidebarSize / 100f);
					}
					else
					{
						if (_markingControl.SelectedVideo != null)
						{
							height *= MediaElementHeight / _markingControl.SelectedVideo.VideoHeight;
						}
					}

					width = MediaElementWidth;
					// A Bottom sidebar is placed by subtracting its height: a display 540 high and
					// a height of 60 give y = 480.
					path.Location = new Point(0, MediaElementHeight - height);
					break;
			}

			var rectGeometry = new RectangleGeometry();
			rectGeometry.Rect = new Rect(0, 0, width, height);
			path.Path.Data = rectGeometry;
			path.Path.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The popup marker carries the object ID and its anchor marker carries the negated ID.
		/// Without an anchor marker the anchor equals the popup location, which becomes a relative
		/// anchor of (0, 0) in DrawPopup.
		/// </summary>
		private void DrawStaticPopup(ActiveObject activeObject)
		{
			Marker marker =
				_markingControl.CanvasMarkup.Matrix.Markers.FirstOrDefault(
					m => m.IdActiveObject == (long)activeObject.ID);
			if (marker == null) return;

			Point location = new Point(marker.X, marker.Y);
			location = MatrixToScreen(location);
			Point anchorPoint = location;

			Marker anchorMarker = _markingControl.CanvasMarkup.Matrix.Markers.FirstOrDefault(
					m => m.IdActiveObject == -(long)activeObject.ID);
			if (anchorMarker != null)
			{
				anchorPoint = new Point(anchorMarker.X, anchorMarker.Y);
				anchorPoint = MatrixToScreen(anchorPoint);
			}

			DrawPopup(activeObject, location, anchorPoint);
		}

		/// <summary>
		/// Sets the fill and stacking for the object's path, then builds the geometry for its
		/// PopupType. An unlisted type, or a builder that returns early, leaves whatever Data the
		/// path already held.
		/// </summary>
		private void DrawPopup(ActiveObject activeObject, Point location, Point anchorPoint)
		{
			PathWrapper path = _visualObjects[activeObject];

			VisualBrush brush = null;
			if (activeObject.PopupType != ActiveObjectPopupType.Default &&
					activeObject.PopupType != ActiveObjectPopupType.Transparent)
				brush = null;

			if (activeObject == _selectedObject)
			{
				if (brush != null) path.Path.Fill = brush;
				else
				{
					path.Path.Fill = new SolidColorBrush(activeObject.PopupColor);
				}
				path.Path.SetValue(ZIndexProperty, 100);
				path.Path.Opacity = SELECTED_PATH_OPACITY;
			}
			else
			{
				path.Path.Fill = new SolidColorBrush(activeObject.PopupColor);
				path.Path.SetValue(ZIndexProperty, 0);
				path.Path.Opacity = UNSELECTED_PATH_OPACITY;
			}

			path.Location = location;
			// Geometry is built with its top-left at the origin, so the anchor is made relative to
			// the popup: location (100, 50) and anchor (80, 200) give (-20, 150).
			anchorPoint.X -= location.X;
			anchorPoint.Y -= location.Y;

			switch (activeObject.PopupType)
			{
				case ActiveObjectPopupType.Default:
				case ActiveObjectPopupType.Transparent:
					BuildPopupDefault(activeObject, path);
					break;
				case ActiveObjectPopupType.Dialog:
					BuildPopupDialog(activeObject, path, ref anchorPoint);
					break;
				case ActiveObjectPopupType.Think:
					BuildPopupThink(activeObject, path, ref anchorPoint);
					break;
				default:
					break;
			}
			path.Path.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The popup size is in video pixels, either taken directly or converted from percent by
		/// ConvertSizePercentsToPixels, then scaled to the display. With no selected video, or a
		/// zero size, Data is left unchanged.
		/// </summary>
		private void BuildPopupDefault(ActiveObject activeObject, PathWrapper path)
		{
			if (_markingControl == null || _markingControl.SelectedVideo == null)
			{
				return;
			}

			var rectGeometry = new RectangleGeometry();

			double width, height;
			if (activeObject.PopupSizeType == VisualObjectSizeType.Percent)
			{
				width = activeObject.ConvertSizePercentsToPixels(activeObject.PopupWidth, Orientation.Horizontal);
				height = activeObject.ConvertSizePercentsToPixels(activeObject.PopupHeight, Orientation.Vertical);
			}
			else
			{
				width = activeObject.PopupWidth;
				height = activeObject.PopupHeight;
			}

			width *= MediaElementWidth/_markingControl.SelectedVideo.VideoWidth;
			height *= MediaElementHeight/_markingControl.SelectedVideo.VideoHeight;

			if (width == 0 || height == 0)
			{
				return;
			}

			rectGeometry.Rect = new Rect(0, 0, width, height);

			path.Path.Data = rectGeometry;
		}

		/// <summary>
		/// Builds a thought bubble: an ellipse through the four corners of the popup rectangle,
		/// plus three small ellipses on the line from the anchor toward the centre, growing from
		/// the anchor outward. With xg = 0 the line is vertical, and b then holds its x coordinate
		/// instead of an intercept.
		/// </summary>
		private void BuildPopupThink(ActiveObject activeObject, PathWrapper path, ref Point anchorPoint)
		{
			if (_markingControl == null || _markingControl.SelectedVideo == null)
			{
				return;
			}

			double width, height;
			if (activeObject.PopupSizeType == VisualObjectSizeType.Percent)
			{
				width = activeObject.ConvertSizePercentsToPixels(activeObject.PopupWidth, Orientation.Horizontal);
				height = activeObject.ConvertSizePercentsToPixels(activeObject.PopupHeight, Orientation.Vertical);
			}
			else
			{
				width = activeObject.PopupWidth;
				height = activeObject.PopupHeight;
			}

			width *= MediaElementWidth / _markingControl.SelectedVideo.VideoWidth;
			height *= MediaElementHeight / _markingControl.SelectedVideo.VideoHeight;

			if (width == 0 || height == 0)
			{
				return;
			}

			var xg = width / 2 - anchorPoint.X; // x'-x0
			var yg = height / 2 - anchorPoint.Y; // y'-y0

			var k = 0.0;

			if (xg != 0)
				k = yg / xg;

			// Semi-axes of w/sqrt(2) and h/sqrt(2) make the ellipse pass through the rectangle
			// corners: (w/2)^2/(w^2/2) + (h/2)^2/(h^2/2) = 1.
			var ra = width * Math.Sqrt(2) / 2;
			var rb = height * Math.Sqrt(2) / 2;

			var b = xg != 0 ? (anchorPoint.Y - k * anchorPoint.X) : width / 2;

			var root = 0.0;

			var x1 = 0.0;
			var x2 = 0.0;
			var y1 = 0.0;
			var y2 = 0.0;

			if (xg != 0)
			{
				// Solves the ellipse equation with y = kx + b substituted in. Because the line
				// passes through the ellipse centre, it always crosses the ellipse twice, giving
				// the two points x1 and x2.
				root = Math.Sqrt(-2 * ra * ra * k * b * rb * rb * (width / 2) + 2 * rb * rb * (width / 2) * ra * ra * k * (height / 2) - rb * rb * ra * ra * b * b + 2 * rb * rb * ra * ra * b * (height / 2) - rb * rb * ra * ra * (height / 2) * (height / 2) + rb * rb * rb * rb * ra * ra - ra * ra * k * k * rb * rb * (width / 2) * (width / 2) + ra * ra * ra * ra * k * k * rb * rb);

				x1 = (-ra * ra * k * b + rb * rb * (width / 2) + ra * ra * k * (height / 2) + root) / (rb * rb + ra * ra * k * k);

				x2 = (-ra * ra * k * b + rb * rb * (width / 2) + ra * ra * k * (height / 2) - root) / (rb * rb + ra * ra * k * k);

				y1 = k * x1 + b;
				y2 = k * x2 + b;
			}
			else
			{
				// For a vertical line through the centre this reduces to root = ra * rb, so y1 and
				// y2 are the top and bottom of the ellipse, h/2 - rb and h/2 + rb.
				root = Math.Sqrt(-rb * rb * b * b + 2 * rb * rb * b * (width / 2) - rb * rb * (width / 2) * (width / 2) + ra * ra * rb * rb);

				x1 = x2 = width / 2;

				y1 = (height / 2 * ra - root) / ra;
				y2 = (height / 2 * ra + root) / ra;
			}

			//now we have 2 points
			var d = Math.Min(
				Math.Sqrt(Math.Pow(x1 - anchorPoint.X, 2) + Math.Pow(y1 - anchorPoint.Y, 2)),
				Math.Sqrt(Math.Pow(x2 - anchorPoint.X, 2) + Math.Pow(y2 - anchorPoint.Y, 2))
			);

			// Bubble spacing is a ninth of the gap between the anchor and the nearer ellipse
			// crossing. Example: a 200 by 100 popup with the anchor at (100, 300) gives a gap of
			// about 179.3, r of about 19.9, and bubbles centred near y 250 and 180.
			var r = d / 9;

			var angle = Math.Atan2(yg, xg);

			var dx = Math.Cos(angle);
			var dy = Math.Sin(angle);

			Point center;

			// Bubble thickness is r, capped at half of each semi-axis but never below 3.
			var lineWidth = Math.Max(Math.Min(Math.Min(r, rb / 2), ra / 2), 3);

			var figure = new GeometryGroup();
			center = new Point(width*1/2, height*1/2);
			var g1 = new EllipseGeometry
			{
				Center = center,
				RadiusX = width / 2 * Math.Sqrt(2),
				RadiusY = height / 2 * Math.Sqrt(2)
			};
			figure.Children.Add(g1);

			center = new Point(anchorPoint.X, anchorPoint.Y);
			var g2 = new EllipseGeometry
			{
				Center = center,
				RadiusX = 1.5 * lineWidth / 2,
				RadiusY = lineWidth / 2
			};
			figure.Children.Add(g2);

			// Moving along the line from the anchor keeps y = kx + b, which equals anchor.Y +
			// 2.5r·dy because k = dy/dx.
			if (xg!=0)
				center = new Point(anchorPoint.X + (2.5 * r) * dx, k * (anchorPoint.X + (2.5 * r) * dx) + b);
			else
				center = new Point(anchorPoint.X, anchorPoint.Y + (2.5 * r) * dy);
			var g3 = new EllipseGeometry
			{
				Center = center,
				RadiusX = 2.5 * lineWidth / 2,
				RadiusY = lineWidth
			};

			figure.Children.Add(g3);

			if (xg != 0)
				center = new Point(anchorPoint.X + (6 * r) * dx, k * (anchorPoint.X + (6 * r) * dx) + b);
			else
				center = new Point(anchorPoint.X, anchorPoint.Y + (6 * r) * dy);
			var g4 = new EllipseGeometry
			{
				Center = center,
				RadiusX = 3 * lineWidth / 2,
				RadiusY = 2.5 * lineWidth / 2
			};

			figure.Children.Add(g4);

			path.Path.Data = figure;
		}

		
		/// <summary>
		/// When the relative anchor lies inside the popup rectangle, a plain rectangle is drawn;
		/// otherwise a rectangle with a pointer reaching out to the anchor is built.
		/// </summary>
		private void BuildPopupDialog(ActiveObject activeObject, PathWrapper path, ref Point anchorPoint)
		{
			if (_markingControl == null || _markingControl.SelectedVideo == null)
			{
				return;
			}

			double width, height;
			if (activeObject.PopupSizeType == VisualObjectSizeType.Percent)
			{
				width = activeObject.ConvertSizePercentsToPixels(activeObject.PopupWidth, Orientation.Horizontal);
				height = activeObject.ConvertSizePercentsToPixels(activeObject.PopupHeight, Orientation.Vertical);
			}
			else
			{
				width = activeObject.PopupWidth;
				height = activeObject.PopupHeight;
			}

			width *= MediaElementWidth / _markingControl.SelectedVideo.VideoWidth;
			height *= MediaElementHeight / _markingControl.SelectedVideo.VideoHeight;

			if (width == 0 || height == 0)
			{
				return;
			}

			var halfWidth = width * 0.5;
			var halfHeight = height * 0.5;

			if (anchorPoint.X >= 0 && anchorPoint.X <= width && anchorPoint.Y >= 0 && anchorPoint.Y <= height)
			{
				var rectGeometry = new RectangleGeometry();
				rectGeometry.Rect = new Rect(0, 0, width, height);

				path.Path.Data = rectGeometry;
			}
			else
			{
				var figure = new PathFigure();
				figure.IsClosed = true;
				figure.IsFilled = true;

				BuildDialogFigure(ref anchorPoint, ref width, ref height, ref halfWidth, ref halfHeight, figure);

				var geometry = new PathGeometry();
				geometry.Figures.Add(figure);
				path.Path.Data = geometry;
			}
		}

		/// <summary>
		/// Chooses the edge for the pointer from the anchor's quadrant around the rectangle centre
		/// and its side of the diagonal through that centre. The pointer runs from an indent of a
		/// twelfth of the edge, out to the anchor, and back at the edge midpoint. Example: in a 120
		/// by 60 popup, anchor (-30, 10) lies below the line y = 0.5x, so the pointer leaves the
		/// left edge between y = 30 and y = 5.
		/// </summary>
		private void BuildDialogFigure(ref Point anchorPoint, ref double width, ref double height, ref double halfWidth, ref double halfHeight,
		                               PathFigure figure)
		{
			double lineK = height / width;
			double lineB = halfHeight - lineK * halfWidth;

			var indent = new Point(width / 12, height / 12);


			if (anchorPoint.X <= halfWidth && anchorPoint.Y <= halfHeight)
			{
				if (lineK * anchorPoint.X + lineB > anchorPoint.Y)
				{
					figure.StartPoint = new Point(0, 0);
					figure.Segments.Add(new LineSegment { Point = new Point(indent.X, 0) });
					figure.Segments.Add(new LineSegment { Point = anchorPoint });
					figure.Segments.Add(new LineSegment { Point = new Point(halfWidth, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, height) });
				}
				else
				{
					figure.StartPoint = new Point(0, halfHeight);
					figure.Segments.Add(new LineSegment { Point = anchorPoint });
					figure.Segments.Add(new LineSegment { Point = new Point(0, indent.Y) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, height) });
				}
			}
			else if (anchorPoint.X >= halfWidth && anchorPoint.Y <= halfHeight)
			{
				// The right-hand quadrants use the other diagonal, with slope -height/width,
				// through the same centre.
				lineK = -lineK;
				lineB = halfHeight - lineK * halfWidth;

				if (lineK * anchorPoint.X + lineB > anchorPoint.Y)
				{
					figure.StartPoint = new Point(halfWidth, 0);
					figure.Segments.Add(new LineSegment { Point = anchorPoint });
					figure.Segments.Add(new LineSegment { Point = new Point(width - indent.X, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, 0) });
				}
				else
				{
					figure.StartPoint = new Point(width, 0);
					figure.Segments.Add(new LineSegment { Point = new Point(width, indent.Y) });
					figure.Segments.Add(new LineSegment { Point = anchorPoint });
					figure.Segments.Add(new LineSegment { Point = new Point(width, halfHeight) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, 0) });
				}
			}
			else if (anchorPoint.X >= halfWidth && anchorPoint.Y >= halfHeight)
			{
				if (lineK * anchorPoint.X + lineB > anchorPoint.Y)
				{
					figure.StartPoint = new Point(width, halfHeight);
					figure.Segments.Add(new LineSegment { Point = anchorPoint });
					figure.Segments.Add(new LineSegment { Point = new Point(width, height - indent.Y) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, 0) });
				}
				else
				{
					figure.StartPoint = new Point(width, height);
					figure.Segments.Add(new LineSegment { Point = new Point(width - indent.X, height) });
					figure.Segments.Add(new LineSegment { Point = anchorPoint });
					figure.Segments.Add(new LineSegment { Point = new Point(halfWidth, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, 0) });
				}
			}
			else if (anchorPoint.X <= halfWidth && anchorPoint.Y >= halfHeight)
			{
				lineK = -lineK;
				lineB = halfHeight - lineK * halfWidth;

				if (lineK * anchorPoint.X + lineB > anchorPoint.Y)
				{
					figure.StartPoint = new Point(0, height);
					figure.Segments.Add(new LineSegment { Point = new Point(0, height - indent.Y) });
					figure.Segments.Add(new LineSegment { Point = anchorPoint });
					figure.Segments.Add(new LineSegment { Point = new Point(0, halfHeight) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, height) });
				}
				else
				{
					figure.StartPoint = new Point(halfWidth, height);
					figure.Segments.Add(new LineSegment { Point = anchorPoint });
					figure.Segments.Add(new LineSegment { Point = new Point(indent.X, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, height) });
					figure.Segments.Add(new LineSegment { Point = new Point(0, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, 0) });
					figure.Segments.Add(new LineSegment { Point = new Point(width, height) });
				}
			}
		}

		/// <summary>
		/// Builds the same scaled rectangle as BuildPopupDefault, returning without change when no
		/// video is selected or the size is zero.
		/// </summary>
		private void BuildPopupTransparent(ActiveObject activeObject, PathWrapper path)
		{
			if (_markingControl.SelectedVideo == null)
			{
				return;
			}

			double width, height;
			if (activeObject.PopupSizeType == VisualObjectSizeType.Percent)
			{
				width = activeObject.ConvertSizePercentsToPixels(activeObject.PopupWidth, Orientation.Horizontal);
				height = activeObject.ConvertSizePercentsToPixels(activeObject.PopupHeight, Orientation.Vertical);
			}
			else
			{
				width = activeObject.PopupWidth;
				height = activeObject.PopupHeight;
			}

			width *= MediaElementWidth / _markingControl.SelectedVideo.VideoWidth;
			height *= MediaElementHeight / _markingControl.SelectedVideo.VideoHeight;

			if (width == 0 || height == 0)
			{
				return;
			}

			var rectGeometry = new RectangleGeometry();
			rectGeometry.Rect = new Rect(0, 0, width, height);

			path.Path.Data = rectGeometry;
		}

		/// <summary>
		/// Collapsed paths take up no layout space; each draw method sets its path back to Visible.
		/// </summary>
		private void HideAllObjects()
		{
			foreach (PathWrapper path in _visualObjects.Values)
			{
				path.Path.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Object-map and frame changes only redraw, because the set of objects that need a path is
		/// unchanged.
		/// </summary>
		private void CurrentObjectMapListChanged(object sender, EventArgs e)
		{
			DrawMarkup();
		}

		private void FramesCollectionChanged(object sender, EventArgs e)
		{
			DrawMarkup();
		}

		/// <summary>
		/// Scales each axis by display size over matrix size: a 64 by 36 matrix on a 960 by 540
		/// display maps (10, 4) to (150, 60).
		/// </summary>
		internal Point MatrixToScreen(Point matrixPoint)
		{
			double scale = MediaElementWidth/_markingControl.CanvasMarkup.Matrix.Width;
			return new Point(matrixPoint.X*scale, matrixPoint.Y*MediaElementHeight/_markingControl.CanvasMarkup.Matrix.Height);
		}

		/// <summary>
		/// Requires a selected video, since its size is read directly. Example: (960, 270) on a
		/// 1920 by 1080 video shown at 960 by 540 maps to (480, 135).
		/// </summary>
		internal Point VideoToScreen(Point videoPoint)
		{
			return new Point(
					(videoPoint.X / _markingControl.SelectedVideo.VideoWidth) * MediaElementWidth,
					(videoPoint.Y / _markingControl.SelectedVideo.VideoHeight) * MediaElementHeight);
		}
	}
}
