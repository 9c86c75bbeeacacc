/*
 * WPF window built from XAML that exposes its image1 element so outside code can use it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf.VideoControl
{
    /// <summary>
    /// TestWindows.xaml 的交互逻辑
    /// </summary>
    public partial class TestWindows : Window
    {
        public TestWindows()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns the XAML-created element itself, so changes affect the displayed image.
        /// </summary>
        public Image im
        {
            get { return image1; }
        }
    }
}
