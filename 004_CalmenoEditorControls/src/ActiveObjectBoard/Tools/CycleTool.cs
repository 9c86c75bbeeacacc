/*
 * Adds a PlayCycle start scenario command at the given frame; the shared command's type is set
 * right before each Execute call.
 */
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.Controls.ActiveObjectBoard.Tools
{
    public class CycleTool : ActiveObjectBoardToolBase
    {
        public override void CreateScenarioCommand(uint frameNumber)
        {
            _addStartScenarioCommand.ScenarioCommandType = ScenarioCommandType.PlayCycle;
            _addStartScenarioCommand.Execute(frameNumber);
        }
    }
}
