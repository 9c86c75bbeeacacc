/*
 * Shows or collapses this control to follow the active object of a shared proxy. After
 * SetActiveObjectProxy subscribes to the proxy, each ActiveObject change notification is checked,
 * and nothing happens before that call.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.ActiveObjectPropertyBoard
{
    /// <summary>
    /// Interaction logic for ActiveObjectPropertyCursor.xaml
    /// </summary>
    public partial class ActiveObjectPropertyCursor : UserControl
    {
        private ActiveObjectProxy _activeObjectProxy;

        public ActiveObjectPropertyCursor()
        {
            InitializeComponent();
        }

        public void SetActiveObjectProxy(ActiveObjectProxy activeObjectProxy)
        {
            _activeObjectProxy = activeObjectProxy;
            // A null proxy throws here, and visibility keeps its XAML default until the first
            // ActiveObject notification arrives.
            _activeObjectProxy.PropertyChanged += _activeObjectProxy_PropertyChanged;
        }

        private void _activeObjectProxy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications for any other property name are ignored.
            if (e.PropertyName == "ActiveObject")
            {
                // A null active object leaves visibility as it was for the previous object.
                if (_activeObjectProxy.ActiveObject == null)
                    return;

                // Any one of the three behaviours set to Static collapses the panel.
                if (_activeObjectProxy.ActiveObject.PopupBehaviour == EnableBehaviour.Static ||
                    _activeObjectProxy.ActiveObject.SidebarBehaviour == EnableBehaviour.Static ||
                    _activeObjectProxy.ActiveObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // A panel collapsed for an earlier object becomes visible again here.
                    Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
    }
}
