/*
 * Text box that pushes its Text binding to the source when Return is pressed, then raises
 * UpdatePropertyValue with the text as sender; it raises the event again on losing focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;

namespace Calmeno.Editor.Controls
{
    public class SubmitTextBox : TextBox
    {
        public SubmitTextBox()
        {
            this.KeyDown += new System.Windows.Input.KeyEventHandler(SubmitTextBox_PreviewKeyDown);
        }


        private void SubmitTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BindingExpression exp = GetBindingExpression(TextBox.TextProperty);
                // Without a Text binding, Return is neither handled nor reported.
                if (exp != null)
                {
                    exp.UpdateSource();

                    if (UpdatePropertyValue != null)
                    {
                        UpdatePropertyValue(this.Text, null);
                    }

                    e.Handled = true;
                }
            }
        }

        public event EventHandler UpdatePropertyValue;

        /// <summary>
        /// Raises the event on every focus loss, even without a binding, before the base handler
        /// runs.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (UpdatePropertyValue != null)
            {
                UpdatePropertyValue(this.Text, null);
            }

            base.OnLostFocus(e);
        }
    }
}
