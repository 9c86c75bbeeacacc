/*
 * A WPF user control whose only code loads its XAML markup.
 */
using System.Windows.Controls;
namespace Calmeno.Editor {
    /// <summary>
    /// Interaction logic for StatusProjectControl.xaml.
    /// </summary>
    public partial class StatusProjectControl : UserControl {
        #region Constructor

        public StatusProjectControl() {
            // Builds the XAML-declared child elements; without this call the control renders
            // empty.
            this.InitializeComponent();
        }

        #endregion
    }
}
