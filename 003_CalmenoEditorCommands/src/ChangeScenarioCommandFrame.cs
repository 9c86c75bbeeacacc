/*
 * Moves a scenario command to new frame positions as an undoable step. The caller sets
 * ExecuteFrame and ToFrame, then calls Execute with the scenario command. Execute records the
 * command's current frames; Undo writes those back, and Redo applies the requested ones again. The
 * same three-way switch on the command type appears in Execute, ExecuteInternal and Undo, so a
 * type added to one must be added to all three.
 */
using Calmeno.Editor.ViewModel.ScenarioCommands;
namespace Calmeno.Editor.Commands
{
    public class ChangeScenarioCommandFrame : AvsProjectUndoableCommandBase
    {
        ScenarioCommand _scenarioCommand;
        uint _oldExecuteFrame;
        uint _oldToFrame;

        /// <summary>
        /// These are the target frames. They must be set before Execute, which applies them, and
        /// they are read again on every Redo.
        /// </summary>
        public uint ExecuteFrame { get; set; }
        public uint ToFrame { get; set; }



        protected override void SetLocalization()
        {
            Extender.HistoryText = Resources.LocalizedStrings.Scenario_ChangeCommandFrame;
        }
        public override void Execute(object parameter)
        {
            _scenarioCommand = (ScenarioCommand)parameter;
            // Only PlayFile, Pause and PlayCycle are handled; for any other type nothing is
            // recorded, changed or restored. Pause has no ToFrame, so _oldToFrame stays 0 for it
            // and is never used.
            switch (_scenarioCommand.Type)
            {
                case ScenarioCommandType.PlayFile:
                    var pf = (PlayFileCommand)_scenarioCommand;
                    _oldExecuteFrame = pf.ExecuteFrame;
                    _oldToFrame = pf.ToFrame;
                    break;
                case ScenarioCommandType.Pause:
                    PauseCommand pc = (PauseCommand)_scenarioCommand;
                    _oldExecuteFrame = pc.ExecuteFrame;
                    break;
                case ScenarioCommandType.PlayCycle:
                    var cf = (PlayCycleCommand)_scenarioCommand;
                    _oldExecuteFrame = cf.ExecuteFrame;
                    _oldToFrame = cf.ToFrame;

                    break;
            }
            base.Execute(parameter);
            ExecuteInternal();
        }
        /// <summary>
        /// Pause takes only ExecuteFrame, so a ToFrame set on this command is ignored for it.
        /// </summary>
        private void ExecuteInternal()
        {
            switch (_scenarioCommand.Type)
            {
                case ScenarioCommandType.PlayFile:
                    var pf = (PlayFileCommand)_scenarioCommand;
                    pf.ExecuteFrame = ExecuteFrame;
                    pf.ToFrame = ToFrame;
                    break;
                case ScenarioCommandType.Pause:
                    PauseCommand pc = (PauseCommand)_scenarioCommand;
                    pc.ExecuteFrame = ExecuteFrame;
                    break;
                case ScenarioCommandType.PlayCycle:
                    var cf = (PlayCycleCommand)_scenarioCommand;
                    cf.ExecuteFrame = ExecuteFrame;
                    cf.ToFrame = ToFrame;
                    break;
            }
        }


        public override void Undo()
        {
            switch (_scenarioCommand.Type)
            {
                case ScenarioCommandType.PlayFile:
                    var pf = (PlayFileCommand)_scenarioCommand;
                    pf.ExecuteFrame = _oldExecuteFrame;
                    pf.ToFrame = _oldToFrame;
                    break;
                case ScenarioCommandType.Pause:
                    PauseCommand pc = (PauseCommand)_scenarioCommand;
                    pc.ExecuteFrame = _oldExecuteFrame;
                    break;
                case ScenarioCommandType.PlayCycle:
                    var cf = (PlayCycleCommand)_scenarioCommand;
                    cf.ExecuteFrame = _oldExecuteFrame;
                    cf.ToFrame = _oldToFrame;
                    break;
            }
        }
        public override void Redo()
        {
            ExecuteInternal();
        }

        /// <summary>
        /// The copy keeps a reference to the same scenario command plus both the recorded and the
        /// requested frames, so undoing the copy acts on the original command.
        /// </summary>
        public override AvsProjectUndoableCommandBase Clone()
        {
            return new ChangeScenarioCommandFrame
            {
                _scenarioCommand = _scenarioCommand,
                _oldExecuteFrame = _oldExecuteFrame,
                _oldToFrame = _oldToFrame,
                ExecuteFrame = ExecuteFrame,
                ToFrame = ToFrame
            };
        }
    }
}
