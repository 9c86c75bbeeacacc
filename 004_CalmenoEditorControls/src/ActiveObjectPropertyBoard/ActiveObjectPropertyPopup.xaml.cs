/*
 * Keeps a popup property panel in step with the active object held by an ActiveObjectProxy, both
 * ways. The constructor fills four combo boxes with key and localized-text pairs, and a culture
 * change rewrites those texts in place. Once SetActiveObjectProxy has subscribed to the proxy,
 * each change of its ActiveObject refreshes the selections and the visibility of rows from that
 * object. The selection handlers then write the user's choices back to the same object, so the
 * proxy must be set before the user touches the panel. _isContentTypeChangingInPropertyChanged is
 * the state the refresh and two of the handlers share, so that refreshing does not count as a user
 * edit.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Calmeno.Api;
using Calmeno.Editor.Commands.Service;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.Controls.Resources;
using Calmeno.Editor.Controls.Service;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.ActiveObjectPropertyBoard
{
    public partial class ActiveObjectPropertyPopup
    {
        /// <summary>
        /// One instance serves every popup panel; the static constructor creates it once.
        /// </summary>
        private static GetEditServiceForm _getEditServiceForm;
        /// <summary>
        /// SetLocalization rewrites the Value of these items in place, so ItemsSource and the
        /// current selection stay the same objects across culture changes.
        /// </summary>
        private ItemList<KeyValueViewModel<EnableBehaviour, string>> _mouseBehaviourPopup;
        private ItemList<KeyValueViewModel<ActiveObjectPopupType, string>> _popupType;
        private ItemList<KeyValueViewModel<ContentLinkType, string>> _contentLinkType;
        /// <summary>
        /// Set only by SetActiveObjectProxy; every handler reaches the edited object through its
        /// ActiveObject.
        /// </summary>
        private ActiveObjectProxy _activeObjectProxy;
        private readonly ItemList<KeyValueViewModel<VisualObjectSizeType, string>> _sizeType;
        /// <summary>
        /// True only between the two SelectedIndex assignments in ActiveObjectProxyPropertyChanged;
        /// the link and size-type handlers read it to tell a refresh from a user choice.
        /// </summary>
        private bool _isContentTypeChangingInPropertyChanged;
        /// <summary>
        /// Two selection handlers hold this false while they write to the active object, then set
        /// it back to true; the constructor starts it as true.
        /// </summary>
        private bool _flagExpanded;
        /// <summary>
        /// Toggled by the set-position button; true means that button last installed a
        /// PopupSelectionTool as the project's current tool.
        /// </summary>
        private bool _enableTool;
        /// <summary>
        /// Holds the last non-empty PopupContent saved when the link type leaves Content, so
        /// returning to Content can restore it. Example: content "A", choose Link: _oldVal becomes
        /// "A" and PopupContent "". Choose Service: the content is empty, so _oldVal stays "A".
        /// Choose Content: PopupContent is "A" again.
        /// </summary>
        private string _oldVal = string.Empty;

        public ItemList<KeyValueViewModel<EnableBehaviour, string>> MouseBehaviourPopup
        {
            get { return _mouseBehaviourPopup; }
        }

        public bool FlagExpanded
        {
            get { return _flagExpanded; }
            set { _flagExpanded = value; }
        }

        public bool EnableTool
        {
            get { return _enableTool; }
            set { _enableTool = value; }
        }

        static ActiveObjectPropertyPopup()
        {
            _getEditServiceForm = new GetEditServiceForm();
        }

        public ActiveObjectPropertyPopup()
        {
            // Must run first: Connect assigns the named controls that every following line uses.
            InitializeComponent();

            // The order items are added in fixes their indexes. ActiveObjectProxyPropertyChanged
            // and ComboBoxTypeLinkSelectionChanged treat an index as the enum value, so reordering
            // these lists breaks that mapping.
            _mouseBehaviourPopup = new ItemList<KeyValueViewModel<EnableBehaviour, string>>();
            _mouseBehaviourPopup.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.None, LocalizedStrings.BehaviourNone));
            _mouseBehaviourPopup.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.OnClick, LocalizedStrings.BehaviourOnClick));
            _mouseBehaviourPopup.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.OnHover, LocalizedStrings.BehaviourOnHover));
            ComboBoxPopupMouseBehaviour.ItemsSource = _mouseBehaviourPopup;

            _popupType = new ItemList<KeyValueViewModel<ActiveObjectPopupType, string>>();
            _popupType.Add(new KeyValueViewModel<ActiveObjectPopupType, string>(ActiveObjectPopupType.Default, LocalizedStrings.PopupTypeDefault));
            _popupType.Add(new KeyValueViewModel<ActiveObjectPopupType, string>(ActiveObjectPopupType.Dialog, LocalizedStrings.PopupTypeDialog));
            _popupType.Add(new KeyValueViewModel<ActiveObjectPopupType, string>(ActiveObjectPopupType.Think, LocalizedStrings.PopupTypeThink));
            _popupType.Add(new KeyValueViewModel<ActiveObjectPopupType, string>(ActiveObjectPopupType.Transparent, LocalizedStrings.PopupTypeTransparent));
            ComboBoxTypePopup.ItemsSource = _popupType;

            _contentLinkType = new ItemList<KeyValueViewModel<ContentLinkType, string>>();
            _contentLinkType.Add(new KeyValueViewModel<ContentLinkType, string>(ContentLinkType.Content, LocalizedStrings.ContentLinkType_Content));
            _contentLinkType.Add(new KeyValueViewModel<ContentLinkType, string>(ContentLinkType.Link, LocalizedStrings.ContentLinkType_Link));
            _contentLinkType.Add(new KeyValueViewModel<ContentLinkType, string>(ContentLinkType.Service, LocalizedStrings.ContentLinkType_Service));
            ComboBoxTypeLink.ItemsSource = _contentLinkType;

            _sizeType = new ItemList<KeyValueViewModel<VisualObjectSizeType, string>>();
            _sizeType.Add(new KeyValueViewModel<VisualObjectSizeType, string>(VisualObjectSizeType.Pixel, LocalizedStrings.PopupTypeSizePixel));
            _sizeType.Add(new KeyValueViewModel<VisualObjectSizeType, string>(VisualObjectSizeType.Percent, LocalizedStrings.PopupTypeSizePercent));
            ComboBoxPopupSizType.ItemsSource = _sizeType;

            FlagExpanded = true;
            // SetLocalization runs once now and again on every culture change.
            CultureChanger.CurrentCultureChanged += CultureChangerCurrentCultureChanged;
            SetLocalization();
            Loaded += ActiveObjectPropertyPopupLoaded;
            // Hands the link-type combo box and the popup context to the service list, which reads
            // them on its own.
            ServiceControlList.SelectTypeContent = ComboBoxTypeLink;
            ServiceControlList.ContControlType = ContentControlType.popup;
        }

        /// <summary>
        /// Only the proxy held when Loaded fires reaches ServiceControlList, so
        /// SetActiveObjectProxy has to be called before the control loads.
        /// </summary>
        private void ActiveObjectPropertyPopupLoaded(object sender, RoutedEventArgs e)
        {
            ServiceControlList.ActiveObjectProxy = _activeObjectProxy;
        }

        private void CultureChangerCurrentCultureChanged(object sender, EventArgs e)
        {
            SetLocalization();
        }

        /// <summary>
        /// Maps each item's key to its localized string; a key with no case keeps its old text.
        /// </summary>
        private void SetLocalization()
        {
            foreach (KeyValueViewModel<EnableBehaviour, string> behaviour in _mouseBehaviourPopup)
            {
                switch (behaviour.Key)
                {
                    case EnableBehaviour.None:
                        behaviour.Value = LocalizedStrings.BehaviourNone;
                        break;
                    case EnableBehaviour.OnClick:
                        behaviour.Value = LocalizedStrings.BehaviourOnClick;
                        break;
                    case EnableBehaviour.OnHover:
                        behaviour.Value = LocalizedStrings.BehaviourOnHover;
                        break;
                }
            }

            foreach (KeyValueViewModel<ActiveObjectPopupType, string> popupType in _popupType)
            {
                switch (popupType.Key)
                {
                    case ActiveObjectPopupType.Default:
                        popupType.Value = LocalizedStrings.PopupTypeDefault;
                        break;
                    case ActiveObjectPopupType.Dialog:
                        popupType.Value = LocalizedStrings.PopupTypeDialog;
                        break;
                    case ActiveObjectPopupType.Think:
                        popupType.Value = LocalizedStrings.PopupTypeThink;
                        break;
                    case ActiveObjectPopupType.Transparent:
                        popupType.Value = LocalizedStrings.PopupTypeTransparent;
                        break;
                }
            }

            foreach (KeyValueViewModel<ContentLinkType, string> linkType in _contentLinkType)
            {
                switch (linkType.Key)
                {
                    case ContentLinkType.Content:
                        linkType.Value = LocalizedStrings.ContentLinkType_Content;
                        break;
                    case ContentLinkType.Link:
                        linkType.Value = LocalizedStrings.ContentLinkType_Link;
                        break;
                    case ContentLinkType.Service:
                        linkType.Value = LocalizedStrings.ContentLinkType_Service;
                        break;
                }
            }
        }

        /// <summary>
        /// Does not refresh the controls itself; they update only when the proxy next raises
        /// PropertyChanged for ActiveObject.
        /// </summary>
        public void SetActiveObjectProxy(ActiveObjectProxy activeObjectProxy)
        {
            _activeObjectProxy = activeObjectProxy;
            _activeObjectProxy.PropertyChanged += ActiveObjectProxyPropertyChanged;
        }

        /// <summary>
        /// Any other property name is ignored, and a null active object leaves every control as it
        /// was.
        /// </summary>
        private void ActiveObjectProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ActiveObject")
                return;

            var activeObject = _activeObjectProxy.ActiveObject;
            if (activeObject == null)
                return;

            // Setting SelectedIndex raises the selection handler at once. The flag stops
            // ComboBoxTypeLinkSelectionChanged from writing LinkInPopupType back to the object it
            // was just read from, and ComboBoxPopupSizeTypeSelectionChanged from converting the
            // size, and stops the link handler's content swap.
            _isContentTypeChangingInPropertyChanged = true;
            // The enum value is used as a list index, so the enum values must equal the positions
            // of Content, Link and Service in _contentLinkType, and of Pixel and Percent in
            // _sizeType.
            ComboBoxTypeLink.SelectedIndex = (int)activeObject.LinkInPopupType;
            ComboBoxPopupSizType.SelectedIndex = (int)activeObject.PopupSizeType;
            _isContentTypeChangingInPropertyChanged = false;

            // A Static popup hides the behaviour choice, the position rows, the start point and
            // the set-position button.
            if (activeObject.PopupBehaviour == EnableBehaviour.Static)
            {
                TextBlockLeftTopPopup.Visibility = Visibility.Collapsed;
                StackPanelLeftTopPopup.Visibility = Visibility.Collapsed;
                TextBlockStartPoint.Visibility = Visibility.Collapsed;
                StackPanelStartPoint.Visibility = Visibility.Collapsed;
                TextBlockTypePopup.Visibility = Visibility.Collapsed;
                ComboBoxPopupMouseBehaviour.Visibility = Visibility.Collapsed;
                btnSetPosition.Visibility = Visibility.Collapsed;
            }
            else
            {
                TextBlockLeftTopPopup.Visibility = Visibility.Visible;
                StackPanelLeftTopPopup.Visibility = Visibility.Visible;
                TextBlockTypePopup.Visibility = Visibility.Visible;
                ComboBoxPopupMouseBehaviour.Visibility = Visibility.Visible;
                // Inside the non-Static branch, the start-point row shows only for Dialog and
                // Think; Default and Transparent hide it.
                if (activeObject.PopupType == ActiveObjectPopupType.Default || activeObject.PopupType == ActiveObjectPopupType.Transparent)
                {
                    TextBlockStartPoint.Visibility = Visibility.Collapsed;
                    StackPanelStartPoint.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TextBlockStartPoint.Visibility = Visibility.Visible;
                    StackPanelStartPoint.Visibility = Visibility.Visible;
                }
                btnSetPosition.Visibility = Visibility.Visible;
            }

            // Selecting the item here raises ComboBoxPopupMouseBehaviour_SelectionChanged, which
            // writes the same behaviour back and may fill in default sizes. A Static behaviour has
            // no entry in the list, so the previous selection stays.
            foreach (KeyValueViewModel<EnableBehaviour, string> behaviour in _mouseBehaviourPopup)
            {
                if (behaviour.Key == activeObject.PopupBehaviour)
                {
                    ComboBoxPopupMouseBehaviour.SelectedItem = behaviour;
                    break;
                }
            }

            // Likewise raises ComboBoxTypePopup_SelectionChanged, which writes the matching type
            // back to the object.
            foreach (KeyValueViewModel<ActiveObjectPopupType, string> popupType in _popupType)
            {
                if (popupType.Key == activeObject.PopupType)
                {
                    ComboBoxTypePopup.SelectedItem = popupType;
                    break;
                }
            }

            // None collapses the whole popup property grid; any other behaviour, Static included,
            // shows it.
            PropertyPopup.Visibility = activeObject.PopupBehaviour == EnableBehaviour.None
                ? Visibility.Collapsed
                : Visibility.Visible;

            // Hides the entire panel when either the sidebar or the picture behaviour of the
            // object is Static.
            Visibility = activeObject.SidebarBehaviour == EnableBehaviour.Static || activeObject.PictureBehaviour == EnableBehaviour.Static
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// Writes the chosen behaviour to the active object, then gives the popup a starting size
        /// whenever its width or height is zero. Both sides and both corner coordinates are set
        /// together. Example: in Pixel units the popup becomes 300 by 300 at 200,200. In Percent
        /// units it becomes 50 by 50 at 25,25, which leaves 25 percent on each side.
        /// </summary>
        private void ComboBoxPopupMouseBehaviour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FlagExpanded = false;
            var behaviour = (KeyValueViewModel<EnableBehaviour, string>)ComboBoxPopupMouseBehaviour.SelectedItem;
            var activeObject = _activeObjectProxy.ActiveObject;
            activeObject.PopupBehaviour = behaviour.Key;
            FlagExpanded = true;

            if (activeObject.PopupWidth == 0 || activeObject.PopupHeight == 0)
            {
                if (activeObject.PopupSizeType == VisualObjectSizeType.Pixel)
                {
                    activeObject.PopupWidth = 300;
                    activeObject.PopupHeight = 300;
                    activeObject.PopupLeftTopX = 200;
                    activeObject.PopupLeftTopY = 200;
                }
                else if (activeObject.PopupSizeType == VisualObjectSizeType.Percent)
                {
                    activeObject.PopupWidth = 50;
                    activeObject.PopupHeight = 50;
                    activeObject.PopupLeftTopX = 25;
                    activeObject.PopupLeftTopY = 25;
                }
            }
        }

        /// <summary>
        /// Writes only PopupType; the start-point row is shown or hidden again the next time the
        /// proxy reports ActiveObject.
        /// </summary>
        private void ComboBoxTypePopup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FlagExpanded = false;
            var popupType = (KeyValueViewModel<ActiveObjectPopupType, string>)ComboBoxTypePopup.SelectedItem;
            _activeObjectProxy.ActiveObject.PopupType = popupType.Key;
            FlagExpanded = true;
        }

        /// <summary>
        /// Casts the selected index to ContentLinkType, so index 0 is Content, 1 is Link and 2 is
        /// Service. An index of -1 matches no case and leaves the visibility as it was.
        /// </summary>
        private void ComboBoxTypeLinkSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch ((ContentLinkType)ComboBoxTypeLink.SelectedIndex)
            {
                // Content hides the service list and the link text box and shows the button that
                // opens the HTML editor.
                case ContentLinkType.Content:
                    TextBlockServices.Visibility = Visibility.Collapsed;
                    ServiceControlList.Visibility = Visibility.Collapsed;
                    ButtonEditPopupContent.Visibility = Visibility.Visible;
                    TextBlockContent.Visibility = Visibility.Visible;
                    TextBoxPopupContent.Visibility = Visibility.Collapsed;
                    TextBoxContent.Visibility = Visibility.Collapsed;
                    break;
                // Link shows the text box for the external address and relabels the content
                // heading.
                case ContentLinkType.Link:
                    TextBlockServices.Visibility = Visibility.Collapsed;
                    ServiceControlList.Visibility = Visibility.Collapsed;
                    ButtonEditPopupContent.Visibility = Visibility.Collapsed;
                    TextBoxPopupContent.Visibility = Visibility.Visible;
                    TextBlockContent.Visibility = Visibility.Visible;
                    TextBoxContent.Visibility = Visibility.Collapsed;
                    TextBlockContent.Text = LocalizedStrings.ActiveObjectPropertyPopupExternalLink;
                    break;
                // Service shows only the service list; the heading text is reset to the content
                // label while it is hidden.
                case ContentLinkType.Service:
                    TextBlockServices.Visibility = Visibility.Visible;
                    ServiceControlList.Visibility = Visibility.Visible;
                    ButtonEditPopupContent.Visibility = Visibility.Collapsed;
                    TextBoxPopupContent.Visibility = Visibility.Collapsed;
                    TextBlockContent.Visibility = Visibility.Collapsed;
                    TextBoxContent.Visibility = Visibility.Collapsed;
                    TextBlockContent.Text = LocalizedStrings.ActiveObjectPropertyPopupContent;
                    break;
            }

            // During a refresh the index was just read from this object, so writing it back is
            // skipped.
            if (!_isContentTypeChangingInPropertyChanged)
            {
                _activeObjectProxy.ActiveObject.LinkInPopupType = (ContentLinkType)ComboBoxTypeLink.SelectedIndex;
            }

            // The content swap runs only for a user change from one item to another. The first
            // selection has nothing in RemovedItems, so it never clears or restores content.
            if (!_isContentTypeChangingInPropertyChanged && e.RemovedItems.Count > 0 && e.AddedItems.Count > 0)
            {
                // Back to Content restores the saved text; this assigns _oldVal even when it is
                // still empty.
                if (ComboBoxTypeLink.SelectedIndex == 0)
                {
                    _activeObjectProxy.ActiveObject.PopupContent = _oldVal;
                }
                else
                {
                    // An empty content never overwrites the saved text, so going from Link to
                    // Service keeps what Content held.
                    if (!string.IsNullOrEmpty(_activeObjectProxy.ActiveObject.PopupContent))
                        _oldVal = _activeObjectProxy.ActiveObject.PopupContent;
                    _activeObjectProxy.ActiveObject.PopupContent = string.Empty;
                }
            }
        }

        private void ButtonEditPopupContent_Click(object sender, RoutedEventArgs e)
        {
            // Opens the shared HTML editor on the active object's popup content.
            ApiHelper.HtmlEditor.ShowHtmlEditor(Calmeno.Api.ContentType.Popup, _activeObjectProxy.ActiveObject);
        }

        private void BtnSetPositionClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the flag. Example: the first click sets it to true and installs a
            // new PopupSelectionTool, and the second click sets it to false and clears the current
            // tool.
            EnableTool = !EnableTool;
            if (!EnableTool)
                AvsProject.CurrentProject.CurrentTool = null;
            else
                AvsProject.CurrentProject.CurrentTool = new PopupSelectionTool();
        }

        private void ComboBoxPopupSizeTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The unit shown for a newly loaded object converts nothing. A unit the user chooses
            // converts the stored size from the object's own unit, and choosing that unit again
            // converts nothing.
            if (e.AddedItems.Count > 0 && !_isContentTypeChangingInPropertyChanged)
            {
                // The unit chosen in the combo box is compared with the unit still stored on the
                // object before anything is converted.
                VisualObjectSizeType newType = ((KeyValueViewModel<VisualObjectSizeType, string>)e.AddedItems[0]).Key;
                VisualObjectSizeType oldType = _activeObjectProxy.ActiveObject.PopupSizeType;
                if (newType == VisualObjectSizeType.Percent && oldType == VisualObjectSizeType.Pixel)
                {
                    // The object converts its own popup size; the panel passes it only the target
                    // unit.
                    _activeObjectProxy.ActiveObject.ChangePopupSizeType(VisualObjectSizeType.Percent);
                }
                if (newType == VisualObjectSizeType.Pixel && oldType == VisualObjectSizeType.Percent)
                {
                    _activeObjectProxy.ActiveObject.ChangePopupSizeType(VisualObjectSizeType.Pixel);
                }
            }
        }
    }
}
