/*
 * Keeps a toolbar's tool buttons in step with the object selected in a MarkingControl. The toolbar
 * binds its own DataContext into a dependency property. When that value changes, the change
 * callback moves the SelectedActiveObjectChanged subscription from the old MarkingControl to the
 * new one. On each selection change every presenter is first disabled. Then, if an object is
 * selected, its Sidebar, Popup and Picture behaviours decide which presenters are enabled again
 * and which are hidden. Tools is the inherited map from each tool to its presenter, and all
 * changes are made on the presenters.
 */
#region Usings

using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.Controls.Toolbar;
using Calmeno.Editor.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

#endregion

namespace Calmeno.Editor.Controls.MarkingControl.Toolbar
{
    public class MarkupToolbar : Editor.Controls.Toolbar.Toolbar
    {
        #region Member

        /// <summary>
        /// The control currently subscribed to. It is null until a DataContext arrives, and null
        /// again when the DataContext is cleared.
        /// </summary>
        private MarkingControl _markingControl = null;

        #endregion

        #region DependencyProperty

        /// <summary>
        /// Exists only to get change notices for DataContext through the binding made in the
        /// constructor, so its value is the DataContext itself.
        /// </summary>
        public static readonly DependencyProperty DataContextListenerProperty =
            DependencyProperty.Register("DataContextListener", typeof(object), typeof(MarkupToolbar), new PropertyMetadata(null, DataContextListenerPropertyChanged));

        private static void DataContextListenerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The old control is unsubscribed first, so a toolbar given a new DataContext stops
            // reacting to the previous one.
            MarkupToolbar markupToolbar = (MarkupToolbar)d;
            if (markupToolbar._markingControl != null)
                markupToolbar._markingControl.SelectedActiveObjectChanged -= markupToolbar.SelectedActiveObjectChanged;
            // This direct cast throws if the DataContext is anything other than a MarkingControl
            // or null.
            markupToolbar._markingControl = (MarkingControl)e.NewValue;
            if (markupToolbar._markingControl != null)
                markupToolbar._markingControl.SelectedActiveObjectChanged += markupToolbar.SelectedActiveObjectChanged;
        }
        #endregion

