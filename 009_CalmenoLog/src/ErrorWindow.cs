using System.Windows;

namespace Calmeno.Log
{
    /// <summary>
    /// The message box the editor and its controls show errors, messages and yes/no questions in,
    /// over the window that holds owner (or on its own when owner is null).
    /// </summary>
    public static class ErrorWindow
    {
        public static void ShowStaticError(string message, UIElement owner = null)
        {
            Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, owner);
        }

        public static void ShowStaticMessage(string message, UIElement owner)
        {
            Show(message, "Calmeno", MessageBoxButton.OK, MessageBoxImage.Information, owner);
        }

        /// <summary>
        /// A yes/no question: true for yes, false for no.
        /// </summary>
        public static bool? ShowStaticInfo(string message, UIElement owner)
        {
            return ShowStaticInfoExt(message, owner) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// A yes/no question answered with the button pressed.
        /// </summary>
        public static MessageBoxResult ShowStaticInfoExt(string message, UIElement owner)
        {
            return Show(message, "Calmeno", MessageBoxButton.YesNo, MessageBoxImage.Question, owner);
        }

        private static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image, UIElement owner)
        {
            Window window = owner == null ? null : Window.GetWindow(owner);
            if (window == null)
                return MessageBox.Show(message, caption, button, image);
            return MessageBox.Show(window, message, caption, button, image);
        }
    }
}
