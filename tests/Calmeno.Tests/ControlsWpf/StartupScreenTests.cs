using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calmeno.Editor.Controls.Wpf;
using Calmeno.Editor.Controls.Wpf.StartupScreen;
using Calmeno.Log;
using Xunit;

namespace Calmeno.Tests.ControlsWpf
{
    // These tests point XDG_CONFIG_HOME at their own folder: they must not run at the same time.
    [Collection("Settings file")]
    public class StartupScreenTests
    {
        [Fact]
        public void ListsExamplesAndRecentProjectsAndReportsTheChosenPath()
        {
            string examples = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(examples);
            File.WriteAllText(Path.Combine(examples, "Demo.avs"), "");
            File.WriteAllText(Path.Combine(examples, "notes.txt"), "");
            // The settings file, if read here first, lives under the application data folder (XDG_CONFIG_HOME under Mono).
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(examples, "config"));
            List<string> oldList = SettingsProject.Instance.ProjectFileList;
            SettingsProject.Instance.ProjectFileList = new List<string> { "/p/First.avs", "", "/p/Second.avs", "/p/Third.avs", "/p/Fourth.avs" };
            try
            {
                StartupScreenVm vm = new StartupScreenVm(examples, "avs");
                Assert.Equal(new[] { "Demo" }, vm.ExamplesCollection.Select(f => f.Name));
                // The recent list is the settings' opened project files: the first three that are set.
                Assert.Equal(new[] { "First", "Second", "Third" }, vm.MRUCollection.Select(f => f.Name));
                Assert.Equal(Path.GetFullPath("/p/First.avs"), vm.MRUCollection.First().FullName);

                List<string> chosen = new List<string>();
                vm.FileSelectedEvent += (s, e) => chosen.Add(e.Path);
                vm.OpenProjectCmd.Execute(vm.MRUCollection.First().FullName);
                vm.NewProjectCmd.Execute(null);
                Assert.Equal(new[] { Path.GetFullPath("/p/First.avs"), null }, chosen);
            }
            finally
            {
                SettingsProject.Instance.ProjectFileList = oldList;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                Directory.Delete(examples, true);
            }
        }
    }
}
