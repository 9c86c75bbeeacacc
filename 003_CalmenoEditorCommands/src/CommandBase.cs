using System;
using System.Windows.Input;

namespace Calmeno.Editor.Commands
{
    /// <summary>
    /// A base command that implements the ICommand interface.
    /// </summary>
    public class CommandBase : ICommand
    {
        #region ICommand Members

        /// <summary>
        /// Always enabled unless a subclass overrides this.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Does nothing here; derived commands supply the work.
        /// </summary>
        public virtual void Execute(object parameter)
        {
        }
        #endregion
    }
}
