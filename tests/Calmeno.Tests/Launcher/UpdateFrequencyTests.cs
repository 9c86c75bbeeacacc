using System;
using System.Globalization;
using System.IO;
using Calmeno.Log;
using Xunit;

namespace Calmeno.Tests.Launcher
{
    // These tests point XDG_CONFIG_HOME at their own folder: they must not run at the same time.
    [Collection("Settings file")]
    public class UpdateFrequencyTests
    {
        [Fact]
        public void FrequencyIsWrittenAsTheDaysTheLauncherReads()
        {
            // The settings file lives under the application data folder, which Mono takes from XDG_CONFIG_HOME.
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            try
            {
                new SettingsProject { LauncherFrequency = EnumUpdateFrequency.UpdateFrequencyMonthly }.WriteToXmlFile();

                // The launcher parses UpdateFrequency as days and skips the update while the days
                // since LastUpdate stay within it.
                string days = (string)XmlSettingsProgram.GetValueParameter("LauncherSettings", "UpdateFrequency");
                Assert.Equal(30f, float.Parse(days, CultureInfo.InvariantCulture));

                SettingsProject read = new SettingsProject();
                read.ReadFromXmlFile();
                Assert.Equal(EnumUpdateFrequency.UpdateFrequencyMonthly, read.LauncherFrequency);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                Directory.Delete(home, true);
            }
        }
    }
}
