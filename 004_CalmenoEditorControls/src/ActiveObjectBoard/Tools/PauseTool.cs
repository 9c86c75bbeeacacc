/*
 * Adds a pause scenario command at the given frame by setting the inherited command's type to
 * Pause and then executing it.
 */
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.Controls.ActiveObjectBoard.Tools
{
    public class PauseTool : ActiveObjectBoardToolBase
    {
        public override void CreateScenarioCommand(uint frameNumber)
        {
            _addStartScenarioCommand.ScenarioCommandType = ScenarioCommandType.Pause;
            _addStartScenarioCommand.Execute(frameNumber);
        }
    }
}
