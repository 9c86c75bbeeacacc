using System;
using System.Windows.Controls;

namespace Calmeno.Player.Api.Implementation
{
    /// <summary>
    /// HyperlinkButton wrapper.
    /// </summary>
    public class CustomHyperlinkButton : HyperlinkButton
    {
        /// <summary>
        /// Navigates to the specified uniform resource identifier
        /// </summary>
        /// <param name="uri">The specified URI</param>
        /// <param name="target">Window description</param>
        public static void Navigate(Uri uri, string target)
        {
            // A throwaway button is used because OnClick is protected, and HyperlinkButton's click
            // is the way to navigate the browser to another target window.
            CustomHyperlinkButton button = new CustomHyperlinkButton()
            {
                NavigateUri = uri,
                TargetName = target
            };

            button.OnClick();
        }
    }
}
