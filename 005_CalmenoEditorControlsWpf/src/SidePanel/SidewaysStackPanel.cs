using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calmeno.Editor.Controls.Wpf.SidePanel
{
    /// <summary>
    /// Stacks its children one under another, each turned on its side, so the PanelSet buttons
    /// read along the edge of the window.
    /// </summary>
    public class SidewaysStackPanel : StackPanel
    {
        public SidewaysStackPanel()
        {
            Orientation = Orientation.Vertical;
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            var element = visualAdded as FrameworkElement;
            if (element != null)
            {
                element.LayoutTransform = new RotateTransform(-90);
            }
        }
    }
}
