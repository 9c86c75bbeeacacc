/*
 * A scenario command with no data of its own that turns the sound on; ScenarioCommandType.SoundOn
 * tells it apart from SoundOffCommand.
 */
namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    /// <summary>
    /// Включает звук.
    /// </summary>
    public class SoundOnCommand : ScenarioCommand
    {
        public override string Name { get { return ("Sound On"); } }
        public override ScenarioCommandType Type { get { return ScenarioCommandType.SoundOn; } }
        public SoundOnCommand(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
