using System;
using System.Collections.Generic;
using System.Linq;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.ViewModel
{
    public static class AutoCreateScenarioCommand
    {
        public static void UpdateCommandsInAllAutomaticScenarios()
        {
            List<ScenarioCommand> listComd = SortCommandScenario(
                AvsProject.CurrentProject.StartScenario);
            // Every scenario is passed, and UpdateCommands leaves alone those whose Description is
            // not "Automatic".
            foreach (var scenario in AvsProject.CurrentProject.Scenarios)
            {
                UpdateCommands(scenario, listComd);
            }

            GC.Collect();
        }

        public static void UpdateCommandsInAutomaticScenario(Scenario updateAutomaticScenario)
        {
            List<ScenarioCommand> listComd = SortCommandScenario(AvsProject.CurrentProject.StartScenario);
            UpdateCommands(updateAutomaticScenario, listComd);
        }

        public static List<ScenarioCommand> SortCommandScenario(Scenario scenario)
        {
            // OrderBy is a stable sort, so commands on the same ExecuteFrame keep their order from
            // the start scenario.
            return scenario.Commands.OrderBy((cmd) => cmd.ExecuteFrame).ToList();
        }
    
        static void UpdateCommands( Scenario updateAutomaticScenario, List<ScenarioCommand> listComd )
        {
            List<ScenarioCommand> buffCmd;
            // Only scenarios with this exact description are rebuilt; the comparison is
            // case-sensitive.
            if (updateAutomaticScenario.Description == "Automatic")
            {
                
                uint startVideoFrame = updateAutomaticScenario.FirstFrame;
                buffCmd = new List<ScenarioCommand>();
                // Walks the sorted start-scenario commands, building a chain of commands that
                // starts after FirstFrame. Each step jumps to the frame where the picked command
                // ends, and the loop stops when nothing lies further ahead.
                while (GetNextFrameCommands(ref startVideoFrame, listComd, buffCmd)){}

                // The old commands are dropped before the copies are added, so the scenario is
                // empty if a cast in the loop throws.
                updateAutomaticScenario.Commands.Clear();

                for (int i = 0; i < buffCmd.Count; i++)
                {
                    // Each command is copied as a new command owned by this scenario, with only
                    // the listed fields carried over. Types not listed in the switch are skipped.
                    switch (buffCmd[i].Type)
                    {
                        case ScenarioCommandType.PlayFile:
                            var PlayCommand = new PlayFileCommand(updateAutomaticScenario);
                            PlayCommand.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            PlayCommand.VideoFile = buffCmd[i].VideoFile;
                            PlayCommand.ToFrame = ((PlayFileCommand)buffCmd[i]).ToFrame;
                            PlayCommand.ToFile = ((PlayFileCommand)buffCmd[i]).ToFile;
                            updateAutomaticScenario.Commands.Add(PlayCommand);
                            break;
                        case ScenarioCommandType.Pause:
                            var PauseCommand = new PauseCommand(updateAutomaticScenario);
                            PauseCommand.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            PauseCommand.VideoFile = buffCmd[i].VideoFile;
                            PauseCommand.Delay = ((PauseCommand)buffCmd[i]).Delay;
                            updateAutomaticScenario.Commands.Add(PauseCommand);
                            break;
                        case ScenarioCommandType.ExecScenario:
                            var ExecCommand = new ExecuteScenarioCommand(updateAutomaticScenario);
                            ExecCommand.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            ExecCommand.VideoFile = buffCmd[i].VideoFile;
                            ExecCommand.ToScenario = ((ExecuteScenarioCommand)buffCmd[i]).ToScenario;
                            updateAutomaticScenario.Commands.Add(ExecCommand);
                            break; ;
                        case ScenarioCommandType.PlaySpeed:
                            var PlaySpeedCommand = new PlaySpeedCommand(updateAutomaticScenario);
                            PlaySpeedCommand.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            PlaySpeedCommand.VideoFile = buffCmd[i].VideoFile;
                            PlaySpeedCommand.ToSpeed = ((PlaySpeedCommand)buffCmd[i]).ToSpeed;
                            updateAutomaticScenario.Commands.Add(PlaySpeedCommand);
                            break;
                        case ScenarioCommandType.SoundOff:
                            var soundOff = new SoundOffCommand(updateAutomaticScenario);
                            soundOff.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            soundOff.VideoFile = buffCmd[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(soundOff);
                            break;
                        case ScenarioCommandType.SoundOn:
                            var soundOn = new SoundOnCommand(updateAutomaticScenario);
                            soundOn.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            soundOn.VideoFile = buffCmd[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(soundOn);
                            break;
                        case ScenarioCommandType.PlayStop:
                            var playStop = new PlayStopCommand(updateAutomaticScenario);
                            playStop.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            playStop.VideoFile = buffCmd[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(playStop);
                            break;
                        case ScenarioCommandType.GoFromPoint:
                            var goFromPoin = new GoFromPoinCommand(updateAutomaticScenario);
                            goFromPoin.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            goFromPoin.VideoFile = buffCmd[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(goFromPoin);
                            break;
                        case ScenarioCommandType.PlayCycle:
                            var PlayCycleCommand = new PlayCycleCommand(updateAutomaticScenario);
                            PlayCycleCommand.ExecuteFrame = buffCmd[i].ExecuteFrame;
                            PlayCycleCommand.VideoFile = buffCmd[i].VideoFile;
                            PlayCycleCommand.ToFrame = ((PlayCycleCommand)buffCmd[i]).ToFrame;
                            PlayCycleCommand.ToFile = ((PlayCycleCommand)buffCmd[i]).ToFile;
                            updateAutomaticScenario.Commands.Add(PlayCycleCommand);
                            break;
                    }
                }

                buffCmd = null;
            }
        }

        static bool GetNextFrameCommands(
            ref uint currentFrame, List<ScenarioCommand> listComd, List<ScenarioCommand> buffCmd)
        {
            for (int i = 0; i < listComd.Count; i++)
            {
                
                // The list is sorted, so the first command strictly after currentFrame is the next
                // one in time; commands on currentFrame itself are skipped.
                if (listComd[i].ExecuteFrame > currentFrame)
                {
                    for (int j = 0; j < buffCmd.Count; j++)
                    {
                        // Picking a command whose frame was already picked means the chain has
                        // come back to a visited point, so the walk ends to avoid an endless loop.
                        if (buffCmd[j].ExecuteFrame == listComd[i].ExecuteFrame)
                        {
                            return false;
                        }
                    }

                    switch (listComd[i].Type)
                    {
                        case ScenarioCommandType.PlayFile:
                            // Play commands jump to their ToFrame, which may lie before their
                            // ExecuteFrame; the check above is what ends such backward chains.
                            currentFrame = ((PlayFileCommand)listComd[i]).ToFrame;
                            buffCmd.Add(listComd[i]);
                            return true;
                        case ScenarioCommandType.PlayCycle:
                            currentFrame = ((PlayCycleCommand)listComd[i]).ToFrame;
                            buffCmd.Add(listComd[i]);
                            return true;
                        default:
                            // Other commands move the walk only to their own frame.
                            currentFrame = listComd[i].ExecuteFrame;
                            buffCmd.Add(listComd[i]);
                            return true;
                    }
                    
                }
            }
            return false;
        }
    }
}
