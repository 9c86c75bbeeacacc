using System;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    /// <summary>
    /// The input of type "submit": a button showing its value; a click makes its form submit.
    /// </summary>
    public class SubmitButton : HtmlInputControl, ISubmitInput
    {
        public SubmitButton()
        {
            HasValue = true;
        }

        public event EventHandler<EventArgs> Submited;

        public override UIElement Render()
        {
            var button = new Button
            {
                Content = "Submit",
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(5, 1, 5, 1)
            };
            foreach (var attr in Attributes)
            {
                ApplyAttribute(button, attr);
            }
            button.Click += (s, e) =>
            {
                if (Submited != null)
                {
                    Submited(this, EventArgs.Empty);
                }
            };
            return button;
        }

        private void ApplyAttribute(Button button, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
            }

            if (attr.Meta == HtmlMetaAttributes.Value)
            {
                Value = attr.Value;
                button.Content = attr.Value;
            }
        }
    }
}
