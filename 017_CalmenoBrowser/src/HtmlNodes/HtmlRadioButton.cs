/*
 * Renders an input radio button as a WPF RadioButton, with any rendered children placed after it
 * in a wrap panel. The name attribute becomes the WPF group name, so buttons sharing a name are
 * mutually exclusive, and HasValue reports the live checked state.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlRadioButton : HtmlInputControl
    {
        private RadioButton _radioButton;

        public override bool HasValue
        {
            get
            {
                // Only a checked button reports a value, and this reads the control built in
                // Render, so Render must run first.
                return _radioButton.IsChecked == true;
            }
            protected set
            {
                base.HasValue = value;
            }
        }

        public override UIElement Render()
        {           
            _radioButton = new RadioButton();
            
            foreach (var attr in Attributes)
            {
                ApplyRadioButtonAttribute(_radioButton, attr);
            }

            var visualChildren = Children.Select(c => c.Render()).Where(c => c != null).ToList();
            if (!visualChildren.Any())
            {
                return _radioButton;
            }

            var panel = new WrapPanel();
            foreach (var child in visualChildren)
            {
                panel.Children.Add(child);
            }
            // Placed first so the button precedes its label.
            panel.Children.Insert(0, _radioButton);
            return panel;
        }

        private void ApplyRadioButtonAttribute(RadioButton radioButton, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Value)
            {
                Value = attr.Value;
            }
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
                radioButton.GroupName = attr.Value;
            }
        }
    }
}
