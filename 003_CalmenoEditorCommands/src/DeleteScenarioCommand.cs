/*
 * Removes one command from its scenario's command list and remembers its position, so Undo can
 * insert it back where it was. Execute must run first because it sets the command and the index
 * that every other method uses. Redo removes the same instance again.
 */
using System;
using System.Collections.Generic;
using Calmeno.Editor.Commands.Resources;
using Calmeno.Log;
using Calmeno.Utilities;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.Commands
{
    /// <summary>
    /// Команда "удалить команду сценария"
    /// </summary>
    public class DeleteScenarioCommand : AvsProjectUndoableCommandBase
    {
        private ScenarioCommand _scenarioCommand;
        private int _index;

        public override void Execute(object parameter)
        {
            // The parameter must be a ScenarioCommand. Any other type throws InvalidCastException
            // before the list is touched.
            _scenarioCommand = (ScenarioCommand)parameter;
            // The index is taken before removal. Deleting B from [A, B, C] stores 1, and Undo
            // inserts B at 1 to restore [A, B, C].
            _index = _scenarioCommand.Scenario.Commands.IndexOf(_scenarioCommand);
            base.Execute(parameter);
            ExecuteInternal();
        }


        private void ExecuteInternal()
        {
            _scenarioCommand.Scenario.Commands.Remove(_scenarioCommand);
        }

        public override void Undo()
        {
            _scenarioCommand.Scenario.Commands.Insert(_index, _scenarioCommand);
        }

        public override void Redo()
        {
            ExecuteInternal();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            return new DeleteScenarioCommand()
            {
                _scenarioCommand = this._scenarioCommand,
                _index = this._index
            };
        }
    }
}
