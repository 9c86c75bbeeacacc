using System;
using System.Diagnostics;
using System.Windows.Documents;

namespace Calmeno.Player.Api.Implementation
{
    /// <summary>
    /// HyperlinkButton wrapper.
    /// </summary>
    public class CustomHyperlinkButton : Hyperlink
    {
        /// <summary>
        /// Navigates to the specified uniform resource identifier
        /// </summary>
        /// <param name="uri">The specified URI</param>
        /// <param name="target">Window description</param>
        public static void Navigate(Uri uri, string target)
        {
            // A throwaway link is used because OnClick is protected; its click raises
            // RequestNavigate, which opens the address in the system's browser.
            CustomHyperlinkButton button = new CustomHyperlinkButton()
            {
                NavigateUri = uri,
                TargetName = target
            };
            button.RequestNavigate += (sender, e) => Process.Start(e.Uri.AbsoluteUri);

            button.OnClick();
        }
    }
}
