/*
 * Checks that SortCommandScenario orders a scenario's commands by ExecuteFrame while each command
 * keeps its Type. Also checks that an object created with a smaller explicit ID, after one with a
 * large ID, does not lower the next automatic ID for Scenario or VideoFile.
 */
using System.Linq;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Xunit;

namespace Calmeno.Tests.ViewModel
{
    public class ScenarioCommandsTests
    {
        [Fact]
        public void CommandsSortByFrameAndKeepTheirType()
        {
            var scenario = new Scenario();
            scenario.Commands.Add(new PlayCycleCommand(scenario) { ExecuteFrame = 60 });
            scenario.Commands.Add(new PauseCommand(scenario) { ExecuteFrame = 40 });
            // Pause and SoundOff share frame 40, and the expected result keeps them in the order
            // they were added.
            scenario.Commands.Add(new SoundOffCommand(scenario) { ExecuteFrame = 40 });
            scenario.Commands.Add(new PlayFileCommand(scenario) { ExecuteFrame = 20 });
            scenario.Commands.Add(new ExecuteScenarioCommand(scenario) { ExecuteFrame = 70 });

            var sorted = AutoCreateScenarioCommand.SortCommandScenario(scenario);

            // The Type strings differ from the class names, for example ExecuteScenarioCommand
            // reports "ExecScenario".
            Assert.Equal(new[] { "PlayFile:20", "Pause:40", "SoundOff:40", "PlayCycle:60", "ExecScenario:70" },
                         sorted.Select(c => c.Type + ":" + c.ExecuteFrame).ToArray());
        }

        [Fact]
        public void IdsLoadedOutOfOrderDoNotMoveTheCountersBack()
        {
            var scenario = new Scenario(1000000);
            // The explicit ID of 3 comes after 1000000, as when items are loaded out of order, and
            // the next automatic ID must still be above 1000000.
            new Scenario(3);
            Assert.True(new Scenario().ID > scenario.ID);

            var video = new VideoFile(1000000);
            new VideoFile(3);
            Assert.True(new VideoFile().ID > video.ID);
        }
    }
}
