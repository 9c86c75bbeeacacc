using System.Windows;

using Calmeno.Api;

namespace Calmeno.Player.Api.Implementation
{
    /// <summary>
    /// Implementation of the IToggleFullscreen interface
    /// </summary>
    public class ToggleFullscreen : IToggleFullscreen
    {
        /// <summary>
        /// Toggles between fullscreen and windowed display modes.
        /// </summary>
        void IToggleFullscreen.ToggleFullscreen()
        {
            // Full screen is the main window maximized without its border; toggling again restores both.
            Window window = Application.Current.MainWindow;
            bool isFullScreen = window.WindowStyle == WindowStyle.None;
            window.WindowStyle = isFullScreen ? WindowStyle.SingleBorderWindow : WindowStyle.None;
            window.WindowState = isFullScreen ? WindowState.Normal : WindowState.Maximized;
        }
    }
}
