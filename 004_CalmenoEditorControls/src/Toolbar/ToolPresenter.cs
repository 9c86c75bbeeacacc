/*
 * A toggle button that carries a ToolBase through a dependency property registered under the name
 * "Tool" with a null default, so styles and bindings can supply the tool it presents.
 */
using System.Windows;
using System.Windows.Controls;
using Calmeno.Editor.ViewModel;
using System.Windows.Controls.Primitives;

namespace Calmeno.Editor.Controls.Toolbar
{
   public class ToolPresenter : ToggleButton
   {
      public static readonly DependencyProperty MarkupToolProperty =
         DependencyProperty.Register("Tool", typeof(ToolBase), typeof(ToolPresenter), new PropertyMetadata(null));

      public ToolBase Tool
      {
         get
         {
            return (ToolBase)GetValue(MarkupToolProperty);
         }
         set
         {
            SetValue(MarkupToolProperty, value);
         }
      }
   }
}