        #region Events

        
        private void SelectedActiveObjectChanged(object sender, EventArgs e)
        {
            // Disabling first means that no selection leaves every presenter disabled. Visibility
            // is not reset here, so a presenter hidden by an earlier selection stays hidden until
            // a later branch shows it.
            DeactivateAllTools();

            if (_markingControl.SelectedActiveObject == null)
                return;

            ActiveObject activeObject = _markingControl.SelectedActiveObject;

            //Disable and hide all other layers of manual marking as it it mode ManualTracking
            if (!(activeObject.SidebarBehaviour == EnableBehaviour.Static ||
                activeObject.PopupBehaviour == EnableBehaviour.Static ||
                activeObject.PictureBehaviour == EnableBehaviour.Static))
            {
                // When no behaviour is Static, selection tools in ManualTracking mode are disabled
                // and hidden, and every other presenter is enabled and shown.
                foreach (KeyValuePair<ToolBase, ToolPresenter> keyValuePair in Tools)
                {
                    if (keyValuePair.Key is VisualObjectSelectionBase)
                    {
                        VisualObjectSelectionBase selectionTool = (VisualObjectSelectionBase)keyValuePair.Key;
                        if (selectionTool.VisualObjectToolMode == VisualObjectToolMode.ManualTracking)
                        {
                            // Hide other manual Marking tools
                            keyValuePair.Value.IsEnabled = false;
                            keyValuePair.Value.Visibility = Visibility.Hidden;
                            continue;
                        }
                    }

                    // other areas
                    keyValuePair.Value.IsEnabled = true;
                    keyValuePair.Value.Visibility = Visibility.Visible;
                }
            }
            else if (activeObject.SidebarBehaviour == EnableBehaviour.Static)
            {
                //Disable and hide all other layers of manual marking as it it mode ManualTracking
                foreach (KeyValuePair<ToolBase, ToolPresenter> keyValuePair in Tools)
                {
                    // The Sidebar branch is tested before Popup and Picture, so it wins. For
                    // example, with Sidebar and Popup both Static only the sidebar tool is
                    // offered. Other selection tools stay disabled, and they are hidden only if in
                    // ManualTracking mode. Presenters of any other kind stay disabled from the
                    // reset.
                    if (keyValuePair.Key is VisualObjectSelectionBase)
                    {
                        VisualObjectSelectionBase selectionTool = (VisualObjectSelectionBase)keyValuePair.Key;
                        if (keyValuePair.Key is SidebarSelectionTool)
                        {
                            keyValuePair.Value.IsEnabled = true;
                            keyValuePair.Value.Visibility = Visibility.Visible;
                            continue;

                        }
                        else
                        {
                            keyValuePair.Value.IsEnabled = false;

                            if (selectionTool.VisualObjectToolMode == VisualObjectToolMode.ManualTracking)
                            {
                                // Hide other manual Marking tools
                                keyValuePair.Value.Visibility = Visibility.Hidden;

                            }
                            
                        }

                        


                    }
                    // Reached by every presenter not skipped by the continue above, so
                    // ManualMarkingTool presenters are disabled and hidden in this branch.
                    if (keyValuePair.Key is ManualMarkingTool)
                    {
                        keyValuePair.Value.IsEnabled = false;
                        keyValuePair.Value.Visibility = Visibility.Hidden;
                    }

                }
            }
            else if (activeObject.PopupBehaviour == EnableBehaviour.Static)
            {
                //Disable and hide all other layers of manual marking as it it mode ManualTracking
                foreach (KeyValuePair<ToolBase, ToolPresenter> keyValuePair in Tools)
                {
                    // Same rules as the Sidebar branch, with PopupSelectionTool as the one tool
                    // enabled and shown. It is reached only when Sidebar is not Static.
                    if (keyValuePair.Key is VisualObjectSelectionBase)
                    {
                        VisualObjectSelectionBase selectionTool = (VisualObjectSelectionBase)keyValuePair.Key;
                        if (keyValuePair.Key is PopupSelectionTool)
                        {
                            keyValuePair.Value.IsEnabled = true;
                            keyValuePair.Value.Visibility = Visibility.Visible;

                            continue;
                        }
                        else
                        {
                            keyValuePair.Value.IsEnabled = false;

                            if (selectionTool.VisualObjectToolMode == VisualObjectToolMode.ManualTracking)
                            {
                                // Hide other manual Marking tools
                                keyValuePair.Value.Visibility = Visibility.Hidden;

                            }


                        }

                    }
                    if (keyValuePair.Key is ManualMarkingTool)
                    {
                        keyValuePair.Value.IsEnabled = false;
                        keyValuePair.Value.Visibility = Visibility.Hidden;
                    }

                }
            }
            else if (activeObject.PictureBehaviour == EnableBehaviour.Static)
            {
                //Disable and hide all other layers of manual marking as it it mode ManualTracking
                foreach (KeyValuePair<ToolBase, ToolPresenter> keyValuePair in Tools)
                {
                    // Same rules again, with PictureSelectionTool as the one tool offered. It is
                    // reached only when neither Sidebar nor Popup is Static.
                    if (keyValuePair.Key is VisualObjectSelectionBase)
                    {
                        VisualObjectSelectionBase selectionTool = (VisualObjectSelectionBase)keyValuePair.Key;
                        if (keyValuePair.Key is PictureSelectionTool)
                        {
                            keyValuePair.Value.IsEnabled = true;
                            keyValuePair.Value.Visibility = Visibility.Visible;

                            continue;
                        }
                        else
                        {
                            keyValuePair.Value.IsEnabled = false;

                            if (selectionTool.VisualObjectToolMode == VisualObjectToolMode.ManualTracking)
                            {
                                // Hide other manual Marking tools
                                keyValuePair.Value.Visibility = Visibility.Hidden;

                            }


                        }

                    }
                    if (keyValuePair.Key is ManualMarkingTool)
                    {
                        keyValuePair.Value.IsEnabled = false;
                        keyValuePair.Value.Visibility = Visibility.Hidden;
                    }

                }
            }



        }
        #endregion

        public MarkupToolbar()
        {
            // Binding to its own DataContext is how the toolbar learns of DataContext changes,
            // including the first value, through DataContextListenerPropertyChanged.
            SetBinding(DataContextListenerProperty, new Binding("DataContext") { Source = this });

            Loaded += MarkupToolbar_Loaded;
        }



        private void MarkupToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the toolbar with every tool disabled until a selection change enables some of
            // them.
            DeactivateAllTools();
        }

        #region Methods

        /// <summary>
        /// Changes only IsEnabled. Visibility set by an earlier selection is left as it was.
        /// </summary>
        private void DeactivateAllTools()
        {
            foreach (var item in Tools.Values)
            {
                item.IsEnabled = false;
            }
        }
        #endregion
    }
}
