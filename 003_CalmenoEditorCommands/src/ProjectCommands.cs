/*
 * Declares two commands that keep CommandBase's defaults, always executable with an empty Execute.
 * A static holder exposes one shared plain CommandBase instance.
 */
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
    public class SelectActiveObject : CommandBase
    {
        
    }

    /// <summary>
    /// Сохранить проект
    /// </summary>
    public class SaveProject : CommandBase
    {
    }

    public static class ProjectCommands
    {
        private static CommandBase _commandBase = new CommandBase();

                
        #region CommandBase

        public static CommandBase CommandBase
        {
            get
            {
                return _commandBase;
            }
        }
        #endregion

    }
}
