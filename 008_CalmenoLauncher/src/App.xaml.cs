using System;
using System.Linq;
using System.Windows;

using System.IO;
using System.Xml.Linq;
using System.ComponentModel;
using System.Globalization;
using Calmeno.Launcher.Properties;

namespace Calmeno.Launcher
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // This is the settings file the editor writes under the roaming application data
            // folder.
            string settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor\\CalmenoEditorSettings.xml";
         
            if (File.Exists(settingsPath))
            {
                // if the CalmenoEditorSettings file, created by the Editor, is present then we want to consider the followign settings:
                // Launcher auto-update Frequency (every day, every week, every two weeks etc.), last launch date
                try
                {
                    XElement root = XElement.Load(settingsPath);

                    // SingleOrDefault returns null when the element is missing but throws when it
                    // appears more than once.
                    XElement launcherSettings = root.Elements().SingleOrDefault(x => x.Name == ("LauncherSettings"));

                    if (launcherSettings != null)
                    {
                        XElement frequencyElement = launcherSettings.Elements().SingleOrDefault(x => x.Name == ("UpdateFrequency"));
                        XElement lastUpdateElement = launcherSettings.Elements().SingleOrDefault(x => x.Name == ("LastUpdate"));

                        if (lastUpdateElement != null && frequencyElement != null)
                        {
                            // Invariant culture makes parsing independent of the user's locale,
                            // and a malformed value throws into the catch below.
                            DateTime lastUpdateDT = DateTime.Parse(lastUpdateElement.Value, CultureInfo.InvariantCulture);

                            // Fractional values are accepted, so 0.5 means twelve hours.
                            float updateFrequencyDays = float.Parse(frequencyElement.Value, CultureInfo.InvariantCulture);

                            // Both sides are in days. For example, a LastUpdate 3 days ago with
                            // UpdateFrequency 7 gives 3 <= 7, so the update is skipped. A
                            // LastUpdate in the future gives a negative span and also skips it.
                            if ((DateTime.Now - lastUpdateDT).TotalDays <= updateFrequencyDays)
                            {
                                // don't update, because the last time was too recent given the frequency - just launch the Editor application
                                SplashScreen.TryStartMainApplication();
                            }

                            
                            // Do the update as usual
                        }
                        else
                        {
                            // Error - can't find the Elements that we need - do the update anyway
                            SplashScreen.InstallComplete();
                        }
                    
                    }
                    else
                    {
                        // We don't have the neccessary data here - do the update as usual
                        SplashScreen.InstallComplete();
                    }


                }
                catch (Exception) //The file is oddly formatted
                {
                    
                }


            }
            else
            {
                // We don't have the neccessary data here - do the update as usual
                SplashScreen.InstallComplete();
            }

        }
    }
}
