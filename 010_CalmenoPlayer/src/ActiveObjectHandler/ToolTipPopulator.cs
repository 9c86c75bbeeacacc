/*
 * Shows a tooltip for the active object under the mouse inside a Border popup, and collapses the
 * popup when no object or no mouse position is given. Each hover replaces the popup's child with a
 * new ActiveObjectToolTip. Its flags come from the object's link type and its popup and sidebar
 * behaviours. The popup is then placed on a Canvas just above the cursor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Player.ActiveObjectHandler
{
    public class ToolTipPopulator : ActiveObjectHandlerBase
    {
        private const int PopupVerticalOffset = 5;
        private readonly Border _popup;

        public ToolTipPopulator(InteractivePlayer player, Border popup)
            : base(player)
        {
            _popup = popup;
        }

        protected override void ActiveObjectUnderMouseAction(Editor.ViewModel.ActiveObject activeObject, Point? currentMousePosition)
        {
            if (currentMousePosition == null || activeObject == null)
            {
                _popup.Visibility = Visibility.Collapsed;
                return;
            }
            _popup.Visibility = Visibility.Visible;
            var tooltip = new ActiveObjectToolTip { Text = activeObject.Title };
            tooltip.IsTransition = (activeObject.Type == Editor.ViewModel.ActiveObjectLinkType.Scenario ||
                                    activeObject.Type == Editor.ViewModel.ActiveObjectLinkType.Frame);
            tooltip.IsPopup = (activeObject.PopupBehaviour == Editor.ViewModel.EnableBehaviour.OnHover ||
                               activeObject.PopupBehaviour == Editor.ViewModel.EnableBehaviour.OnClick);
            tooltip.IsSidebar = (activeObject.SidebarBehaviour == Editor.ViewModel.EnableBehaviour.OnHover ||
                                 activeObject.SidebarBehaviour == Editor.ViewModel.EnableBehaviour.OnClick);
            tooltip.IsLink = (activeObject.Type == Editor.ViewModel.ActiveObjectLinkType.Web);

            _popup.Child = tooltip;
            // Forces a layout pass so the new tooltip's ActualWidth and ActualHeight are measured
            // before they are used for placement below.
            _popup.UpdateLayout();
            double offset;
            // In the right half of the player the tooltip is shifted left by its own width so it
            // stays inside the player: with an 800-wide player, X = 500 and a 120-wide tooltip,
            // the left edge goes to 380.
            if (currentMousePosition.Value.X < _player.ActualWidth / 2)
                offset = 0;
            else
                offset = -tooltip.ActualWidth;

            Canvas.SetLeft(_popup, currentMousePosition.Value.X + offset);
            // Puts the tooltip's bottom edge 5 units above the cursor.
            Canvas.SetTop(_popup, currentMousePosition.Value.Y - PopupVerticalOffset - tooltip.ActualHeight);
        }

        protected override void NoActiveObjectUnderAction()
        {
            _popup.Visibility = Visibility.Collapsed;
        }
    }
}
