/*
 * A play command that jumps to frame ToFrame of ToFile, both inherited from PlayCommandBase; only
 * its Name and Type set it apart from PlayCycleCommand.
 */
namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    /// <summary>
    /// Переход к кадру ToFrame видеофайла ToFile.
    /// </summary>
    public class PlayFileCommand : PlayCommandBase
    {
        public override string Name { get { return ("Play File"); } }
        public override ScenarioCommandType Type { get { return ScenarioCommandType.PlayFile; } }
        public PlayFileCommand(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
