/*
 * A WPF control that lets the user choose the link type of the active object held by an
 * ActiveObjectProxy and shows the matching URL or frame input. The constructor builds the combo
 * box items and relabels them whenever the culture changes. When the proxy reports a new
 * ActiveObject, the control selects the item matching its Type and hides or shows the whole panel.
 * That selection, or one the user makes, writes the key back to the active object and toggles the
 * input fields. SetActiveObjectProxy must be called before any selection change, because the
 * selection handler reads the proxy.
 */
using System;
using System.Windows.Controls;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Controls.Resources;

namespace Calmeno.Editor.Controls.ActiveObjectPropertyBoard
{
    /// <summary>
    /// Interaction logic for ActiveObjectPropertyLink.xaml
    /// </summary>
    public partial class ActiveObjectPropertyLink : UserControl
    {
        public ActiveObjectPropertyLink()
        {
            InitializeComponent();

            // Four entries are built here. Avs gets a fixed label rather than a localized string,
            // so SetLocalization leaves its text as it is.
            _linkType = new ItemList<KeyValueViewModel<ActiveObjectLinkType, string>>();
            _linkType.Add(new KeyValueViewModel<ActiveObjectLinkType, string>(ActiveObjectLinkType.Empty, LocalizedStrings.LinkTypeEmpty));
            _linkType.Add(new KeyValueViewModel<ActiveObjectLinkType, string>(ActiveObjectLinkType.Web, LocalizedStrings.LinkTypeURL));
            _linkType.Add(new KeyValueViewModel<ActiveObjectLinkType, string>(ActiveObjectLinkType.Frame, LocalizedStrings.LinkTypeLink));
            _linkType.Add(new KeyValueViewModel<ActiveObjectLinkType, string>(ActiveObjectLinkType.Avs, "AVS"));
            this.ComboBoxLinkType.ItemsSource = _linkType;

            // On each culture change, the existing items are relabelled through SetLocalization.
            CultureChanger.CurrentCultureChanged += new EventHandler(CultureChanger_CurrentCultureChanged);

            SetLocalization();

            // The selection handler sets FlagExpanded to false while it updates the fields and
            // back to true when it finishes.
            FlagExpanded = true;
        }

        void CultureChanger_CurrentCultureChanged(object sender, EventArgs e)
        {
            SetLocalization();
        }

        private void SetLocalization()
        {
            // Each item's Value is changed in place instead of rebuilding the list. The combo box
            // keeps the same item objects, so its current selection survives a culture change.
            foreach (var v in _linkType)
                switch (v.Key)
                {
                    case ActiveObjectLinkType.Empty:
                        v.Value = LocalizedStrings.LinkTypeEmpty; break;
                    case ActiveObjectLinkType.Web:
                        v.Value = LocalizedStrings.LinkTypeURL; break;
                    case ActiveObjectLinkType.Avs: break;
                    case ActiveObjectLinkType.Streaming: break;
                    case ActiveObjectLinkType.Frame:
                        v.Value = LocalizedStrings.LinkTypeLink; break;
                }
        }

        public void SetActiveObjectProxy(ActiveObjectProxy activeObjectProxy)
        {
            // The proxy is stored for the selection handler, which dereferences it without a null
            // check.
            _activeObjectProxy = activeObjectProxy;
            _activeObjectProxy.PropertyChanged += this.activeObjectProxy_PropertyChanged;
        }

        void activeObjectProxy_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of ActiveObject is acted on. If the new object is null, the selection
            // and visibility stay as they were.
            if (e.PropertyName == "ActiveObject")
            {
                if (_activeObjectProxy.ActiveObject == null)
                    return;

                // Items are matched by Key. If the object's Type has no entry in the list, the
                // selection is left unchanged. Setting SelectedItem raises SelectionChanged, so
                // the handler below writes the same Type back and updates the input fields.
                foreach (var v in _linkType)
                    if (v.Key == _activeObjectProxy.ActiveObject.Type)
                    {
                        this.ComboBoxLinkType.SelectedItem = v;
                        break;
                    }

                // The panel is hidden if any one of the three behaviours is Static; all three
                // must be usable for it to show.
                if (_activeObjectProxy.ActiveObject.PopupBehaviour == EnableBehaviour.Static
                    || _activeObjectProxy.ActiveObject.SidebarBehaviour == EnableBehaviour.Static
                    || _activeObjectProxy.ActiveObject.PictureBehaviour == EnableBehaviour.Static)
                    this.Visibility = System.Windows.Visibility.Collapsed;
                else
                    this.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void ComboBoxLinkType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection or a null active object skips the whole update, including the
            // write-back of the type.
            if (this.ComboBoxLinkType.SelectedItem != null && _activeObjectProxy.ActiveObject != null)
            {
                FlagExpanded = false;

                var selectedItem = (KeyValueViewModel<ActiveObjectLinkType, string>)this.ComboBoxLinkType.SelectedItem;
                // The chosen key becomes the active object's Type. For example, picking the Web
                // item sets Type to ActiveObjectLinkType.Web and then shows only the URL label and
                // box.
                _activeObjectProxy.ActiveObject.Type = selectedItem.Key;

                switch (selectedItem.Key)
                {
                    case ActiveObjectLinkType.Empty:
                        this.TextBlockURL.Visibility = System.Windows.Visibility.Collapsed;
                        this.TextBoxURL.Visibility = System.Windows.Visibility.Collapsed;
                        this.TextBlockFrame.Visibility = System.Windows.Visibility.Collapsed;
                        this.TextBoxFrame.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    // Avs uses the same URL input as Web.
                    case ActiveObjectLinkType.Avs:
                    case ActiveObjectLinkType.Web:
                        this.TextBlockURL.Visibility = System.Windows.Visibility.Visible;
                        this.TextBoxURL.Visibility = System.Windows.Visibility.Visible;
                        this.TextBlockFrame.Visibility = System.Windows.Visibility.Collapsed;
                        this.TextBoxFrame.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                    case ActiveObjectLinkType.Streaming:
                        this.TextBlockURL.Visibility = System.Windows.Visibility.Collapsed;
                        this.TextBoxURL.Visibility = System.Windows.Visibility.Collapsed;
                        this.TextBlockFrame.Visibility = System.Windows.Visibility.Visible;
                        this.TextBoxFrame.Visibility = System.Windows.Visibility.Visible;
                        break;
                    // Frame shows the frame input instead of the URL input.
                    case ActiveObjectLinkType.Frame:
                        this.TextBlockURL.Visibility = System.Windows.Visibility.Collapsed;
                        this.TextBoxURL.Visibility = System.Windows.Visibility.Collapsed;
                        this.TextBlockFrame.Visibility = System.Windows.Visibility.Visible;
                        this.TextBoxFrame.Visibility = System.Windows.Visibility.Visible;
                        break;
                }

                FlagExpanded = true;
            }
        }

        /// <summary>
        /// Returns the same list instance that is used as the combo box's ItemsSource.
        /// </summary>
        public ItemList<KeyValueViewModel<ActiveObjectLinkType, string>> LinkType { get { return _linkType; } }

        private ItemList<KeyValueViewModel<ActiveObjectLinkType, string>> _linkType;
        private ActiveObjectProxy _activeObjectProxy;
        /// <summary>
        /// Within this control the flag is only set, false during a selection update and true
        /// otherwise.
        /// </summary>
        public bool FlagExpanded { get; set; }
    }
}
