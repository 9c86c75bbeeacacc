/*
 * Settings dialog bound to a SettingsProject DataContext. The radio buttons change the rendering
 * type at once, on both the settings object and the linked VideoViewControl. OK writes the
 * settings to the XML file. Cancel rereads the file and reapplies its rendering type and culture,
 * which undoes unsaved changes.
 */
namespace Calmeno.Editor
{
    using Calmeno.Editor.Controls.Wpf.Resources;
    using Calmeno.Editor.Controls.Wpf.VideoControl;
    using MediaElementType = Calmeno.Log.MediaElementType;
    using Calmeno.Editor.ViewModel;

    using System;
    using System.Windows;

    /// <summary>
    /// Логика взаимодействия для DlgProjectSetting.xaml
    /// </summary>
    public partial class DlgProjectSetting : Window
    {
        /// <summary>
        /// Player whose rendering mode is switched live while the user picks an option; it must be
        /// set before the radio buttons or Cancel are used.
        /// </summary>
        public VideoViewControl LinkVideoViewControl { get; set; }

        public DlgProjectSetting()
        {
            this.InitializeComponent();
            this.ComboBoxLanguage.Items.Add(LocalizedStrings.Language_Russian);
            this.ComboBoxLanguage.Items.Add(LocalizedStrings.Language_English);

            this.Loaded += this.DlgProjectSettingLoaded;
            // Static event that keeps the title in the current language when the culture changes.
            CultureChanger.CurrentCultureChanged += this.CultureChangerCurrentCultureChanged;
            this.Title = LocalizedStrings.Setting_Program;
        }

        private void CultureChangerCurrentCultureChanged(object sender, EventArgs e)
        {
            this.Title = LocalizedStrings.Setting_Program;
        }

        /// <summary>
        /// Checks the radio button that matches the stored rendering type; any other value leaves
        /// both buttons unchecked.
        /// </summary>
        private void DlgProjectSettingLoaded(object sender, RoutedEventArgs e)
        {
            if (((SettingsProject)this.DataContext).MediaElementTypeIndex == MediaElementType.MediaElement)
            {
                this.CheckedMediaElement.IsChecked = true;
            }

            if (((SettingsProject)this.DataContext).MediaElementTypeIndex == MediaElementType.DirectShow)
            {
                this.CheckedDirectShow.IsChecked = true;
            }
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            var settingsProject = (SettingsProject)this.DataContext;
            settingsProject.WriteToXmlFile();
            this.Close();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            var settingsProject = (SettingsProject)this.DataContext;

            // Reloading discards changes made through the radio buttons and the language box, so
            // the live player and the culture are reset to match the restored values.
            settingsProject.ReadFromXmlFile();

            if (settingsProject.MediaElementTypeIndex == MediaElementType.DirectShow)
            {
                this.LinkVideoViewControl.SetRendering(MediaElementType.DirectShow);
            }

            if (settingsProject.MediaElementTypeIndex == MediaElementType.MediaElement)
            {
                this.LinkVideoViewControl.SetRendering(MediaElementType.MediaElement);
            }

            settingsProject.SetCulture();

            this.Close();
        }

        /// <summary>
        /// Selects MediaElement rendering; it takes effect at once but is kept only if OK saves it.
        /// </summary>
        private void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            ((SettingsProject)this.DataContext).MediaElementTypeIndex = MediaElementType.MediaElement;
            this.LinkVideoViewControl.SetRendering(MediaElementType.MediaElement);    
        }

        /// <summary>
        /// Selects DirectShow rendering and applies it to the player at once; it is likewise kept
        /// only if OK saves it.
        /// </summary>
        private void RadioButtonCheckedInShowHistory(object sender, RoutedEventArgs e)
        {
            ((SettingsProject)this.DataContext).MediaElementTypeIndex = MediaElementType.DirectShow;
            this.LinkVideoViewControl.SetRendering(MediaElementType.DirectShow);      
        }
    }
}
