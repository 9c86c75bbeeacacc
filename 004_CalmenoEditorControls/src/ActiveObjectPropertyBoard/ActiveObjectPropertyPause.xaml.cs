/*
 * Lets the user choose how a paused active object reacts to the mouse (none, on click or on hover)
 * and writes that choice to the object held by an ActiveObjectProxy. The constructor builds the
 * three combo box items and relabels them each time the culture changes. When the proxy reports a
 * new ActiveObject, the item matching its PauseMouseBehaviour is selected and the panel is
 * collapsed if any of its popup, sidebar or picture behaviours is Static. The selection handler
 * reads the proxy, so SetActiveObjectProxy has to be called before the user can change the
 * selection.
 */
using Calmeno.Editor.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.ActiveObjectPropertyBoard
{
    /// <summary>
    /// Interaction logic for ActiveObjectPropertyPause.xaml
    /// </summary>
    public partial class ActiveObjectPropertyPause : UserControl
    {
        /// <summary>
        /// A fixed list of three items; the keys never change, and SetLocalization rewrites only
        /// their display values.
        /// </summary>
        private ItemList<KeyValueViewModel<EnableBehaviour, string>> _mouseBehaviourPause;
        private ActiveObjectProxy _activeObjectProxy;

        public ActiveObjectPropertyPause()
        {
            InitializeComponent();

            _mouseBehaviourPause = new ItemList<KeyValueViewModel<EnableBehaviour, string>>();
            _mouseBehaviourPause.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.None, Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourNone));
            _mouseBehaviourPause.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.OnClick, Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourOnClick));
            _mouseBehaviourPause.Add(new KeyValueViewModel<EnableBehaviour, string>(EnableBehaviour.OnHover, Calmeno.Editor.Controls.Resources.LocalizedStrings.BehaviourOnHover));
            ComboBoxPauseMouseBehaviour.ItemsSource = _mouseBehaviourPause;

            // Every culture change relabels the items in place, so the combo box keeps the same
            // item objects and its current selection.
            CultureChanger.CurrentCultureChanged += new EventHandler(CultureChanger_CurrentCultureChanged);
            SetLocalization();
        }

        void CultureChanger_CurrentCultureChanged(object sender, EventArgs e)
        {
            SetLocalization();
        }

        private void SetLocalization()
        {
            // Items are matched by key, so each label follows its behaviour; a key outside the
            // three cases keeps its old value.
            foreach (KeyValueViewModel<EnableBehaviour, string> item in _mouseBehaviourPause)
            {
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
                }
            }
        }

        public void SetActiveObjectProxy(ActiveObjectProxy activeObjectProxy)
        {
            _activeObjectProxy = activeObjectProxy;
            // Each call adds one more handler to the given proxy; a handler on a proxy passed
            // earlier stays attached.
            _activeObjectProxy.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_activeObjectProxy_PropertyChanged);
        }

        void _activeObjectProxy_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the whole active object resyncs the panel; a null object leaves the
            // selection and the visibility as they were.
            if (e.PropertyName == "ActiveObject")
            {
                if (_activeObjectProxy.ActiveObject == null)
                {
                    return;
                }

                foreach (KeyValueViewModel<EnableBehaviour, string> item in _mouseBehaviourPause)
                {
                    // If no item has the object's key, for example when the behaviour is Static,
                    // the current selection is left unchanged.
                    if (item.Key == _activeObjectProxy.ActiveObject.PauseMouseBehaviour)
                    {
                        // When this changes the selected item, SelectionChanged runs and writes
                        // the same key back to the object's PauseMouseBehaviour.
                        ComboBoxPauseMouseBehaviour.SelectedItem = item;
                        break;
                    }
                }

                if (_activeObjectProxy.ActiveObject.PopupBehaviour == EnableBehaviour.Static ||
                    _activeObjectProxy.ActiveObject.SidebarBehaviour == EnableBehaviour.Static ||
                    _activeObjectProxy.ActiveObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    // Если хотя бы одно поле имеет состояние "настраивается" - активный объект невизуальный,
                    // панель свойств не показывается.
                    this.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Visibility = Visibility.Visible;
                }
            }
        }

        private void ComboBoxPauseMouseBehaviour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // FlagExpanded is false only while the new key is being written to the active object.
            FlagExpanded = false;
            KeyValueViewModel<EnableBehaviour, string> item = ComboBoxPauseMouseBehaviour.SelectedItem as KeyValueViewModel<EnableBehaviour, string>;
            _activeObjectProxy.ActiveObject.PauseMouseBehaviour = item.Key;
            FlagExpanded = true;
        }

        /// <summary>
        /// Returns the same list that serves as the combo box's ItemsSource.
        /// </summary>
        public ItemList<KeyValueViewModel<EnableBehaviour, string>> MouseBehaviourPause
        {
            get { return _mouseBehaviourPause; }
        }

        #region Flags
        bool _flagExpanded;
        public bool FlagExpanded
        {
            get { return _flagExpanded; }
            set { _flagExpanded = value; }
        }
        #endregion
    }
}
