/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace Calmeno.Player
{
    public partial class Pointer : UserControl
    {
        public Pointer()
        {
            InitializeComponent();
        }
    }
}
