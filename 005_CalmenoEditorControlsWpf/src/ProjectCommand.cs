using System;
using System.Windows.Input;

namespace Calmeno.Editor.Controls.Wpf
{
    /// <summary>
    /// Start screen command: reports the project path given as its parameter (null for a new,
    /// empty project) through Executed.
    /// </summary>
    abstract class ProjectCommand : ICommand
    {
        public event EventHandler<PathEventArgs> Executed;

        public void Execute(object parameter)
        {
            if (Executed != null)
            {
                Executed(this, new PathEventArgs(parameter as string));
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
