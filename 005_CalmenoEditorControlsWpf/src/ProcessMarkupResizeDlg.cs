namespace Calmeno.Editor.Controls.Wpf
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Calmeno.Api;

    /// <summary>
    /// Progress of a long markup or video job (002's MarkupResizer): a message and a progress bar
    /// over a shaded rect that covers the owner window; Cancel raises ApiHelper.MarkupResizer's
    /// IsCanceled, which the job polls.
    /// </summary>
    public class ProcessMarkupResizeDlg : Window
    {
        private readonly Rectangle _rect;

        public ProgressBar ProgressBar { get; private set; }

        public ProcessMarkupResizeDlg(string message, bool showCancel)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;

            _rect = new Rectangle { Fill = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            ProgressBar = new ProgressBar { Height = 20, Width = 300, Margin = new Thickness(0, 8, 0, 8) };
            var buttonCancel = new Button { Content = "Cancel", Width = 75, HorizontalAlignment = HorizontalAlignment.Right };
            buttonCancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
            buttonCancel.Click += (s, e) =>
            {
                ApiHelper.MarkupResizer.IsCanceled = true;
                buttonCancel.IsEnabled = false;
            };

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 300 });
            panel.Children.Add(ProgressBar);
            panel.Children.Add(buttonCancel);
            var box = new Border
            {
                Background = SystemColors.ControlBrush,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = panel
            };

            var grid = new Grid();
            grid.Children.Add(_rect);
            grid.Children.Add(box);
            Content = grid;
        }

        /// <summary>
        /// Without an owner to cover, the shaded rect goes and the window takes the size of its box.
        /// </summary>
        public void HideRect()
        {
            _rect.Visibility = Visibility.Collapsed;
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
