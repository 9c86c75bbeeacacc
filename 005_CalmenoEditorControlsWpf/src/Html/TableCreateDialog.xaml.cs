/*
 * Dialog that lets the user pick a table size by pointing at a grid of rectangles. Hovering a cell
 * outlines the block from the top-left corner to that cell in orange and shows its size. Clicking
 * stores the 1-based row and column counts in Row and Col and closes the dialog. Both counts stay
 * 0 if the dialog closes without a click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calmeno.Editor.Controls.Wpf.Html
{
    /// <summary>
    /// Interaction logic for TableCreateDialog.xaml
    /// </summary>
    public partial class TableCreateDialog
    {
        public int Row;
        public int Col;

        public TableCreateDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds one rectangle per cell in row-major order, and the hover handler depends on that
        /// order when it indexes Children as i * Columns + j.
        /// </summary>
        void UniformGrid_Loaded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < uniGrid.Rows; i++)

                for (int j = 0; j < uniGrid.Columns; j++)
                {
                    var r = new Rectangle();
                    r.HorizontalAlignment = HorizontalAlignment.Stretch;
                    r.VerticalAlignment = VerticalAlignment.Stretch;
                    // UniformGrid places children by their order, so these attached values only
                    // tag each rectangle with its own position for the handlers.
                    r.SetValue(Grid.RowProperty, i);
                    r.SetValue(Grid.ColumnProperty, j);
                    r.Fill = new SolidColorBrush(Colors.AliceBlue);
                    r.Stroke = new SolidColorBrush(Colors.Black);
                    r.StrokeThickness = 2;
                    r.Margin = new Thickness(5);

                    r.MouseEnter += r_MouseEnter;
                    r.MouseLeftButtonDown += r_MouseLeftButtonDown;

                    uniGrid.Children.Add(r);
                }
        }

        void r_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var r = sender as Rectangle;

            int x = (int)r.GetValue(Grid.ColumnProperty);
            int y = (int)r.GetValue(Grid.RowProperty);

            // Turns zero-based indices into counts: clicking row index 2, column index 3 gives Row
            // 3 and Col 4.
            this.Row = y + 1;
            this.Col = x + 1;

            this.Close();
        }

        void r_MouseEnter(object sender, MouseEventArgs e)
        {
            var r = sender as Rectangle;
            int x = (int)r.GetValue(Grid.ColumnProperty);
            int y = (int)r.GetValue(Grid.RowProperty);

            for (int i = 0; i < uniGrid.Rows; i++)
                for (int j = 0; j < uniGrid.Columns; j++)
                {
                    // Hovering row index 1, column index 2 turns a 2 by 3 block of six cells
                    // orange.
                    if (i <= y && j <= x)
                        ((Rectangle)uniGrid.Children[i * uniGrid.Columns + j]).Stroke = new SolidColorBrush(Colors.Orange);
                    else
                        ((Rectangle)uniGrid.Children[i * uniGrid.Columns + j]).Stroke = new SolidColorBrush(Colors.Black);
                }

            label.Text = "Размер таблицы: " + ((y + 1)).ToString() + "X" + ((x + 1)).ToString();
        }
    }
}
