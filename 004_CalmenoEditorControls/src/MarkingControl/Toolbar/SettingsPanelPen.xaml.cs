/*
 * Code-behind for the pen settings panel; it fills the size list with fixed pen widths from 1 to
 * 20.
 */
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.MarkingControl.Toolbar
{
    /// <summary>
    /// Логика взаимодействия для SettingsPanelPen.xaml
    /// </summary>
    public partial class SettingsPanelPen : UserControl
    {
        public SettingsPanelPen()
        {
            // Must run first, because ComboBoxSize is created by loading the XAML.
            InitializeComponent();

            ComboBoxSize.ItemsSource = new int[]{1,2,3,4,5,10,15,20};
        }
    }
}
