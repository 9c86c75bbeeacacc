using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Player
{
    /// <summary>
    /// Shown over a browser while its page loads: a running bar in the middle.
    /// </summary>
    public class WaitIndicator : ContentControl
    {
        public WaitIndicator()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Content = new ProgressBar { IsIndeterminate = true, Width = 80, Height = 10 };
        }
    }
}
