/*
 * Shows radio buttons for the three manual tracking modes of a ManualMarkingTool taken from the
 * DataContext. On Loaded it checks the button that matches the tool's current ManualTrackingType,
 * and checking a button writes that button's mode back to the tool. The DataContext must already
 * hold a ManualMarkingTool when Loaded fires and whenever a button gets checked.
 */
using Calmeno.Editor.Controls.MarkingControl.Tools;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.MarkingControl.Toolbar
{
    /// <summary>
    /// Interaction logic for SettingsPanelManualTracking.xaml
    /// </summary>
    public partial class SettingsPanelManualTracking : UserControl
    {
        #region .Ctor

        public SettingsPanelManualTracking()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(SettingsPanelManualTrackingLoaded);
        }

        #endregion

        #region Обработчики событий

        private void SettingsPanelManualTrackingLoaded(object sender, RoutedEventArgs e)
        {
            ManualMarkingTool manualMarkingTool = this.DataContext as ManualMarkingTool;

            // Setting IsChecked raises that button's Checked event; a type outside these three
            // cases leaves every button as it was.
            switch (manualMarkingTool.ManualTrackingType)
            {
                case ManualTrackingType.Erase:
                    RadioButtonErase.IsChecked = true;
                    break;
                case ManualTrackingType.Current:
                    RadioButtonCurrent.IsChecked = true;
                    break;
                case ManualTrackingType.Fill:
                    RadioButtonFill.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Обработчик нажатия радио-кнопки.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ManualMarkingTool markingTool = this.DataContext as ManualMarkingTool;
            // The sender is compared by reference to pick the mode, so an unknown sender changes
            // nothing.
            if (sender == RadioButtonCurrent)
            {
                markingTool.ManualTrackingType = ManualTrackingType.Current;
            }
            else if (sender == RadioButtonErase)
            {
                markingTool.ManualTrackingType = ManualTrackingType.Erase;
            }
            else if (sender == RadioButtonFill)
            {
                markingTool.ManualTrackingType = ManualTrackingType.Fill;
            }
        }

        #endregion
    }
}
