/*
 * Appends a new PlayFileCommand, built for the Scenario passed to Execute, to that scenario's
 * command list, and supports undo and redo. Execute must run first because it sets both fields
 * that Undo, Redo and Clone read. Redo appends at the end of the list rather than at a remembered
 * position.
 */
using System.Collections.Generic;
using Calmeno.Editor.Commands.Resources;
using Calmeno.Log;
using Calmeno.Utilities;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.Commands
{
    /// <summary>
    /// Команда "добавить Play File"
    /// </summary>
    public class AddScenarioCommand : AvsProjectUndoableCommandBase
    {
        private Scenario _scenario;
        private ScenarioCommand _scenarioCommand;

        public override void Execute(object parameter)
        {
            // The parameter must be a Scenario. Any other type throws InvalidCastException before
            // anything is created or added.
            _scenario = (Scenario)parameter;
            _scenarioCommand = new PlayFileCommand(_scenario);
            base.Execute(parameter);
            _scenario.Commands.Add(_scenarioCommand);
        }

        public override void Undo()
        {
            // Removes through the command's own Scenario property, while Redo adds through the
            // stored _scenario.
            _scenarioCommand.Scenario.Commands.Remove(_scenarioCommand);
        }

        public override void Redo()
        {
            _scenario.Commands.Add(_scenarioCommand);
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            return new AddScenarioCommand()
            {
                _scenario = this._scenario,
                _scenarioCommand = this._scenarioCommand,
            };
        }
    }
}
