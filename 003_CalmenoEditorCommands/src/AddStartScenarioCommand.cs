/*
 * Adds a new command of the kind chosen by ScenarioCommandType to the project's start scenario,
 * selects it, and supports undo and redo. ScenarioCommandType must be set before Execute is
 * called. Execute treats its parameter as a frame number and builds a command aimed at the start
 * scenario's first file. ExecuteInternal then appends and selects that command. Redo repeats
 * ExecuteInternal, while Undo only removes the command.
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
    /// Команда "добавить команду в стартовый сценарий"
    /// </summary>
    public class AddStartScenarioCommand : AvsProjectUndoableCommandBase
    {
        private ScenarioCommand _scenarioCommand;
        private int _index;

        /// <summary>
        /// Тип команды сценария
        /// </summary>
        public ScenarioCommandType ScenarioCommandType { get; set; }


        protected override void SetLocalization()
        {
            Extender.HistoryText = LocalizedStrings.Scenario_AddCommand;
        }


        public override void Execute(object parameter)
        {
            // The parameter must be a boxed uint. A boxed int or long fails to unbox with
            // InvalidCastException, before any command is built.
            uint executeFrame = (uint)parameter;

            switch (ScenarioCommandType)
            {
                case ScenarioCommandType.PlayFile:
                    // Every new command targets the start scenario's first file, so PlayFile and
                    // PlayCycle play from executeFrame to that same frame.
                    PlayFileCommand playCommand = new PlayFileCommand(AvsProject.StartScenario);
                    playCommand.VideoFile = AvsProject.StartScenario.FirstFile;
                    playCommand.ToFile = AvsProject.StartScenario.FirstFile;
                    playCommand.ExecuteFrame = executeFrame;
                    playCommand.ToFrame = executeFrame;
                    _scenarioCommand = playCommand;
                    break;
                case ScenarioCommandType.Pause:
                    // A pause gets only a video file, a start frame and a starting Delay of 1000.
                    // It has no target file or target frame, unlike the two play cases.
                    PauseCommand pauseCommand = new PauseCommand(AvsProject.StartScenario);
                    pauseCommand.VideoFile = AvsProject.StartScenario.FirstFile;
                    pauseCommand.Delay = 1000;
                    pauseCommand.ExecuteFrame = executeFrame;
                    _scenarioCommand = pauseCommand;
                    break;
                case ScenarioCommandType.PlayCycle:
                    PlayCycleCommand cycle = new PlayCycleCommand(AvsProject.StartScenario);
                    cycle.VideoFile = AvsProject.StartScenario.FirstFile;
                    cycle.ToFile = AvsProject.StartScenario.FirstFile;
                    cycle.ExecuteFrame = executeFrame;
                    cycle.ToFrame = executeFrame;
                    _scenarioCommand = cycle;
                    break;
                default:
                    // Any other enum value throws here, before base.Execute runs, so the start
                    // scenario is left unchanged.
                    throw new NotImplementedException();
            }

            base.Execute(parameter);
            ExecuteInternal();
        }

        /// <summary>
        /// Shared by Execute and Redo. Each call appends to the end of the list, so a redo made
        /// after other edits can leave the command at a different index than the first time.
        /// </summary>
        private void ExecuteInternal()
        {
            AvsProject.StartScenario.Commands.Add(_scenarioCommand);

            AvsProject.StartScenario.Commands.SelectedItem = _scenarioCommand;
        }

        public override void Undo()
        {
            // Removes the command but does not change SelectedItem.
            AvsProject.StartScenario.Commands.Remove(_scenarioCommand);
        }

        public override void Redo()
        {
            ExecuteInternal();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            // The clone shares the same command instance and copies the chosen command type.
            return new AddStartScenarioCommand()
            {
                _index = AvsProject.StartScenario.Commands.IndexOf(this._scenarioCommand),
                _scenarioCommand = this._scenarioCommand,
                ScenarioCommandType = this.ScenarioCommandType
            };
        }
    }
}
