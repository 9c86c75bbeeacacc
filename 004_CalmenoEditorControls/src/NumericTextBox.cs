using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calmeno.Editor.Controls
{
    /// <summary>
    /// Text box for the whole-number sizes and positions of the property panels: typed text
    /// other than digits is dropped.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }
    }
}
