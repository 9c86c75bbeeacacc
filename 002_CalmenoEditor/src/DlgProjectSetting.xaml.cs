/*
 * Backs a settings window whose DataContext must be a SettingsProject. The constructor fills the
 * language and update-frequency combo boxes and keeps the title localized as the culture changes.
 * OK saves the settings to XML and Cancel reloads them from XML. Both then push the selected
 * media-element type to LinkVideoViewControl before closing. The update button starts an update
 * through Updater.Instance.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using static Calmeno.Api.ApiHelper;
using Calmeno.IO;
using Calmeno.Log;
using Calmeno.Editor.Controls.Wpf.Resources;
using Calmeno.Editor.Controls.Wpf.VideoControl;
using Microsoft.Win32;

using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor
{
    /// <summary>
    /// Interaction logic for DlgProjectSetting.xaml
    /// </summary>
    public partial class DlgProjectSetting : Window
    {
        public VideoViewControl LinkVideoViewControl { get; set; }
        public FileServiceHelper FHelper { get; set; }

        /// <summary>
        /// This is a combo-box item that pairs a stored EnumUpdateFrequency value with its
        /// localized display text.
        /// </summary>
        public class UpdateFrequencyType
        {
            public EnumUpdateFrequency UpdateFrequency { get; set; }
            public string UpdateFrequencyName { get; set; }
        }

        public DlgProjectSetting()
        {
            InitializeComponent();

            ComboBoxLanguage.Items.Add(LocalizedStrings.Language_Russian);
            ComboBoxLanguage.Items.Add(LocalizedStrings.Language_English);

            this.Loaded += DlgProjectSetting_Loaded;
            // The list items were added with the culture current at construction, so only the
            // title is refreshed when the culture changes.
            CultureChanger.CurrentCultureChanged += CultureChanger_CurrentCultureChanged;

            Title = LocalizedStrings.Setting_Program;

            comboFrequency.Items.Add(new UpdateFrequencyType { UpdateFrequency = EnumUpdateFrequency.UpdateFrequencyOnEveryLaunch, UpdateFrequencyName = LocalizedStrings.UpdateFrequencyOnEveryLaunch });
            comboFrequency.Items.Add(new UpdateFrequencyType { UpdateFrequency = EnumUpdateFrequency.UpdateFrequencyDaily, UpdateFrequencyName = LocalizedStrings.UpdateFrequencyDaily });
            comboFrequency.Items.Add(new UpdateFrequencyType { UpdateFrequency = EnumUpdateFrequency.UpdateFrequencyWeekly, UpdateFrequencyName = LocalizedStrings.UpdateFrequencyWeekly });
            comboFrequency.Items.Add(new UpdateFrequencyType { UpdateFrequency = EnumUpdateFrequency.UpdateFrequencyMonthly, UpdateFrequencyName = LocalizedStrings.UpdateFrequencyMonthly });
        }

        void CultureChanger_CurrentCultureChanged(object sender, EventArgs e)
        {
            Title = LocalizedStrings.Setting_Program;
        }

        void DlgProjectSetting_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
                // A failed cast here means DataContext was not set to a SettingsProject before the
                // user pressed OK.
                var settings = (SettingsProject)DataContext;
                settings.WriteToXmlFile();

            // LinkVideoViewControl must be assigned by whoever opens the dialog, or this call
            // fails.
            LinkVideoViewControl.ChangeMediaElement(((SettingsProject)DataContext).MediaElementTypeIndex);
           
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Reading the XML file again replaces any in-memory edits made in the dialog with the
            // last saved values. That is how Cancel discards changes.
            var settings = (SettingsProject)DataContext;
            settings.ReadFromXmlFile();

            LinkVideoViewControl.ChangeMediaElement(settings.MediaElementTypeIndex);
            Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Updater.Instance.DoBeginUpdate(true);
        }
    }
}
