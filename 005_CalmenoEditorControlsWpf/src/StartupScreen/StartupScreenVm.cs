/*
 * Builds the data behind a startup screen: example project files found in a directory, up to three
 * recent projects from the settings, and commands for a new project, opening a project and
 * scrolling. Both lists are LINQ queries that stay unevaluated, so they read the disk or the
 * settings again each time they are enumerated. When either project command fires, its
 * PathEventArgs is passed on through FileSelectedEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calmeno.Editor.ViewModel;
using Calmeno.Log;

namespace Calmeno.Editor.Controls.Wpf.StartupScreen {
    class StartupScreenVm : ModelBase {

        #region commands
        
        private readonly NewProjectCommand _newProjectCmd = new NewProjectCommand();
        public NewProjectCommand NewProjectCmd {
            get { return _newProjectCmd; }
        }

        private readonly OpenProjectCommand _openProjectCmd = new OpenProjectCommand();
        public OpenProjectCommand OpenProjectCmd {
            get { return _openProjectCmd; }
        }

        private readonly ScrollForward _scrollForward = new ScrollForward();
        public ScrollForward ScrollForward {
            get { return _scrollForward; }
        }

        private readonly ScrollBackward _scrollBackward = new ScrollBackward();
        public ScrollBackward ScrollBackward {
            get { return _scrollBackward; }
        }
        #endregion

        public StartupScreenVm(string examplesDirectory, string extension) {
            if (Directory.Exists(examplesDirectory)) {
                // Only set when the directory exists; otherwise ExamplesCollection stays null.
                // Files are matched by the pattern built from the extension, e.g. "abc" gives
                // "*.abc".
                ExamplesCollection =
                 (from project in Directory.EnumerateFiles(examplesDirectory, string.Format("*.{0}", extension)).Select(s => new FileInfo(s))
                  select new ViewFileInfo {
                      // The display name drops the last four characters of the file name, e.g.
                      // "Intro.abc" becomes "Intro".
                      Name = project.Name.Substring(0, project.Name.Length - 4),
                      FullName = project.FullName
                  });
            }

            // The recent projects are the settings' list of opened project files; only three are
            // kept. This query is also deferred.
            MRUCollection = (from project in SettingsProject.Instance.ProjectFileList
             where !string.IsNullOrEmpty(project)
             select new FileInfo(project)).Take(3)
                                  .Select(f => new ViewFileInfo {
                                      Name = f.Name.Substring(0, f.Name.Length - 4),
                                      FullName = f.FullName
                                  });


            // Both commands share one handler, so a listener cannot tell new from open by the
            // sender.
            _newProjectCmd.Executed += ProjectCmd_Executed;
            _openProjectCmd.Executed += ProjectCmd_Executed;
        }

        private void ProjectCmd_Executed(object sender, PathEventArgs e) {
            if (FileSelectedEvent != null) {
                // Re-raises the event with the view model as sender and the command's arguments
                // unchanged; with no subscribers the path goes nowhere.
                FileSelectedEvent(this, e);
            }
        }

        public event EventHandler<PathEventArgs> FileSelectedEvent;

        public IEnumerable<ViewFileInfo> ExamplesCollection { get; private set; }
        public IEnumerable<ViewFileInfo> MRUCollection { get; private set; }
    }

    class ViewFileInfo {
        public string Name { get; set; }
        public string FullName { get; set; }
    }
}
