/*
 * Renders a select node as a ComboBox. Each child is rendered, children that give null are
 * dropped, and every remaining element becomes the content of one item. A name attribute sets Name
 * and registers the combo box in HtmlTextBlock's shared control list.
 */
using System.Linq;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlSelect : HtmlNode
    {
        private ComboBox _comboBox;

        public override System.Windows.UIElement Render()
        {
            var items = Children.Select(c => c.Render()).Where(c => c != null).ToList();
            var comboboxItems = items.Select(c => new ComboBoxItem
            {
                Content = c
            }).ToList();
            _comboBox = new ComboBox
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                MinHeight = 23,
                MinWidth = 50
            };
            // Attributes are applied only after _comboBox is assigned, because
            // ApplyComboBoxAttribute registers the _comboBox field, not its element argument.
            foreach (var attr in Attributes)
            {
                ApplyComboBoxAttribute(_comboBox, attr);
            }

            foreach (var comboboxItem in comboboxItems)
            {
                _comboBox.Items.Add(comboboxItem);
            }

            // The first item is preselected, and an empty list is left with no selection.
            if (_comboBox.Items.Count > 0)
                _comboBox.SelectedIndex = 0;

            return _comboBox;
        }

        private void ApplyComboBoxAttribute(ComboBox element, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
                HtmlTextBlockService.AddControlInfo(new ControlInfo(this, _comboBox, Name));
            }
        }
    }
}
