/*
 * A WPF user control that edits the picture settings of whatever object an ActiveObjectProxy
 * currently holds. The constructor fills two combo boxes with localized key/value items and sets
 * up the embedded service list for picture content. SetActiveObjectProxy must then be called, so
 * that the proxy's change events can drive which panels are visible and which behaviour is
 * selected. User actions go the other way: the behaviour combo box, the position button and the
 * URL text box write straight into the proxy's active object. The proxy reaches the service list
 * only when the control's Loaded event fires.
 */
using System;
using System.Windows;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Controls.Service;
using System.Windows.Automation;
using System.Windows.Controls;
using System.ComponentModel;
using Calmeno.Editor.Controls.Converters;
using System.Security.AccessControl;

namespace Calmeno.Editor.Controls.ActiveObjectPropertyBoard
{
    /// <summary>
    /// Логика взаимодействия для ActiveObjectPropertyPicture.xaml
    /// </summary>
    public partial class ActiveObjectPropertyPicture : UserControl
    {
        /// <summary>
        /// Backs the behaviour combo box with three entries, None, OnClick and OnHover, so Static
        /// has no entry to select.
        /// </summary>
        private ItemList<KeyValueViewModel<EnableBehaviour, string>> _mouseBehaviourPicture;
        private ItemList<KeyValueViewModel<ContentLinkType, string>> _contentLinkType;
        /// <summary>
        /// Null until SetActiveObjectProxy runs; the handlers that use it without a check depend on
        /// that call having been made.
        /// </summary>
        private ActiveObjectProxy _activeObjectProxy;
       
        

