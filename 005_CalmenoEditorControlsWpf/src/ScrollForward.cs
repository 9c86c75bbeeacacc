using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf
{
    /// <summary>
    /// Command to just move to the right
    /// </summary>
    public class ScrollForward : ScrollCommand
    {
        #region Public Methods

        /// <summary>
        /// Executes the scrolling
        /// </summary>
        /// <param name="parameter">scroll viewer</param>
        public override void Execute(object parameter)
        {
            // The parameter goes straight to ScrollRight with no checks here. The command only
            // ever scrolls right.
            ScrollRight(parameter);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Create scroll forward command
        /// </summary>
        public ScrollForward()
        {
        }
        #endregion
    }
}
