/*
 * A scenario command with no data of its own that turns the sound off;
 * ScenarioCommandType.SoundOff tells it apart from SoundOnCommand.
 */
namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    /// <summary>
    /// Выключает звук.
    /// </summary>
    public class SoundOffCommand : ScenarioCommand
    {
        public override string Name { get { return ("Sound Off"); } }
        public override ScenarioCommandType Type { get { return ScenarioCommandType.SoundOff; } }
        public SoundOffCommand(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
