/*
 * Scenario command of type PlayStop, shown with the name "Stop Play" and bound to the scenario
 * passed in.
 */
using System;

namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    public class PlayStopCommand : ScenarioCommand
    {
        public override string Name { get { return ("Stop Play"); } }
        public override ScenarioCommandType Type { get { return ScenarioCommandType.PlayStop; } }
        public PlayStopCommand(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
