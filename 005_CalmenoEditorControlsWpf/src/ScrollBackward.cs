using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf
{
    /// <summary>
    /// Command to just move to the left
    /// </summary>
    public class ScrollBackward : ScrollCommand
    {
        #region Public Methods

        /// <summary>
        /// Executes the scrolling
        /// </summary>
        /// <param name="parameter">list view</param>
        public override void Execute(object parameter)
        {
            ScrollLeft(parameter);
        }
        #endregion
    }
}
