/*
 * A concrete drag tool whose shape is a semi-transparent black rectangle, 200 by 100 with rounded
 * corners, placed in MainGrid and wired for dragging.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Calmeno.Editor.Controls.Wpf.Tools;

namespace Calmeno.Editor.Controls.Wpf.NewTools
{
    public class RectangleTool : BaseTool
    {
        public Rectangle RectElement
        {
            get
            {
                // Returns null when ShapeElement holds a shape other than a Rectangle.
                return ShapeElement as Rectangle;
            }
            set
            {
                ShapeElement = value;
            }
        }

        public RectangleTool()
        {
            ShapeElement = new Rectangle();
            ShapeElement.Opacity = 0.5;
            ShapeElement.Fill = Brushes.Black;
            ShapeElement.Width = 200;
            ShapeElement.Height = 100;
            RectElement.RadiusX = 5;
            RectElement.RadiusY = 5;
            MainGrid.Children.Add(ShapeElement);
            // Runs last, because InitTool attaches handlers only when ShapeElement is already set.
            InitTool();
        }
    }
}
