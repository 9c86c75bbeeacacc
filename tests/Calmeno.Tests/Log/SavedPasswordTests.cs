/*
 * Writes a settings file with a saved password into a temporary config folder, checks the typed
 * text is absent from it, then reads it back through a fresh SettingsProject.
 */
using System;
using System.IO;
using System.Linq;
using Calmeno.Log;
using Xunit;

namespace Calmeno.Tests.Log
{
    // These tests point XDG_CONFIG_HOME at their own folder: they must not run at the same time.
    [Collection("Settings file")]
    public class SavedPasswordTests
    {
        [Fact]
        public void ASavedPasswordIsNotWrittenAsTypedAndReadsBack()
        {
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Mono takes the application data folder from XDG_CONFIG_HOME, so the settings file
            // lands under this temporary folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            try
            {
                new SettingsProject { SavePwd = true, LastUserPwd = "letmein" }.WriteToXmlFile();

                // Single fails the test unless exactly one .xml file was written anywhere under
                // the folder.
                string settingsFile = Directory.GetFiles(home, "*", SearchOption.AllDirectories).Single(f => f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
                Assert.DoesNotContain("letmein", File.ReadAllText(settingsFile));

                SettingsProject read = new SettingsProject();
                read.ReadFromXmlFile();
                Assert.Equal("letmein", read.LastUserPwd);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                Directory.Delete(home, true);
            }
        }
    }
}
