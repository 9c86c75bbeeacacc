/*
 * A Canvas subclass whose constructor does nothing, so it behaves exactly like a plain Canvas.
 */
namespace Calmeno.Editor.Controls.MarkingControl
{
    using Calmeno.Editor.ViewModel;
    using System.Windows;
    using System.Windows.Controls;

    public class CanvasTools : Canvas
    {
        public CanvasTools()
        {
        }
    }
}
