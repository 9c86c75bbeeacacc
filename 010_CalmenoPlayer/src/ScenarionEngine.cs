/*
 * Runs the current Avs's start-scenario commands against playback time. It keeps the earliest
 * command at or after the current position. A timer tick fires that command once playback moves
 * past its frame. The state shared between ticks is the current and previous command and the
 * position at the last tick. The command is searched again when the Avs changes, after a command
 * runs, when playback moves backwards, and once after a search finds nothing. Reset must be called
 * before starting an Avs.
 */
using System;
using System.Linq;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Player
{
    class ScenarionEngine
    {
        private ScenarioCommand _prevCommand, _currentCommand;
        private InteractivePlayer _player;
        private TimeSpan _prevTickTime;

        public ScenarionEngine(InteractivePlayer player)
        {
            _player = player;
            _player.CurrentAvsChanged += new EventHandler(Player_CurrentAvsChanged);
        }

        private void Player_CurrentAvsChanged(object sender, EventArgs e)
        {
            FindCurrentCommand();
        }

        public void ProcessTimerTick()
        {
            // An unchanged position, for example while paused, is ignored so the last-tick
            // position is not refreshed.
            if (_player.Position == _prevTickTime)
                return;

            if (_player.CurrentAvs.StartScenario.Commands.Count > 0)
            {
                // A last-tick time greater than the current position means a backward seek, or the
                // MaxValue set by Reset. Either way the search restarts from the current position.
                if ((_prevCommand != _currentCommand && _currentCommand == null) || _prevTickTime > _player.Position)
                {
                    FindCurrentCommand();
                }

                TryExecuteCurrentCommand();
            }

            _prevTickTime = _player.Position;
        }

        private void TryExecuteCurrentCommand()
        {
            if (_currentCommand == null)
                return;

            TimeSpan commandExecutePosition = _player.ConvertToPosition(_currentCommand.ExecuteFrame);
            // The window is inclusive at both ends. With the previous tick at 1.00 s, a command at
            // 1.02 s and the position now at 1.04 s, the command runs.
            if (_prevTickTime <= commandExecutePosition && commandExecutePosition <= _player.Position)
            {
                ExecuteCommand(_currentCommand);
                // Executing may move Position, so the next command is looked up from wherever
                // playback is now.
                FindCurrentCommand();
            }
        }

        private void FindCurrentCommand()
        {
            _prevCommand = _currentCommand;
            _currentCommand = null;

            // Only commands whose frame maps to a position at or after the current one are
            // candidates.
            var commands = _player.CurrentAvs.StartScenario.Commands
                .Where(com => _player.ConvertToPosition(com.ExecuteFrame) >= _player.Position)
                .ToList();

            if (commands.Count > 0)
                _currentCommand = commands.FirstOrDefault(c => c.ExecuteFrame == commands.Min(cc => cc.ExecuteFrame));
        }

        private void ExecuteCommand(ScenarioCommand scenarioCommand)
        {
            switch (scenarioCommand.Type)
            {
                case ScenarioCommandType.PlayFile:
                    var playFileCommand = (PlayFileCommand)scenarioCommand;
                    // PlayFile and PlayCycle both jump playback to their ToFrame.
                    _player.Position = _player.ConvertToPosition(playFileCommand.ToFrame);
                    break;
                case ScenarioCommandType.Pause:
                case ScenarioCommandType.PlayStop:
                    _player.Pause();
                    break;
                case ScenarioCommandType.PlayCycle:
                    var playCycleCommand = (PlayCycleCommand)scenarioCommand;
                    _player.Position = _player.ConvertToPosition(playCycleCommand.ToFrame);
                    break;

                default:
                    // Any command type not listed above throws.
                    throw new NotImplementedException("Текущая реализация плеера не поддерживает данный тип команды сценария.");
            }
        }

        internal void Reset()
        {
            _prevCommand = _currentCommand = null;
            // Сбрасываем в бесконечность чтобы начать текущую Avs
            // и запустить команды на таймкоде 0
            _prevTickTime = TimeSpan.MaxValue;
        }
    }
}
