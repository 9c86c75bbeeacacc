/*
 * WPF user control code-behind that only loads its XAML layout on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf.SidePanel
{
    public partial class PanelButton : UserControl
    {
        public PanelButton()
        {
            InitializeComponent();
        }
    }
}
