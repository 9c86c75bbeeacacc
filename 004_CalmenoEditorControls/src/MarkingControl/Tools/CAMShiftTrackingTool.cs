/*
 * Wraps a CAMShift auto tracker as a marking tool: it installs the tracker as the base class's
 * _tracker and reconfigures it from its own property changes. A SelectionRect change made outside
 * auto tracking is converted from matrix cells to canvas units and passed to the tracker as user
 * input. A ColorCount change sets all three channel bin counts to that value.
 */
using Calmeno.AutoTracking;
using Calmeno.Editor.ViewModel;
using System.ComponentModel;
using System.Windows;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public class CAMShiftTrackingTool : AutoTrackingToolBase
    {
        #region Поля.

        private AutoTrackerCAMShift _camShiftTracker;
        private byte _colorCount;

        #endregion

        public byte ColorCount
        {
            get { return _colorCount; }
            set
            {
                _colorCount = value;
                OnPropertyChanged("ColorCount");
            }
        }

        #region .Ctor

        public CAMShiftTrackingTool()
        {
            _camShiftTracker = new AutoTrackerCAMShift();
            _tracker = _camShiftTracker;
            // The default of 2 is assigned to the field, so OnPropertyChanged does not run and the
            // tracker's bin counts are not set here.
            _colorCount = 2;

            PropertyChanged += new PropertyChangedEventHandler(CAMShiftTrackingTool_PropertyChanged);
        }

        #endregion

        void CAMShiftTrackingTool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectionRect":
                    #region Установка параметров трекера по выделенной пользователем области

                    // Selection changes while tracking are ignored (stepping a frame clears the
                    // selection); the tracker is only reseeded from the user's selection.
                    if (_markingControl.CurrentState != VideoState.AutoTracking)
                    {
                        Rect rect = new Rect();
                        // Example: with CellSize 4, a selection at cell (3, 5) sized 10 by 2
                        // becomes a rect at (12, 20) sized 40 by 8.
                        rect.X = _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.X;
                        rect.Y = _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Y;
                        rect.Width = _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Width;
                        rect.Height = _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Height;

                        _camShiftTracker.SetUserInputParameters(new object[] { rect });
                    }

                    #endregion
                    break;
                case "ColorCount":
                    #region Установка цветности

                    // The handler runs only when OnPropertyChanged("ColorCount") is raised, so all
                    // three channels always get the same bin count.
                    _camShiftTracker.NumBinCh1 = _colorCount;
                    _camShiftTracker.NumBinCh2 = _colorCount;
                    _camShiftTracker.NumBinCh3 = _colorCount;

                    #endregion
                    break;
            }
        }
    }
}
