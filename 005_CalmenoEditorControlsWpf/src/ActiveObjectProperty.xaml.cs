/*
 * Shows the property panel for the proxy's active object and shares that one proxy with six
 * sub-panels. Whenever the active object changes, it collapses or opens each expander section to
 * match the object's settings. A section is touched only while its sub-panel's FlagExpanded is
 * true. A section is first collapsed, then reopened only when the object's value appears in that
 * sub-panel's option list and is not the "empty" or None value.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calmeno.Log;
using Calmeno.Editor.Controls.Wpf;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Commands;
using Calmeno.Editor.Controls;

namespace Calmeno.Editor.Controls.Wpf
{
	public partial class ActiveObjectProperty : UserControl
	{
        /// <summary>
        /// Created once per control and given to every sub-panel, so this control's DataContext and
        /// all the sub-panels follow the same active object.
        /// </summary>
        private readonly ActiveObjectProxy _activeObjectProxy;

        public ActiveObjectProperty()
		{
			this.InitializeComponent();

            _activeObjectProxy = new ActiveObjectProxy();
            // A binding is used rather than a single DataContext assignment, so the DataContext
            // keeps tracking ActiveObject whenever the proxy raises PropertyChanged for that path.
            this.SetBinding(DataContextProperty, new Binding("ActiveObject") { Source = _activeObjectProxy });

            // The sub-panels are named elements created by InitializeComponent, so they can only
            // be given the proxy after that call.
            this.ActiveObjectPropertyLink.SetActiveObjectProxy(_activeObjectProxy);
            this.ActiveObjectPropertyPause.SetActiveObjectProxy(_activeObjectProxy);
            this.ActiveObjectPropertyPopup.SetActiveObjectProxy(_activeObjectProxy);
            this.ActiveObjectPropertySidebar.SetActiveObjectProxy(_activeObjectProxy);
            this.ActiveObjectPropertyPicture.SetActiveObjectProxy(_activeObjectProxy);
            this.ActiveObjectPropertyCursor.SetActiveObjectProxy(_activeObjectProxy);

            _activeObjectProxy.PropertyChanged += ActiveObjectProxyPropertyChanged;
            _activeObjectProxy.ActiveObjectChanged += ActiveObjectProxyActiveObjectChanged;
        }

        /// <summary>
        /// Each section block below runs only when its sub-panel's FlagExpanded is true; when that
        /// flag is false, the section's expander keeps whatever state it already had.
        /// </summary>
        void ActiveObjectProxyActiveObjectChanged()
        {
            // With no active object, nothing is changed, so the sections keep the state they had
            // for the previous object.
            if (_activeObjectProxy.ActiveObject == null)
                return;

            if (this.ActiveObjectPropertyLink.FlagExpanded)
            {
                // Collapse first, then reopen only on a match. For example, Type Empty matches its
                // entry but breaks before opening, so the section stays collapsed, and a Type
                // missing from LinkType also leaves it collapsed.
                this.ExpanderLink.IsExpanded = false;
                foreach (KeyValueViewModel<ActiveObjectLinkType, string> entry in this.ActiveObjectPropertyLink.LinkType)
                {
                    if (entry.Key == _activeObjectProxy.ActiveObject.Type)
                    {
                        if (entry.Key == ActiveObjectLinkType.Empty)
                            break;
                        this.ExpanderLink.IsExpanded = true;
                        break;
                    }
                }
            }

            if (this.ActiveObjectPropertyPause.FlagExpanded)
            {
                // Same rule as the link section, applied to PauseMouseBehaviour: None or an
                // unlisted value leaves the pause section collapsed.
                this.ExpanderPause.IsExpanded = false;
                foreach (KeyValueViewModel<EnableBehaviour, string> entry in this.ActiveObjectPropertyPause.MouseBehaviourPause)
                {
                    if (entry.Key == _activeObjectProxy.ActiveObject.PauseMouseBehaviour)
                    {
                        if (entry.Key == EnableBehaviour.None)
                            break;
                        this.ExpanderPause.IsExpanded = true;
                        break;
                    }
                }
            }

            if (this.ActiveObjectPropertyPopup.FlagExpanded)
            {
                this.ExpanderPopup.IsExpanded = false;
                // Static opens the section without consulting the list. Any other value opens
                // it only if it is listed and is not None; for example, None leaves it
                // collapsed.
                if (_activeObjectProxy.ActiveObject.PopupBehaviour == EnableBehaviour.Static)
                {
                    this.ExpanderPopup.IsExpanded = true;
                }
                else
                {
                    // Unlike the link and pause loops, this loop has no break, so every entry is
                    // compared; still, only a matching key other than None opens the section.
                    foreach (KeyValueViewModel<EnableBehaviour, string> entry in this.ActiveObjectPropertyPopup.MouseBehaviourPopup)
                    {
                        if (entry.Key == _activeObjectProxy.ActiveObject.PopupBehaviour)
                        {
                            if (entry.Key != EnableBehaviour.None)
                            {
                                this.ExpanderPopup.IsExpanded = true;
                            }
                        }
                    }
                }
            }

            if (this.ActiveObjectPropertySidebar.FlagExpanded)
            {
                // Sidebar follows the popup rule: Static opens it directly, and otherwise a listed
                // value other than None opens it.
                this.ExpanderSidebar.IsExpanded = false;
                if (_activeObjectProxy.ActiveObject.SidebarBehaviour == EnableBehaviour.Static)
                {
                    this.ExpanderSidebar.IsExpanded = true;
                }
                else
                {
                    foreach (KeyValueViewModel<EnableBehaviour, string> entry in this.ActiveObjectPropertySidebar.MouseBehaviourSidebar)
                    {
                        if (entry.Key == _activeObjectProxy.ActiveObject.SidebarBehaviour)
                        {
                            if (entry.Key != EnableBehaviour.None)
                            {
                                this.ExpanderSidebar.IsExpanded = true;
                            }
                        }
                    }
                }
            }

            if (this.ActiveObjectPropertyPicture.FlagExpanded)
            {
                // Picture uses the popup rule too, but the Static case ends the handler early.
                this.ExpanderPicture.IsExpanded = false;
                if (_activeObjectProxy.ActiveObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    this.ExpanderPicture.IsExpanded = true;
                    // Ends the whole handler. Any section check added after this one would be
                    // skipped whenever PictureBehaviour is Static. The cursor section is
                    // never opened or closed here.
                    return;
                }
                foreach (KeyValueViewModel<EnableBehaviour, string> entry in this.ActiveObjectPropertyPicture.MouseBehaviourPicture)
                {
                    if (entry.Key == _activeObjectProxy.ActiveObject.PictureBehaviour)
                    {
                        if (entry.Key != EnableBehaviour.None)
                        {
                            this.ExpanderPicture.IsExpanded = true;
                        }
                    }
                }
            }
        }

        void ActiveObjectProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the ActiveObject property, and stops when the new value is null.
            if (e.PropertyName == "ActiveObject")
            {
                if (_activeObjectProxy.ActiveObject == null)
                    return;

                bool fllink = this.ActiveObjectPropertyLink.FlagExpanded;
                bool flpause = this.ActiveObjectPropertyPause.FlagExpanded;
                bool flpopup = this.ActiveObjectPropertyPopup.FlagExpanded;
                bool flsidebar = this.ActiveObjectPropertySidebar.FlagExpanded;
                bool flpicture = this.ActiveObjectPropertyPicture.FlagExpanded;
            }
        }
	}
}
