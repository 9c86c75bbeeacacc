using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser
{
    /// <summary>
    /// A file field: a text box for the path and a button beside it, both in one Grid. The owner
    /// handles OpenFileButton's Click and fills InputFileTextBox.
    /// </summary>
    public class InputLocalFile : UserControl
    {
        public InputLocalFile()
        {
            InputFileTextBox = new TextBox { VerticalAlignment = VerticalAlignment.Center };
            OpenFileButton = new Button { Content = "...", Width = 25, Margin = new Thickness(2, 0, 0, 0) };
            Grid.SetColumn(OpenFileButton, 1);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(InputFileTextBox);
            grid.Children.Add(OpenFileButton);
            Content = grid;
        }

        public TextBox InputFileTextBox { get; private set; }

        public Button OpenFileButton { get; private set; }
    }
}
