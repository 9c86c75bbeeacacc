using System.Windows;

namespace Calmeno.Browser.HtmlNodes
{
    /// <summary>
    /// The input of type "file": an InputLocalFile whose text box holds the chosen path. A named
    /// one takes the name as the control's Name too and is registered in the control list.
    /// </summary>
    public class HtmlInputLocalFile : HtmlInputControl
    {
        private InputLocalFile _inputLocalFile;

        public HtmlInputLocalFile()
        {
            HasValue = true;
        }

        public override string Value
        {
            get
            {
                return _inputLocalFile.InputFileTextBox.Text;
            }
            protected set
            {
                base.Value = value;
            }
        }

        public override UIElement Render()
        {
            _inputLocalFile = new InputLocalFile
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                MinWidth = 150
            };
            foreach (var attr in Attributes)
            {
                ApplyAttribute(_inputLocalFile, attr);
            }
            return _inputLocalFile;
        }

        private void ApplyAttribute(InputLocalFile element, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
                element.Name = attr.Value;
                HtmlTextBlockService.AddControlInfo(new ControlInfo(this, element, Name));
            }
        }
    }
}
