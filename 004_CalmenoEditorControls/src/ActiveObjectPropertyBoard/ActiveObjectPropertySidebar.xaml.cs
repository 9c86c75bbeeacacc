/*
 * A WPF user control edits the sidebar settings of the active object held by an ActiveObjectProxy:
 * when the sidebar opens, where it sits, whether its size is in pixels or percent, and whether it
 * shows content, an external link or a service. The constructor fills four combo boxes with
 * key/label pairs, and SetLocalization relabels those pairs whenever the culture changes.
 * SetActiveObjectProxy subscribes to the proxy; each time the proxy reports a new ActiveObject,
 * the control loads that object's values into the combos and shows or hides panels to match. After
 * that, each selection handler writes the user's choice straight back into the ActiveObject. The
 * handlers read through the proxy, so SetActiveObjectProxy has to have been called before the user
 * changes any selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calmeno.Api;
using Calmeno.Editor.Commands.Service;
using Calmeno.Editor.Controls.Resources;
using Calmeno.Editor.Controls.Service;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.ActiveObjectPropertyBoard
{
    public partial class ActiveObjectPropertySidebar : UserControl
    {
        /// <summary>
        /// Assigned only in SetActiveObjectProxy and null until then. Every selection handler and
        /// the edit and position buttons reach the edited object through it.
        /// </summary>
        private ActiveObjectProxy _activeObjectProxy;
        /// <summary>
        /// Trigger choices for the sidebar. Each key is written to SidebarBehaviour, and the label
        /// is replaced by SetLocalization.
        /// </summary>
        private readonly ItemList<KeyValueViewModel<EnableBehaviour, string>> _mouseBehaviourSidebar;
        /// <summary>
        /// Location items are matched by key when an object loads, so their order only sets the
        /// order in the drop-down.
        /// </summary>
        private readonly ItemList<KeyValueViewModel<ActiveObjectSidebarLocation, string>> _sidebarLocation;
        /// <summary>
        /// The order must stay Pixel, Percent, because the loader casts SidebarSizeType straight to
        /// a SelectedIndex.
        /// </summary>
        private readonly ItemList<KeyValueViewModel<VisualObjectSizeType, string>> _sizeType;
        /// <summary>
        /// The order must follow the ContentLinkType numbers. The loader and
        /// ComboBoxTypeLinkSelectionChanged both convert between SelectedIndex and the enum by
        /// casting.
        /// </summary>
        private ItemList<KeyValueViewModel<ContentLinkType, string>> _contentLinkType;
        private static GetEditServiceForm _getEditServiceForm;

        /// <summary>
        /// True only while the property-changed handler pushes a newly loaded object's values into
        /// the combos.
        /// </summary>
        private bool _isContentTypeChangingInPropertyChanged;

        static ActiveObjectPropertySidebar()
        {
            _getEditServiceForm = new GetEditServiceForm();
        }

        #region constructors
        /// <summary>
        /// Holds the last non-empty SidebarContent saved when the user leaves the Content type, so
        /// that returning to Content can put it back. It starts empty and is a single field on the
        /// control, not stored per active object.
        /// </summary>
        string _oldVal = string.Empty;

        /// <summary>
        /// InitializeComponent must run first because it creates the combo boxes that receive the
        /// item lists below.
        /// </summary>
        public ActiveObjectPropertySidebar()
        {
            InitializeComponent();

            _mouseBehaviourSidebar = new ItemList<KeyValueViewModel<EnableBehaviour, string>>();
            _mouseBehaviourSidebar.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.None, LocalizedStrings.BehaviourNone));
            _mouseBehaviourSidebar.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.OnClick, LocalizedStrings.BehaviourOnClick));
            _mouseBehaviourSidebar.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.OnHover, LocalizedStrings.BehaviourOnHover));

            ComboBoxSidebarMouseBehaviour.ItemsSource = _mouseBehaviourSidebar;

            _sidebarLocation = new ItemList<KeyValueViewModel<ActiveObjectSidebarLocation, string>>();
            _sidebarLocation.Add(new KeyValueViewModel<ActiveObjectSidebarLocation, string>(ActiveObjectSidebarLocation.Bottom, LocalizedStrings.SidebarLocationButton));
            _sidebarLocation.Add(new KeyValueViewModel<ActiveObjectSidebarLocation, string>(ActiveObjectSidebarLocation.Left, LocalizedStrings.SidebarLocationLeft));
            _sidebarLocation.Add(new KeyValueViewModel<ActiveObjectSidebarLocation, string>(ActiveObjectSidebarLocation.Right, LocalizedStrings.SidebarLocationRight));
            _sidebarLocation.Add(new KeyValueViewModel<ActiveObjectSidebarLocation, string>(ActiveObjectSidebarLocation.Top, LocalizedStrings.SidebarLocationTop));

            ComboBoxPositionSidebar.ItemsSource = _sidebarLocation;

            _sizeType = new ItemList<KeyValueViewModel<VisualObjectSizeType, string>>();
            _sizeType.Add(new KeyValueViewModel<VisualObjectSizeType, string>(VisualObjectSizeType.Pixel, LocalizedStrings.SidebarTypeSizePixel));
            _sizeType.Add(new KeyValueViewModel<VisualObjectSizeType, string>(VisualObjectSizeType.Percent, LocalizedStrings.SidebarTypeSizePercent));

            ComboBoxTypeSize.ItemsSource = _sizeType;

            _contentLinkType = new ItemList<KeyValueViewModel<ContentLinkType, string>>();
            _contentLinkType.Add(new KeyValueViewModel<ContentLinkType, string>(ContentLinkType.Content, LocalizedStrings.ContentLinkType_Content));
            _contentLinkType.Add(new KeyValueViewModel<ContentLinkType, string>(ContentLinkType.Link, LocalizedStrings.ContentLinkType_Link));
            _contentLinkType.Add(new KeyValueViewModel<ContentLinkType, string>(ContentLinkType.Service, LocalizedStrings.ContentLinkType_Service));

            ComboBoxTypeLink.ItemsSource = _contentLinkType;

            // The control subscribes to the static culture event here and never unsubscribes
            // anywhere in this class.
            CultureChanger.CurrentCultureChanged += CultureChanger_CurrentCultureChanged;

            SetLocalization();

            // The service list gets the proxy only when Loaded fires, so it sees whatever proxy
            // SetActiveObjectProxy had stored by then.
            Loaded += ActiveObjectPropertySidebar_Loaded;

            // The service list is given the link-type combo itself and is told it is serving a
            // sidebar.
            SidebarServiceControlList.SelectTypeContent = ComboBoxTypeLink;
            SidebarServiceControlList.ContControlType = ContentControlType.sidebar;
        }

        void ActiveObjectPropertySidebar_Loaded(object sender, RoutedEventArgs e)
        {
            SidebarServiceControlList.ActiveObjectProxy = _activeObjectProxy;
        }

        void CultureChanger_CurrentCultureChanged(object sender, EventArgs e)
        {
            SetLocalization();
        }

        /// <summary>
        /// Relabels the existing items in place instead of rebuilding the lists, so the ItemsSource
        /// references and the selected item objects stay the same. Items are matched by key, so
        /// list order does not matter here.
        /// </summary>
        private void SetLocalization()
        {
            foreach (var kvp in _mouseBehaviourSidebar)
            {
                switch (kvp.Key)
                {
                    case EnableBehaviour.None:
                        {
                            kvp.Value = LocalizedStrings.BehaviourNone;
                            break;
                        }
                    case EnableBehaviour.OnClick:
                        {
                            kvp.Value = LocalizedStrings.BehaviourOnClick;
                            break;
                        }
                    case EnableBehaviour.OnHover:
                        {
                            kvp.Value = LocalizedStrings.BehaviourOnHover;
                            break;
                        }
                }
            }

            foreach (var kvp in _sidebarLocation)
            {
                switch (kvp.Key)
                {
                    case ActiveObjectSidebarLocation.Right:
                        {
                            kvp.Value = LocalizedStrings.SidebarLocationRight;
                            break;
                        }
                    case ActiveObjectSidebarLocation.Left:
                        {
                            kvp.Value = LocalizedStrings.SidebarLocationLeft;
                            break;
                        }
                    case ActiveObjectSidebarLocation.Top:
                        {
                            kvp.Value = LocalizedStrings.SidebarLocationTop;
                            break;
                        }
                    case ActiveObjectSidebarLocation.Bottom:
                        {
                            kvp.Value = LocalizedStrings.SidebarLocationButton;
                            break;
                        }
                }
            }

            foreach (var kvp in _sizeType)
            {
                switch (kvp.Key)
                {
                    case VisualObjectSizeType.Pixel:
                        {
                            kvp.Value = LocalizedStrings.SidebarTypeSizePixel;
                            break;
                        }
                    case VisualObjectSizeType.Percent:
                        {
                            kvp.Value = LocalizedStrings.SidebarTypeSizePercent;
                            break;
                        }
                }
            }

            foreach (var kvp in _contentLinkType)
            {
                switch (kvp.Key)
                {
                    case ContentLinkType.Content:
                        {
                            kvp.Value = LocalizedStrings.ContentLinkType_Content;
                            break;
                        }
                    case ContentLinkType.Link:
                        {
                            kvp.Value = LocalizedStrings.ContentLinkType_Link;
                            break;
                        }
                    case ContentLinkType.Service:
                        {
                            kvp.Value = LocalizedStrings.ContentLinkType_Service;
                            break;
                        }
                }
            }
        }
        #endregion

        #region public
        /// <summary>
        /// Each call adds a handler to the given proxy and removes none from a proxy stored
        /// earlier. A null argument throws when the handler is added.
        /// </summary>
        public void SetActiveObjectProxy(ActiveObjectProxy activeObjectProxy)
        {
            _activeObjectProxy = activeObjectProxy;
            _activeObjectProxy.PropertyChanged += _activeObjectProxy_PropertyChanged;
        }
      
        /// <summary>
        /// Only a change of "ActiveObject" is handled. If the new object is null, the method
        /// returns and the combos keep showing the previous object's values.
        /// </summary>
        private void _activeObjectProxy_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveObject")
            {
                if (_activeObjectProxy.ActiveObject == null) return;
               
                // The flag stops ComboBoxTypeLinkSelectionChanged from writing LinkInSidebarType
                // back to the object, and ComboBoxTypeSize_SelectionChanged from converting the
                // size. Setting SelectedIndex raises SelectionChanged synchronously, so the flag
                // must be set before the assignments and cleared only after RefreshSelectService.
                _isContentTypeChangingInPropertyChanged = true;
                // This treats the enum's numeric value as the list position. It only works while
                // _contentLinkType holds Content, Link and Service in that order, starting at 0,
                // and _sizeType holds Pixel and Percent.
                ComboBoxTypeLink.SelectedIndex = (int)_activeObjectProxy.ActiveObject.LinkInSidebarType;
                ComboBoxTypeSize.SelectedIndex = (int)_activeObjectProxy.ActiveObject.SidebarSizeType;
                SidebarServiceControlList.RefreshSelectService();
                _isContentTypeChangingInPropertyChanged = false;

                // Static is not one of the three trigger entries. It hides the trigger
                // selector and the position button instead, and no combo item matches it below.
                if (_activeObjectProxy.ActiveObject.SidebarBehaviour == EnableBehaviour.Static)
                {
                    TextBlockTypeSidebar.Visibility = Visibility.Collapsed;
                    ComboBoxSidebarMouseBehaviour.Visibility = Visibility.Collapsed;
                    btnSetPos.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TextBlockTypeSidebar.Visibility = Visibility.Visible;
                    ComboBoxSidebarMouseBehaviour.Visibility = Visibility.Visible;
                    btnSetPos.Visibility = Visibility.Visible;
                }

                // Setting SelectedItem raises ComboBoxSidebarMouseBehaviour_SelectionChanged when
                // the item differs, and that handler writes the same key back to SidebarBehaviour;
                // the guard flag is already cleared at this point.
                foreach (var kvp in _mouseBehaviourSidebar)
                {
                    if (kvp.Key == _activeObjectProxy.ActiveObject.SidebarBehaviour)
                    {
                        ComboBoxSidebarMouseBehaviour.SelectedItem = kvp;
                    }
                }

                // As with the trigger combo, a changed selection here fires
                // ComboBoxPositionSidebar_SelectionChanged, which writes the same location back to
                // the object.
                foreach (var kvp in _sidebarLocation)
                {
                    if (kvp.Key == _activeObjectProxy.ActiveObject.SidebarLocation)
                    {
                        ComboBoxPositionSidebar.SelectedItem = kvp;
                        break;
                    }
                }

                // With no trigger set, the sidebar's detailed property panel is hidden, though the
                // trigger combo stays visible so it can be changed again.
                if (_activeObjectProxy.ActiveObject.SidebarBehaviour == EnableBehaviour.None) PropertySidebar.Visibility = Visibility.Collapsed;
                else PropertySidebar.Visibility = Visibility.Visible;

                // The whole control is hidden when either the popup or the picture behaviour is
                // Static, whatever the sidebar's own settings are.
                if (_activeObjectProxy.ActiveObject.PopupBehaviour == EnableBehaviour.Static || _activeObjectProxy.ActiveObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    Visibility = Visibility.Collapsed;
                }
                else
                {
                    Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the same list instance that the combo uses as its ItemsSource, not a copy.
        /// </summary>
        public ItemList<KeyValueViewModel<EnableBehaviour, string>> MouseBehaviourSidebar
        {
            get { return _mouseBehaviourSidebar; }
        }

        #region event handlers

        /// <summary>
        /// If the selection is cleared, kvp is null and reading Key throws NullReferenceException.
        /// </summary>
        private void ComboBoxSidebarMouseBehaviour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FlagExpanded = false;
            var kvp = (KeyValueViewModel<EnableBehaviour, String>)ComboBoxSidebarMouseBehaviour.SelectedItem;
            _activeObjectProxy.ActiveObject.SidebarBehaviour = kvp.Key;
            FlagExpanded = true;
        }

        /// <summary>
        /// Starts false. After the first trigger selection, it is false only while SidebarBehaviour
        /// is being written, and true otherwise.
        /// </summary>
        public bool FlagExpanded { get; set; }

        /// <summary>
        /// Writes the chosen location to the object at once. The same write happens when the loader
        /// selects an object's stored location.
        /// </summary>
        private void ComboBoxPositionSidebar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var kvp = (KeyValueViewModel<ActiveObjectSidebarLocation, String>)ComboBoxPositionSidebar.SelectedItem;
            _activeObjectProxy.ActiveObject.SidebarLocation = kvp.Key;
        }

        /// <summary>
        /// A link needs one line, so the box is cleared and shrunk to a single 22-pixel row with no
        /// wrapping or scrolling.
        /// </summary>
        private void CheckBoxIsLinkSidebar_Checked(object sender, RoutedEventArgs e)
        {
            TextBoxContentSidebar.Text = "";
            TextBoxContentSidebar.Height = 22;
            TextBoxContentSidebar.TextWrapping = TextWrapping.NoWrap;
            TextBoxContentSidebar.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// Restores the 80-pixel wrapping box with automatic scrolling. The text cleared on Checked
        /// is not restored.
        /// </summary>
        private void CheckBoxIsLinkSidebar_Unchecked(object sender, RoutedEventArgs e)
        {
            TextBoxContentSidebar.Height = 80;
            TextBoxContentSidebar.TextWrapping = TextWrapping.Wrap;
            TextBoxContentSidebar.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        private void ComboBoxTypeSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The unit shown for a newly loaded object leaves its size alone. A unit the user
            // chooses converts the size from the object's own unit. Selecting that unit again
            // does nothing.
            if (e.AddedItems.Count > 0 
                && !_isContentTypeChangingInPropertyChanged)
            {
                VisualObjectSizeType newSizeType = ((KeyValueViewModel<VisualObjectSizeType, String>)e.AddedItems[0]).Key;
                // The old unit is read from the object, not from e.RemovedItems, so any conversion
                // starts from the unit the object actually stores.
                VisualObjectSizeType oldSizeType = _activeObjectProxy.ActiveObject.SidebarSizeType;

                // Only the two cross-unit pairs call ChangeSideBarSizeType. This handler never
                // writes SidebarSizeType itself.
                if (newSizeType == VisualObjectSizeType.Percent
                    && oldSizeType == VisualObjectSizeType.Pixel)
                {
                    _activeObjectProxy.ActiveObject.ChangeSideBarSizeType(VisualObjectSizeType.Percent);
                }

                if (newSizeType == VisualObjectSizeType.Pixel
                    && oldSizeType == VisualObjectSizeType.Percent)
                {
                    _activeObjectProxy.ActiveObject.ChangeSideBarSizeType(VisualObjectSizeType.Pixel);
                }
            }
        }

        /// <summary>
        /// Opens the shared HTML editor on the active object's sidebar content. ActiveObject is not
        /// checked for null first.
        /// </summary>
        private void ButtonEditSidebarContent_Click(object sender, RoutedEventArgs e)
        {
            ApiHelper.HtmlEditor.ShowHtmlEditor(ContentType.Sidebar, _activeObjectProxy.ActiveObject);
        }

        private void TextBoxR_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TextBoxG_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TextBoxB_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The panel switch runs even while an object is loading, so the visible controls always
        /// follow the combo. Only the write-back and the content swap below are skipped during
        /// loading. A SelectedIndex of -1 matches no case and leaves visibility unchanged.
        /// </summary>
        private void ComboBoxTypeLinkSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch ((ContentLinkType)ComboBoxTypeLink.SelectedIndex)
            {
                case ContentLinkType.Content:
                    {
                        TextBlockServices.Visibility = Visibility.Collapsed;
                        SidebarServiceControlList.Visibility = Visibility.Collapsed;
                        ButtonEditSidebarContent.Visibility = Visibility.Visible;
                        TextBlockContent.Visibility = Visibility.Visible;
                        TextBoxSidebarContent.Visibility = Visibility.Collapsed;
                        break;
                    }
                case ContentLinkType.Link:
                    {
                        TextBlockServices.Visibility = Visibility.Collapsed;
                        SidebarServiceControlList.Visibility = Visibility.Collapsed;
                        ButtonEditSidebarContent.Visibility = Visibility.Collapsed;
                        TextBoxSidebarContent.Visibility = Visibility.Visible;
                        TextBlockContent.Visibility = Visibility.Visible;
                        // In Link mode, the content caption becomes the external-link label above
                        // the text box.
                        TextBlockContent.Text = LocalizedStrings.ActiveObjectPropertySidebarExternalLink;
                        break;
                    }
                case ContentLinkType.Service:
                    {
                        TextBlockServices.Visibility = Visibility.Visible;
                        SidebarServiceControlList.Visibility = Visibility.Visible;
                        ButtonEditSidebarContent.Visibility = Visibility.Collapsed;
                        TextBoxSidebarContent.Visibility = Visibility.Collapsed;
                        TextBlockContent.Visibility = Visibility.Collapsed;
                        TextBlockContent.Text = LocalizedStrings.ActiveObjectPropertySidebarContent;
                        break;
                    }
            }

            if (!_isContentTypeChangingInPropertyChanged)
            {
                _activeObjectProxy.ActiveObject.LinkInSidebarType = (ContentLinkType)ComboBoxTypeLink.SelectedIndex;
            }

            // The swap runs only when one item replaced another, which leaves out the first
            // selection. Example: an object in Content mode holds "X". Choosing Link saves "X" to
            // _oldVal and empties SidebarContent. Choosing Content again writes "X" back.
            if (!_isContentTypeChangingInPropertyChanged && e.RemovedItems.Count > 0 && e.AddedItems.Count > 0)
            {
                // Index 0 is ContentLinkType.Content, per the order of _contentLinkType.
                if (ComboBoxTypeLink.SelectedIndex == 0)
                {
                    _activeObjectProxy.ActiveObject.SidebarContent = _oldVal;
                }
                else
                {
                    // An empty SidebarContent does not overwrite the saved value. A non-empty one,
                    // such as link text when moving from Link to Service, replaces it.
                    if (!string.IsNullOrEmpty(_activeObjectProxy.ActiveObject.SidebarContent))
                        _oldVal = _activeObjectProxy.ActiveObject.SidebarContent;
                    _activeObjectProxy.ActiveObject.SidebarContent = string.Empty;
                }
            }
        }
        #endregion

        /// <summary>
        /// Toggled by the position button. When true, this control has installed a sidebar
        /// selection tool as the project's current tool.
        /// </summary>
        public bool EnableTool { get; set; }

        /// <summary>
        /// Each click flips EnableTool. Turning it off clears the project's current tool, and
        /// turning it on installs a new sidebar selection tool.
        /// </summary>
        private void BtnSetPosClick(object sender, RoutedEventArgs e)
        {
            EnableTool = !EnableTool;

            if (!EnableTool)
            {
                AvsProject.CurrentProject.CurrentTool = null;
                return;
            }

            // A zero size is replaced with 100 before the tool starts. The number is in whatever
            // unit SidebarSizeType holds, so it means 100 pixels or 100 percent.
            if (_activeObjectProxy.ActiveObject != null && _activeObjectProxy.ActiveObject.SidebarSize == 0)
            {
                _activeObjectProxy.ActiveObject.SidebarSize = 100;
            }

            // A new tool instance is created each time the button enables the tool.
            AvsProject.CurrentProject.CurrentTool = new MarkingControl.Tools.SidebarSelectionTool();
        }
    }
}
