/*
 * Code-behind for a XAML user control; its constructor only loads the markup.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.MarkingControl
{
    /// <summary>
    /// PivotAnchorPresenter.xaml の相互作用ロジック
    /// </summary>
    public partial class PivotAnchorPresenter : UserControl
    {
        public PivotAnchorPresenter()
        {
            // Builds the XAML-defined content; named child elements stay null until this runs.
            this.InitializeComponent();
        }
    }
}
