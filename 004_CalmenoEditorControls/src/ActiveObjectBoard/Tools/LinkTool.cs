/*
 * A board tool that, asked for a scenario command at a frame, runs the shared add-start command
 * with its type set to PlayFile.
 */
using System.Windows;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Editor.ViewModel.Service;

namespace Calmeno.Editor.Controls.ActiveObjectBoard.Tools
{
    public class LinkTool : ActiveObjectBoardToolBase
    {
        public override void CreateScenarioCommand(uint frameNumber)
        {
            _addStartScenarioCommand.ScenarioCommandType = ScenarioCommandType.PlayFile;
            _addStartScenarioCommand.Execute(frameNumber);
        }
    }
}
