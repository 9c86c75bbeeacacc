/*
 * Loads a XAML-defined panel and keeps a public flag recording whether the mouse is over the panel
 * border, set by the border's enter and leave handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Calmeno.Editor.ViewModel;
using System.ComponentModel;

namespace Calmeno.Editor.Controls.Wpf.SidePanel
{
    public partial class PanelContent : UserControl
    {
        /// <summary>
        /// Stays false until the first MouseEnter on the border.
        /// </summary>
        public bool isMouseOver = false;

        public PanelContent()
        {
            InitializeComponent();
        }

        private void PanelBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            isMouseOver = true;
        }

        private void PanelBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseOver = false;
        }
    }
}
