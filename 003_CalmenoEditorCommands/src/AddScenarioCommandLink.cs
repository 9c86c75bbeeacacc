/*
 * Adds a new PlayFileCommand, built for the Scenario passed as parameter, to that scenario's
 * Commands list. Undo takes it out again and Redo puts it back. Clone hands over the same scenario
 * and command objects, so undo and redo act on the one command instance.
 */
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using System.Collections.Generic;

namespace Calmeno.Editor.Commands
{
    public class AddScenarioCommandLink: AvsProjectUndoableCommandBase
    {
        private Scenario _scenario;
        private ScenarioCommand _scenarioCommand;

        public override void Execute(object parameter)
       {
           _scenario = (Scenario)parameter;
           _scenarioCommand = new PlayFileCommand(_scenario);

           base.Execute(parameter);

           _scenario.Commands.Add(_scenarioCommand);
        }

        public override void Undo()
        {
            _scenarioCommand.Scenario.Commands.Remove(_scenarioCommand);
        }

        public override void Redo()
        {
            _scenario.Commands.Add(_scenarioCommand);
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            return new AddScenarioCommandLink
            {
                _scenario = _scenario,
                _scenarioCommand = _scenarioCommand
            };
        }
    }

}
