/*
 * Keeps a PointTrackingTool's FillRectType in step with three radio buttons. On load, the button
 * for the tool's current value is checked. Checking a button writes its value back to the tool.
 * Both handlers read the tool from DataContext, so it must already be a PointTrackingTool when the
 * control loads.
 */
using System.Windows;
using System.Windows.Controls;
using Calmeno.Editor.Controls.Wpf.MarkingControl.Tools;
using Calmeno.AutoTracking.Wpf;

namespace Calmeno.Editor.Controls.Wpf.MarkingControl.Toolbar
{
    /// <summary>
    /// Interaction logic for SettingsPanelPointTracking.xaml
    /// </summary>
    public partial class SettingsPanelPointTracking : UserControl
    {
        public SettingsPanelPointTracking()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(SettingsPanelManualTrackingLoaded);
        }

        void SettingsPanelManualTrackingLoaded(object sender, RoutedEventArgs e)
        {
            PointTrackingTool tool = DataContext as PointTrackingTool;
            // A value outside these three cases leaves every button as the markup set it.
            switch (tool.FillRectType)
            {
                case FillRectType.Remove:
                    RadioButtonErase.IsChecked = true;
                    break;
                // The "Current" button stands for Auto, here and in RadioButton_Checked.
                case FillRectType.Auto:
                    RadioButtonCurrent.IsChecked = true;
                    break;
                case FillRectType.Manual:
                    RadioButtonFill.IsChecked = true;
                    break;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PointTrackingTool tool = DataContext as PointTrackingTool;
            // The sender is compared by reference with the three named buttons, so any other
            // sender leaves FillRectType unchanged.
            if (sender == RadioButtonCurrent)
                tool.FillRectType = FillRectType.Auto;
            else if (sender == RadioButtonErase)
                tool.FillRectType = FillRectType.Remove;
            else if (sender == RadioButtonFill)
                tool.FillRectType = FillRectType.Manual;
        }
    }
}
