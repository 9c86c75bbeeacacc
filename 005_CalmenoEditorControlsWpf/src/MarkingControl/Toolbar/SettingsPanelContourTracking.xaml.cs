/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf.MarkingControl.Toolbar
{
    public partial class SettingsPanelContourTracking : UserControl
    {
        public SettingsPanelContourTracking()
        {
            InitializeComponent();
        }
    }
}
