/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor
{
  public partial class StatusProjectControl : UserControl
  {
    public StatusProjectControl()
    {
      InitializeComponent();
    }
  }
}
