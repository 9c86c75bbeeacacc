using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.Toolbar
{
    /// <summary>
    /// Lays out the buttons and panels placed in it in a row. Every ToolPresenter with a Tool, placed
    /// directly or inside a nested panel, is listed in Tools. Pressing a button makes its tool the
    /// project's current tool; the buttons follow the project's current tool.
    /// </summary>
    public class Toolbar : StackPanel
    {
        private readonly Dictionary<ToolBase, ToolPresenter> _tools = new Dictionary<ToolBase, ToolPresenter>();
        private AvsProject _project;

        public IDictionary<ToolBase, ToolPresenter> Tools
        {
            get { return _tools; }
        }

        public Toolbar()
        {
            Orientation = Orientation.Horizontal;
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(ToolPresenterChecked));
            AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(ToolPresenterUnchecked));
            AvsProject.CurrentProjectChanged += CurrentProjectChanged;
            CurrentProjectChanged(AvsProject.CurrentProject, EventArgs.Empty);

            Loaded += ToolbarLoaded;
        }

        private void ToolbarLoaded(object sender, RoutedEventArgs e)
        {
            _tools.Clear();
            CollectTools(this);
        }

        private void CollectTools(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                ToolPresenter presenter = child as ToolPresenter;
                if (presenter != null && presenter.Tool != null)
                    _tools[presenter.Tool] = presenter;

                DependencyObject element = child as DependencyObject;
                if (element != null)
                    CollectTools(element);
            }
        }

        private void ToolPresenterChecked(object sender, RoutedEventArgs e)
        {
            ToolPresenter presenter = e.OriginalSource as ToolPresenter;
            if (presenter != null && presenter.Tool != null && _project != null)
                _project.CurrentTool = presenter.Tool;
        }

        private void ToolPresenterUnchecked(object sender, RoutedEventArgs e)
        {
            ToolPresenter presenter = e.OriginalSource as ToolPresenter;
            if (presenter != null && presenter.Tool != null && _project != null && _project.CurrentTool == presenter.Tool)
                _project.CurrentTool = null;
        }

        private void CurrentProjectChanged(object sender, EventArgs e)
        {
            if (_project != null)
                _project.PropertyChanged -= ProjectPropertyChanged;
            _project = sender as AvsProject;
            if (_project != null)
            {
                _project.PropertyChanged += ProjectPropertyChanged;
                // After New or Open the buttons show the new project's current tool at once.
                ProjectPropertyChanged(_project, new PropertyChangedEventArgs("CurrentTool"));
            }
        }

        /// <summary>
        /// Only the button of the current tool stays pressed.
        /// </summary>
        private void ProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentTool")
                return;

            foreach (KeyValuePair<ToolBase, ToolPresenter> pair in _tools)
                pair.Value.IsChecked = pair.Key == _project.CurrentTool;
        }
    }
}
