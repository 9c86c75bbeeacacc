/*
 * A scenario command that carries only its Name and Type for going on from the command's point; it
 * adds no data to ScenarioCommand.
 */
namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    /// <summary>
    /// Продолжение воспроизведения с точки команды.
    /// </summary>
    public class GoFromPoinCommand : ScenarioCommand
    {
        public override string Name { get { return ("Go From Point"); } }
        public override ScenarioCommandType Type { get { return ScenarioCommandType.GoFromPoint; } }
        public GoFromPoinCommand(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
