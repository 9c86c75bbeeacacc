/*
 * Auto-marking tool that tracks by contours: it creates an AutoTrackerBySAS in contour mode and
 * hands it to the base class as the tracker. The tracker's starting region comes from
 * SelectionRect, which SetRectAroundMarkup sets to the bounding box of the selected object's cells
 * and markers. Each SelectionRect change is scaled from cells to canvas units and passed to the
 * tracker, but only while auto-tracking is not running. This seeding runs when a marking control
 * is attached, after marking stops, and on the control's frame and selection events, and a timer
 * tick stops marking once the tracker reports that it has finished.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Expression.Encoder.Profiles;
using System.Windows.Media;
using Calmeno.Editor.Commands;
using Calmeno.AutoTracking;
using Calmeno.Markup;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.AutoTracking.Wpf;
using System.ComponentModel;
using Calmeno.Api;

#endregion

namespace Calmeno.Editor.Controls.Wpf.MarkingControl.Tools {
	/// <summary>
	/// Класс для работы с автомаркером на основе контуров
	/// </summary>

	public class ContourTrackingTool : AutoTrackingToolBase {

		AutoTrackerBySAS _sasTracker;


		public ContourTrackingTool() {

			_sasTracker = new AutoTrackerBySAS();
			_sasTracker.TypeSAS = AutoTrackerType.Contour;
			// _tracker is the base class's tracker; keeping the typed reference in _sasTracker
			// gives access to the members specific to this tracker that are used below.
			_tracker = _sasTracker;

			PropertyChanged += new PropertyChangedEventHandler(ContourTrackingTool_PropertyChanged);
		}

		void ContourTrackingTool_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case "SelectionRect":
					// While auto-tracking runs, selection changes are not pushed into the tracker.
					// Cell coordinates become canvas units through CellSize: with CellSize 4, a
					// SelectionRect of (2, 3, 5, 6) gives (8, 12, 20, 24).
					if (_markingControl.CurrentState != VideoState.AutoTracking) {
						Rect rect = new Rect();
						rect.X = _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.X;
						rect.Y = _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Y;
						rect.Width = _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Width;
						rect.Height = _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Height;
						_sasTracker.SetUserInputParameters(rect);
					}
					break;
			}
		}

		protected override void Timer_Tick(object sender, EventArgs e) {
			base.Timer_Tick(sender, e);
			// The base tick runs first; once the tracker no longer reports automarking, marking is
			// stopped from here, which also seeds the region again.
			if (!_sasTracker.IsAutomarkig)
				StopMarking();

		}

		/// <summary>
		/// Stopping clears the canvas, whose empty SelectionRect resets the tracker's region, so the
		/// region is seeded again from the object's markup for the next Start.
		/// </summary>
		public override void StopMarking() {
			base.StopMarking();
			if (_markingControl.SelectedActiveObject != null)
				SetRectAroundMarkup();
		}

		protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { }

		protected override void UpdateMarkingControl() {

			// Both buffers are replaced with empty matrices on every control change, before
			// seeding may refill them through FillBuffer.
			_bufferForeground = new MarkupMatrix();
			_bufferBackground = new MarkupMatrix();

			// The tracker is seeded from the selected object's markup in the current frame, and
			// again whenever the frame or the selection changes (CurrentObjectMapListChanged
			// clears the selection and runs this update).
			if (_prevMarkingControlValue != null) {
				// Handlers move from the previous control to the current one, so events from a
				// replaced control no longer reach this tool.
				_prevMarkingControlValue.CurrentObjectMapListChanged -= CurrentObjectMapListChanged;
				_prevMarkingControlValue.SelectedActiveObjectChanged -= CurrentObjectMapListChanged;
			}
			if (_markingControl != null) {
				_markingControl.CurrentObjectMapListChanged += CurrentObjectMapListChanged;
				_markingControl.SelectedActiveObjectChanged += CurrentObjectMapListChanged;
				if (_markingControl.SelectedActiveObject != null)
					SetRectAroundMarkup();
			}
		}

		protected void SetRectAroundMarkup() {
			MarkupMatrix matrix = _markingControl.CanvasMarkup.Matrix;

			// A marker counts for the object whether its IdActiveObject is positive or negative,
			// hence the absolute value.
			Marker[] markers = matrix.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _markingControl.SelectedActiveObject.ID).ToArray();

			// The bounds start at opposite extremes, so the first matching cell sets all four of
			// them.
			int xStart = int.MaxValue;
			int yStart = int.MaxValue;
			int xEnd = int.MinValue;
			int yEnd = int.MinValue;

			bool isTracked = false;

			for (int y = 0; y < matrix.Height; y++) {
				for (int x = 0; x < matrix.Width; x++) {

					Marker m = markers.FirstOrDefault(marker => marker.X == x && marker.Y == y);

					// A cell belongs to the object if the matrix holds its ID there or if one of
					// its markers sits on that cell.
					if (matrix[x, y] == _markingControl.SelectedActiveObject.ID || m != null) {

						isTracked = true;
						if (x < xStart)
							xStart = x;

						if (x > xEnd)
							xEnd = x;

						if (y < yStart)
							yStart = y;

						if (y > yEnd)
							yEnd = y;
					}
				}
			}

			// The bounds are inclusive, so one is added back below: cells from x 2 to x 5 give a
			// width of 3 here and 4 in the rectangle.
			int width = xEnd - xStart;
			int height = yEnd - yStart;

			// When no cell matches, the bounds stay at their extremes, and the current
			// SelectionRect, buffer and display are left unchanged.
			if (isTracked) {

				SelectionRect = new RectT<int>(xStart, yStart, width + 1, height + 1);
				FillBuffer();
				ShowSelectionRect();
			}
		}
	}
}
