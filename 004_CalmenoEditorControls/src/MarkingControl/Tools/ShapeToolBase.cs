/*
 * Base for shape tools. It holds an IsEraser flag that raises a property change when set, and one
 * red preview Path created once and hidden. Whenever the marking control changes, the preview
 * moves from the previous control's markup canvas to the current one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public abstract class ShapeToolBase : MarkupToolBase
    {
        #region Fields

        protected Path _previewFigure;
        private bool _isEraser;

        #endregion

        #region Properties

        public bool IsEraser
        {
            get { return _isEraser; }
            set
            {
                _isEraser = value;
                OnPropertyChanged("IsEraser");
            }
        }

        #endregion

        #region Methods

        protected ShapeToolBase()
        {
            _previewFigure = new Path();
            _previewFigure.Stroke = new SolidColorBrush(Colors.Red);
            _previewFigure.StrokeThickness = 1;
            // The preview is not hit-testable, so it never takes mouse events meant for the canvas
            // beneath it.
            _previewFigure.IsHitTestVisible = false;
            _previewFigure.Visibility = Visibility.Collapsed;
        }

        protected override void UpdateMarkingControl()
        {
            // A WPF element can have only one parent panel, so the preview is removed from the old
            // canvas before it is added to the new one.
            if (_prevMarkingControlValue != null &&
                _prevMarkingControlValue.CanvasMarkup.Children.Contains(_previewFigure))
            {
                _prevMarkingControlValue.CanvasMarkup.Children.Remove(_previewFigure);
            }

            if (_markingControl != null)
            {
                _markingControl.CanvasMarkup.Children.Add(_previewFigure);
            }
        }

        #endregion
    }
}
