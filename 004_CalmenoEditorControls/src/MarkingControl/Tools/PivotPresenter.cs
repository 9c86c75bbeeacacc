using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    /// <summary>
    /// The square resize handle that a Pivot shows at a corner or side of a selection.
    /// </summary>
    public class PivotPresenter : UserControl
    {
        public PivotPresenter()
        {
            Content = new Rectangle
            {
                Width = 8,
                Height = 8,
                Fill = Brushes.White,
                Stroke = Brushes.Black,
                StrokeThickness = 1
            };
        }
    }
}
