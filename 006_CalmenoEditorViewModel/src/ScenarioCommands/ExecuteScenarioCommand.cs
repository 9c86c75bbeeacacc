/*
 * A scenario command that starts another scenario, the one held in ToScenario; Name and Type
 * identify the command, and each set of ToScenario raises a change notification so bound views
 * follow it.
 */
namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    /// <summary>
    /// Запуск другого сценария.
    /// </summary>
    public class ExecuteScenarioCommand : ScenarioCommand
    {
        public override string Name { get { return ("Execute Scenario"); } }
        public override ScenarioCommandType Type { get { return ScenarioCommandType.ExecScenario; } }
        private Scenario _toScenario;

        /// <summary>
        /// Сценарий, который запускается.
        /// </summary>
        public Scenario ToScenario
        {
            get { return _toScenario; }
            set { _toScenario = value; OnPropertyChanged("ToScenario"); }
        }

        /// <summary>
        /// The owning scenario goes to the base; ToScenario stays null until something sets it.
        /// </summary>
        public ExecuteScenarioCommand(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
