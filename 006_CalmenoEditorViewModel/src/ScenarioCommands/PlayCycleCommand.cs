namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    /// <summary>
    /// Цикл: playback goes back to frame ToFrame of ToFile.
    /// </summary>
    public class PlayCycleCommand : PlayCommandBase
    {
        public override string Name { get { return ("Play Cycle"); } }
        public override ScenarioCommandType Type { get { return ScenarioCommandType.PlayCycle; } }
        public PlayCycleCommand(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
