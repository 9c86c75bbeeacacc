/*
 * Appends a new PlayCycleCommand, built for the Scenario passed to Execute, to that scenario's
 * command list, and supports undo and redo. Execute must run first because it fills the two fields
 * that Undo, Redo and Clone use. Redo puts the command back at the end of the list, not at a saved
 * index.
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
    /// Команда "добавить цикл"
    /// </summary>
    public class AddScenarioCommandCycle : AvsProjectUndoableCommandBase
    {
        private Scenario _scenario;
        private ScenarioCommand _scenarioCommand;

        public override void Execute(object parameter)
        {
            // A parameter that is not a Scenario throws InvalidCastException here, before the
            // cycle command is built.
            _scenario = (Scenario)parameter;
            _scenarioCommand = new PlayCycleCommand(_scenario);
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
            // The clone shares the same scenario and command instances instead of building new
            // ones.
            return new AddScenarioCommandCycle()
            {
                _scenario = this._scenario,
                _scenarioCommand = this._scenarioCommand,
            };
        }
    }
}
