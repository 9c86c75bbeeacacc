/*
 * Declares a command type that adds no members to CommandBase.
 */
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.Commands
{
    public class CreateScenarioStep: CommandBase
    {
    }
}
