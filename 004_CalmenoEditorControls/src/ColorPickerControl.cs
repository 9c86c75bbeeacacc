/*
 * Fills the drop-down with one swatch for every public static property of Colors, keeping the
 * colour in each item's Tag and its name in the tooltip. Picking an item writes SelectedColor, and
 * a new SelectedColor selects the matching item. That second step sets the same item again, so the
 * round trip ends there.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calmeno.Editor.Controls
{
    /// <summary>
    /// Drop-down of the named colours for a popup's or sidebar's background; SelectedColor
    /// binds two way to the colour it edits.
    /// </summary>
    public class ColorPickerControl : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor",
            typeof(Color), typeof(ColorPickerControl),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedColorChanged));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ColorPickerControl()
        {
            foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                Color color = (Color)property.GetValue(null, null);
                Rectangle sample = new Rectangle { Width = 40, Height = 12, Fill = new SolidColorBrush(color) };
                Items.Add(new ComboBoxItem { Content = sample, Tag = color, ToolTip = property.Name });
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ComboBoxItem item = SelectedItem as ComboBoxItem;
            // Clearing the selection, as SelectedColorChanged does for a colour with no item,
            // leaves SelectedColor unchanged.
            if (item != null)
                SelectedColor = (Color)item.Tag;
        }

        private static void SelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPickerControl picker = (ColorPickerControl)d;
            // Colours with equal values, such as Aqua and Cyan, match the first of them in the
            // list; a colour with no item clears the selection. The default Black raises no
            // change, so nothing is selected until a value is set.
            picker.SelectedItem = picker.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (Color)item.Tag == (Color)e.NewValue);
        }
    }
}
