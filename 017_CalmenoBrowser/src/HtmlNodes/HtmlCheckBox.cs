/*
 * Renders an input checkbox as a WPF CheckBox, optionally followed by its rendered children in a
 * wrap panel, and registers its name and value attribute with HtmlTextBlockService. Render must
 * run before Value is read, since the getter reads the checkbox created there.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlCheckBox : HtmlInputControl
    {
        private CheckBox _checkBox;
        private ControlInfo _controlInfo;
        
        public HtmlCheckBox()
        {
            HasValue = true;
        }

        public override string Value
        {
            get
            {
                // IsChecked is nullable, so the indeterminate state reads as "false"; the text
                // passed to the setter is not used by this getter.
                return _checkBox.IsChecked == true ? "true" : "false";
            }
            protected set
            {
                base.Value = value;
            }
        }

        public override UIElement Render()
        {           
            _checkBox = new CheckBox();
            // Created before the attribute loop because both attribute handlers write into it.
            _controlInfo = new ControlInfo {HtmlControl = _checkBox};

            foreach (var attr in Attributes)
            {
                ApplyCheckBoxAttribute(_checkBox, attr);
            }

            var visualChildren = Children.Select(c => c.Render()).Where(c => c != null).ToList();
            if (!visualChildren.Any())
            {
                return _checkBox;
            }

            var panel = new WrapPanel();
            foreach (var child in visualChildren)
            {
                panel.Children.Add(child);
            }
            // Inserted at index 0 after the children are added, so the box appears before its
            // label text.
            panel.Children.Insert(0, _checkBox);
            return panel;
        }

        private void ApplyCheckBoxAttribute(CheckBox checkBox, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
                _controlInfo.Name = Name;
                HtmlTextBlockService.AddControlInfo(_controlInfo);
            }
            if (attr.Meta == HtmlMetaAttributes.Value)
            {
                _controlInfo.Value = attr.Value;
            }
        }
    }
}