        public ActiveObjectPropertyPicture()
        {
            InitializeComponent();
            _mouseBehaviourPicture = new ItemList<KeyValueViewModel<EnableBehaviour, string>>();
            _mouseBehaviourPicture.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.None, Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourNone));
            _mouseBehaviourPicture.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.OnClick, Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourOnClick));
            _mouseBehaviourPicture.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.OnHover, Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourOnHover));
            ComboBoxPictureMouseBehaviour.ItemsSource = _mouseBehaviourPicture;
            CultureChanger.CurrentCultureChanged += new EventHandler(CultureChanger_CurrentCultureChanged);
            this.Loaded += new RoutedEventHandler(ActiveObjectPropertyPicture_Loaded);
            // The service list has its selected content type cleared and is set to picture
            // content; it does not get the proxy here.
            ServiceControlList.SelectTypeContent = null;
            ServiceControlList.ContControlType = ContentControlType.picture;
            _contentLinkType = new ItemList<KeyValueViewModel<ContentLinkType, string>>();
            _contentLinkType.Add(new KeyValueViewModel<ContentLinkType, string>(ContentLinkType.Link, Calmeno.Editor.Controls.Resources.LocalizedStrings.ContentLinkType_Link));
            _contentLinkType.Add(new KeyValueViewModel<ContentLinkType, string>(ContentLinkType.Service, Calmeno.Editor.Controls.Resources.LocalizedStrings.ContentLinkType_Service));
            ComboBoxTypeLink.ItemsSource = _contentLinkType;
            // Index 0 is the Link entry, so the URL box rather than the service list is the
            // starting choice.
            ComboBoxTypeLink.SelectedIndex = 0;
            // SetLocalization only rewrites the behaviour labels, so the link type labels keep the
            // text they got during construction.
            SetLocalization();
            FlagExpanded = true;

            
        }

        /// <summary>
        /// The proxy is passed to the service list here. SetActiveObjectProxy therefore has to run
        /// before the control loads, or the list receives null.
        /// </summary>
        void ActiveObjectPropertyPicture_Loaded(object sender, RoutedEventArgs e)
        {
            ServiceControlList.ActiveObjectProxy = _activeObjectProxy;
        }

        void CultureChanger_CurrentCultureChanged(object sender, EventArgs e)
        {
            SetLocalization();
        }

        private void SetLocalization()
        {
            // Labels are reassigned in place instead of rebuilding the list, so the combo box
            // keeps its current item. Keys with no case fall through to default and keep their old
            // text.
            foreach (KeyValueViewModel<EnableBehaviour, String> item in _mouseBehaviourPicture)
                switch (item.Key)
                {
                    case EnableBehaviour.None:
                        item.Value = Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourNone;
                        break;
                    case EnableBehaviour.OnClick:
                        item.Value = Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourOnClick;
                        break;
                    case EnableBehaviour.OnHover:
                        item.Value = Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourOnHover;
                        break;
                    default:
                        break;
                }
        }

        /// <summary>
        /// Each call adds another pair of handlers. Calling it twice with the same proxy makes each
        /// handler run twice, and handlers added to an earlier proxy stay attached.
        /// </summary>
        public void SetActiveObjectProxy(ActiveObjectProxy activeObjectProxy)
        {
            _activeObjectProxy = activeObjectProxy;
            _activeObjectProxy.PropertyChanged += new PropertyChangedEventHandler(_activeObjectProxy_PropertyChanged);
            _activeObjectProxy.ActiveObjectChanged += new ActiveObjectProxy.ActiveObjectChangedHandler(_activeObjectProxy_ActiveObjectChanged);
        }

        void _activeObjectProxy_ActiveObjectChanged()
        {
            // When the proxy swaps its active object, the service list re-reads which service is
            // selected.
            ServiceControlList.RefreshSelectService();
        }

        void _activeObjectProxy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named ActiveObject is handled, and a null active object leaves every
            // visibility as it was.
            if (e.PropertyName == "ActiveObject")
            {
                if (_activeObjectProxy.ActiveObject == null) return;
                // Static hides the location row, the picture label, the behaviour selector and the
                // position button together; any other value shows all five.
                if (_activeObjectProxy.ActiveObject.PictureBehaviour == EnableBehaviour.Static) {
                    TextBlockLeftTopPoint.Visibility = Visibility.Collapsed;
                    StackPanelLocation.Visibility = Visibility.Collapsed;
                    TextBlockPicture.Visibility = Visibility.Collapsed;
                    ComboBoxPictureMouseBehaviour.Visibility = Visibility.Collapsed;
                    btnSetPosition.Visibility = Visibility.Collapsed;
                }
                else {
                    TextBlockLeftTopPoint.Visibility = Visibility.Visible;
                    StackPanelLocation.Visibility = Visibility.Visible;
                    TextBlockPicture.Visibility = Visibility.Visible;
                    ComboBoxPictureMouseBehaviour.Visibility = Visibility.Visible;
                    btnSetPosition.Visibility = Visibility.Visible;
                }
                // Items are matched by key. A Static behaviour matches nothing, so the combo box
                // keeps its previous selection.
                foreach (KeyValueViewModel<EnableBehaviour, String> item in _mouseBehaviourPicture)
                    if (item.Key == _activeObjectProxy.ActiveObject.PictureBehaviour)
                        ComboBoxPictureMouseBehaviour.SelectedItem = item;

                // None collapses the link, size and position grid while keeping the behaviour
                // selector visible.
                if (_activeObjectProxy.ActiveObject.PictureBehaviour == EnableBehaviour.None)
                    PropertyPicture.Visibility = Visibility.Collapsed;
                else
                    PropertyPicture.Visibility = Visibility.Visible;

                // The whole control is hidden when either the popup or the sidebar behaviour is
                // Static, whatever the picture behaviour is.
                if (_activeObjectProxy.ActiveObject.PopupBehaviour == EnableBehaviour.Static ||
                    _activeObjectProxy.ActiveObject.SidebarBehaviour == EnableBehaviour.Static)
                {
                    this.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The selected entry's key is written to the active object's PictureBehaviour, with
        /// FlagExpanded held false only for the duration of that write.
        /// </summary>
        private void ComboBoxPictureMouseBehaviour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FlagExpanded = false;
            KeyValueViewModel<EnableBehaviour, String> selectedItem = (KeyValueViewModel<EnableBehaviour, String>)ComboBoxPictureMouseBehaviour.SelectedItem;
            _activeObjectProxy.ActiveObject.PictureBehaviour = selectedItem.Key;
            FlagExpanded = true;
        }

        public ItemList<KeyValueViewModel<EnableBehaviour, String>> MouseBehaviourPicture
        {
            get { return _mouseBehaviourPicture; }
        }

        /// <summary>
        /// Set true in the constructor and cleared only while the behaviour selection handler
        /// writes its value.
        /// </summary>
        public Boolean FlagExpanded { get; set; }

        /// <summary>
        /// Records whether the picture selection tool is switched on; only the position button
        /// toggles it.
        /// </summary>
        public Boolean EnableTool { get; set; }

        /// <summary>
        /// The first click sets EnableTool to true and installs a PictureSelectionTool as the
        /// project's current tool. The next click sets it back to false and clears the current tool
        /// to null.
        /// </summary>
        private void btnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            EnableTool = !EnableTool;
            if (EnableTool==false)
                AvsProject.CurrentProject.CurrentTool = null;
            else
            {
                // If either dimension is zero, all four values are reset. For example, width 150
                // and height 0 become a 200 by 100 picture at 100,100, giving the tool a visible
                // rectangle to start from.
                if (_activeObjectProxy.ActiveObject != null && (_activeObjectProxy.ActiveObject.PictureWidth == 0 || _activeObjectProxy.ActiveObject.PictureHeight == 0))
                {
                    _activeObjectProxy.ActiveObject.PicturePosX = 100;
                    _activeObjectProxy.ActiveObject.PicturePosY = 100;
                    _activeObjectProxy.ActiveObject.PictureWidth = 200;
                    _activeObjectProxy.ActiveObject.PictureHeight = 100;
                }
                AvsProject.CurrentProject.CurrentTool = new Calmeno.Editor.Controls.MarkingControl.Tools.PictureSelectionTool();
            }
        }

        private void ComboBoxTypeLink_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 (Link) shows the URL label and box, and index 1 (Service) shows the service
            // list. Any other index, including -1, leaves visibility unchanged.
            switch (ComboBoxTypeLink.SelectedIndex)
            {
                case 0:
                    {
                        TextBlockServices.Visibility = Visibility.Collapsed;
                        ServiceControlList.Visibility = Visibility.Collapsed;
                        TextBlockURLPicture.Visibility = Visibility.Visible;
                        TextBoxURLPicture.Visibility = Visibility.Visible;
                        break;
                    }
                case 1:
                    {
                        TextBlockServices.Visibility = Visibility.Visible;
                        ServiceControlList.Visibility = Visibility.Visible;
                        TextBlockURLPicture.Visibility = Visibility.Collapsed;
                        TextBoxURLPicture.Visibility = Visibility.Collapsed;
                        break;
                    }
            }
        }

        private void TextBoxURLPicture_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // PictureContent is written only when Return is pressed, so typing alone does not
            // change it. Nothing is written while there is no proxy or no active object.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (_activeObjectProxy != null && _activeObjectProxy.ActiveObject != null)
                     _activeObjectProxy.ActiveObject.PictureContent=TextBoxURLPicture.Text;
            }
        }
    }
}
