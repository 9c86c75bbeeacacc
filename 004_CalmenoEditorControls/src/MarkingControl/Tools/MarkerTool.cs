/*
 * A markup tool that places or removes markers on the markup canvas for the selected active
 * object, with the IsEraser flag choosing the mode. A left click becomes integer canvas
 * coordinates, and the markers at that exact point that belong to the selected object are found.
 * In erase mode they are removed. Otherwise a marker is added only if none exists there and the
 * matrix cell holds the selected object's ID. Each change encodes the matrix, passes it to the
 * markup process command and redraws. UpdateMarkingControl sets the cursor image to match the
 * mode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Colors = System.Windows.Media.Colors;
using Point = System.Windows.Point;
using Calmeno.Markup;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
	public class MarkerTool : MarkupToolBase
	{
		private bool _isEraser = false;
		private BitmapImage _cursorMarker;
		private BitmapImage _cursorEraser;

		public bool IsEraser
		{
			get { return _isEraser; }
			set
			{
				_isEraser = value;
				OnPropertyChanged("IsEraser");
			}
		}

		public MarkerTool() : base()
		{
			_cursorMarker =
				new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Marker.png", "Calmeno.Editor.Controls"));
			_cursorEraser =
				new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/MarkerEraser.png", "Calmeno.Editor.Controls"));
		}


		protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_markingControl.SelectedActiveObject == null)
				return;

			Point pos = e.GetPosition(_markingControl.CanvasMarkup);
			// The casts truncate toward zero, so a click at (12.8, 5.3) targets cell (12, 5).
			PointT<int> mousePos = new PointT<int>((int) pos.X, (int) pos.Y);

			Markup.Marker currentMarker = null;

			List<Markup.Marker> foundMarkers = _markingControl.CanvasMarkup.Matrix.Markers.FindAll(m => m.X == mousePos.X &&
			m.Y == mousePos.Y && m.IdActiveObject == _markingControl.SelectedActiveObject.ID);

			if (IsEraser)
			{
				foreach (Markup.Marker marker in foundMarkers)
				{
					if (marker != null)
					{
						_markingControl.CanvasMarkup.Matrix.Markers.Remove(marker);
						// Encoding and redrawing run once for each removed marker, inside the
						// loop.
						_processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
						_markingControl.CanvasMarkup.DrawMarkup();
					}
				}
			}
			else
			{
				if (foundMarkers.Count != 0)
					currentMarker = foundMarkers[0];

				// A marker can only go on a pixel that the matrix already assigns to the selected
				// object; other clicks change nothing.
				if (_markingControl.CanvasMarkup.Matrix[mousePos.X, mousePos.Y]
				    == _markingControl.SelectedActiveObject.ID)
				{
					if (currentMarker == null)
					{
						currentMarker = new Markup.Marker();
						currentMarker.X = (ushort) mousePos.X;
						currentMarker.Y = (ushort) mousePos.Y;
						currentMarker.IdActiveObject = (short) _markingControl.SelectedActiveObject.ID;
						_markingControl.CanvasMarkup.Matrix.Markers.Add(currentMarker);
						_processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
						_markingControl.CanvasMarkup.DrawMarkup();
					}
				}
			}
		}

		protected override void UpdateMarkingControl()
		{
			base.UpdateMarkingControl();
			if (_markingControl != null)
			{
				if (IsEraser)
				{
					_markingControl.CursorImage.Source = _cursorEraser;
				}
				else
				{
					_markingControl.CursorImage.Source = _cursorMarker;
				}
				// Both offsets are reset to zero for either cursor.
				_markingControl.CursorImageOffset.Y = _markingControl.CursorImageOffset.X = 0;
			}
		}

		public override void StopMarking()
		{
			
		}
	}
}
