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
            // Silverlight only honours this change when it comes from a user-initiated input
            // event; called elsewhere the toggle has no effect.
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }
    }
}
