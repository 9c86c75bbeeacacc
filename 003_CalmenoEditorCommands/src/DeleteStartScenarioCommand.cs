/*
 * Removes a scenario command from the project's start scenario as an undoable step, and clears the
 * selection if it pointed at the removed item. Undo inserts the item back at a stored index, and
 * Redo repeats the removal.
 */
using System;
using System.Collections.Generic;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
	public class DeleteStartScenarioCommand : AvsProjectUndoableCommandBase
	{
		private ScenarioCommand _scenarioCommand;
		private int _index;

		protected override void SetLocalization()
		{
			Extender.HistoryText = Resources.LocalizedStrings.Scenario_DeleteCommand;
		}

		public override void Execute( object parameter )
		{
			_scenarioCommand = (ScenarioCommand)parameter;
			// base.Execute runs while the item is still in StartScenario.Commands; the removal
			// happens only afterwards.
			base.Execute(parameter);
			ExecuteInternal();
		}

		private void ExecuteInternal()
		{
			AvsProject.StartScenario.Commands.Remove(_scenarioCommand);
			if (AvsProject.StartScenario.Commands.SelectedItem == _scenarioCommand)
			{
				AvsProject.StartScenario.Commands.SelectedItem = null;
			}
		}

		public override void Undo()
		{
			// _index is assigned only in Clone, from IndexOf at the moment Clone runs; on an
			// instance not produced by Clone it stays 0.
			AvsProject.StartScenario.Commands.Insert(_index, _scenarioCommand);
		}
		
		public override void Redo()
		{
			ExecuteInternal();
		}
		
		public override AvsProjectUndoableCommandBase Clone()
		{
			return new DeleteStartScenarioCommand()
			{
				_index = AvsProject.StartScenario.Commands.IndexOf( _scenarioCommand ),
				_scenarioCommand = _scenarioCommand
			};
		}

	}
}
