/*
 * Base for active-object-board tools. Each tool builds one AddStartScenarioCommand at
 * construction, and subclasses implement CreateScenarioCommand to configure and execute it for a
 * frame.
 */
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Commands;

namespace Calmeno.Editor.Controls.ActiveObjectBoard.Tools
{
    public abstract class ActiveObjectBoardToolBase : ToolBase
    {
        protected AddStartScenarioCommand _addStartScenarioCommand;
        public abstract void CreateScenarioCommand(uint frameNumber);
        protected ActiveObjectBoardToolBase()
        {
            _addStartScenarioCommand = new AddStartScenarioCommand();          
        }
    }
}
