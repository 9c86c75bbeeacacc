/*
 * Code-behind for a settings panel that turns eraser mode on the shape tool in its data context on
 * when a radio button is checked and off when it is unchecked.
 */
namespace Calmeno.Editor.Controls.MarkingControl.Toolbar {
    
    
    /// <summary>
    /// SettingsPanelShape
    /// </summary>
    public partial class SettingsPanelShape : System.Windows.Controls.UserControl {
        /// <summary>
        /// SettingsPanelShape
        /// </summary>
        public SettingsPanelShape() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Requires DataContext to be a ShapeToolBase, because another type makes the cast throw
        /// and null makes the assignment throw.
        /// </summary>
        private void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e) {
            (((Calmeno.Editor.Controls.MarkingControl.Tools.ShapeToolBase)(this.DataContext))).IsEraser = true;;
        }
        private void RadioButton_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            (((Calmeno.Editor.Controls.MarkingControl.Tools.ShapeToolBase)(this.DataContext))).IsEraser = false;
        }
    }
}
