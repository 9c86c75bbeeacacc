/*
 * A scenario step that holds playback for Delay milliseconds, bound to the scenario passed to its
 * constructor, with a fixed name and command type.
 */
namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    /// <summary>
    /// Пауза воспроизведения на Delay миллисекунд.
    /// </summary>
    public class PauseCommand : ScenarioCommand
    {
        public override string Name { get { return ("Pause"); } }
        public override ScenarioCommandType Type { get { return ScenarioCommandType.Pause; } }
        private uint _delay;

        /// <summary>
        /// Длительность паузы в миллисекундах.
        /// </summary>
        public uint Delay
        {
            get { return _delay; }
            // Raises the change notification on every set, even when the value stays the same.
            set { _delay = value; OnPropertyChanged("Delay"); }
        }

        public PauseCommand(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
