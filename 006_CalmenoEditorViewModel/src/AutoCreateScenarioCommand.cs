/*
 * Rebuilds the command list of each scenario whose Description is "Automatic" from the start
 * scenario's commands. The start scenario's commands are sorted by ExecuteFrame, and
 * GetNextFrameCommands is then called repeatedly from the target scenario's FirstFrame. Each call
 * adds the next command in time to a chain and jumps the frame to where that command leads.
 * UpdateCommands then clears the target's commands and adds a fresh copy of each chained command,
 * created with the target scenario as its owner. The result depends only on the start scenario's
 * commands and the target's FirstFrame.
 */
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
            // The list is sorted once and shared by every scenario, since building a chain only
            // reads it.
            List<ScenarioCommand> sortedCommands = SortCommandScenario(
                AvsProject.CurrentProject.StartScenario);
            foreach (var scenario in AvsProject.CurrentProject.Scenarios)
            {
                // Scenarios not described as "Automatic" are left as they are, so the start
                // scenario itself is rewritten only if it is marked automatic.
                UpdateCommands(scenario, sortedCommands);
            }

            GC.Collect();
        }

        public static void UpdateCommandsInAutomaticScenario(Scenario updateAutomaticScenario)
        {
            List<ScenarioCommand> sortedCommands = SortCommandScenario(AvsProject.CurrentProject.StartScenario);
            UpdateCommands(updateAutomaticScenario, sortedCommands);
        }

        public static List<ScenarioCommand> SortCommandScenario(Scenario scenario)
        {
            // OrderBy is stable, so commands that share an ExecuteFrame keep their original order.
            // ToList returns a separate list, so clearing a scenario's Commands later does not
            // empty it, even when that scenario is the start scenario.
            return scenario.Commands.OrderBy((cmd) => cmd.ExecuteFrame).ToList();
        }
    
        static void UpdateCommands( Scenario updateAutomaticScenario, List<ScenarioCommand> sortedCommands )
        {
            List<ScenarioCommand> chain;
            if (updateAutomaticScenario.Description == "Automatic")
            {
                
                uint startVideoFrame = updateAutomaticScenario.FirstFrame;
                chain = new List<ScenarioCommand>();
                // Example: FirstFrame 0 with sorted commands Pause at 10, PlayFile at 20 with
                // ToFrame 5, and SoundOff at 30. The first call adds Pause and sets the frame to
                // 10. The second adds PlayFile and sets the frame to 5. The third finds Pause at
                // 10 again, which is already chained, and stops, so SoundOff is never reached.
                while (GetNextFrameCommands(ref startVideoFrame, sortedCommands, chain)){}

                // Existing commands are dropped entirely, so the scenario ends up holding only
                // copies of the chained commands.
                updateAutomaticScenario.Commands.Clear();

                for (int i = 0; i < chain.Count; i++)
                {
                    // Each case casts the source command to the class that matches its Type, so a
                    // command whose Type disagrees with its class throws InvalidCastException. A
                    // Type not listed here is left out of the rebuilt list.
                    switch (chain[i].Type)
                    {
                        case ScenarioCommandType.PlayFile:
                            // A new object is built instead of adding the source command, so the
                            // copy belongs to this scenario and the start scenario's command
                            // objects are not changed.
                            var PlayCommand = new PlayFileCommand(updateAutomaticScenario);
                            PlayCommand.ExecuteFrame = chain[i].ExecuteFrame;
                            PlayCommand.VideoFile = chain[i].VideoFile;
                            PlayCommand.ToFrame = ((PlayFileCommand)chain[i]).ToFrame;
                            PlayCommand.ToFile = ((PlayFileCommand)chain[i]).ToFile;
                            updateAutomaticScenario.Commands.Add(PlayCommand);
                            break;
                        case ScenarioCommandType.Pause:
                            var PauseCommand = new PauseCommand(updateAutomaticScenario);
                            PauseCommand.ExecuteFrame = chain[i].ExecuteFrame;
                            PauseCommand.VideoFile = chain[i].VideoFile;
                            PauseCommand.Delay = ((PauseCommand)chain[i]).Delay;
                            updateAutomaticScenario.Commands.Add(PauseCommand);
                            break;
                        case ScenarioCommandType.ExecScenario:
                            var ExecCommand = new ExecuteScenarioCommand(updateAutomaticScenario);
                            ExecCommand.ExecuteFrame = chain[i].ExecuteFrame;
                            ExecCommand.VideoFile = chain[i].VideoFile;
                            ExecCommand.ToScenario = ((ExecuteScenarioCommand)chain[i]).ToScenario;
                            updateAutomaticScenario.Commands.Add(ExecCommand);
                            break; ;
                        case ScenarioCommandType.PlaySpeed:
                            var PlaySpeedCommand = new PlaySpeedCommand(updateAutomaticScenario);
                            PlaySpeedCommand.ExecuteFrame = chain[i].ExecuteFrame;
                            PlaySpeedCommand.VideoFile = chain[i].VideoFile;
                            PlaySpeedCommand.ToSpeed = ((PlaySpeedCommand)chain[i]).ToSpeed;
                            updateAutomaticScenario.Commands.Add(PlaySpeedCommand);
                            break;
                        case ScenarioCommandType.SoundOff:
                            var soundOff = new SoundOffCommand(updateAutomaticScenario);
                            soundOff.ExecuteFrame = chain[i].ExecuteFrame;
                            soundOff.VideoFile = chain[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(soundOff);
                            break;
                        case ScenarioCommandType.SoundOn:
                            var soundOn = new SoundOnCommand(updateAutomaticScenario);
                            soundOn.ExecuteFrame = chain[i].ExecuteFrame;
                            soundOn.VideoFile = chain[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(soundOn);
                            break;
                        case ScenarioCommandType.PlayStop:
                            var playStop = new PlayStopCommand(updateAutomaticScenario);
                            playStop.ExecuteFrame = chain[i].ExecuteFrame;
                            playStop.VideoFile = chain[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(playStop);
                            break;
                        case ScenarioCommandType.GoFromPoint:
                            var goFromPoin = new GoFromPoinCommand(updateAutomaticScenario);
                            goFromPoin.ExecuteFrame = chain[i].ExecuteFrame;
                            goFromPoin.VideoFile = chain[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(goFromPoin);
                            break;
                        case ScenarioCommandType.PlayCycle:
                            var PlayCycleCommand = new PlayCycleCommand(updateAutomaticScenario);
                            PlayCycleCommand.ExecuteFrame = chain[i].ExecuteFrame;
                            PlayCycleCommand.VideoFile = chain[i].VideoFile;
                            PlayCycleCommand.ToFrame = ((PlayCycleCommand)chain[i]).ToFrame;
                            PlayCycleCommand.ToFile = ((PlayCycleCommand)chain[i]).ToFile;
                            updateAutomaticScenario.Commands.Add(PlayCycleCommand);
                            break;
                    }
                }

                chain = null;
            }
        }

        /// <summary>
        /// Adds at most one command per call and moves currentFrame to where that command leads. It
        /// returns false to end the walk.
        /// </summary>
        static bool GetNextFrameCommands(
            ref uint currentFrame, List<ScenarioCommand> sortedCommands, List<ScenarioCommand> chain)
        {
            for (int i = 0; i < sortedCommands.Count; i++)
            {
                
                // Because the list is sorted, the first command after currentFrame is the next one
                // in time.
                if (sortedCommands[i].ExecuteFrame > currentFrame)
                {
                    for (int j = 0; j < chain.Count; j++)
                    {
                        // Matching on ExecuteFrame ends the walk once a jump leads back to a frame
                        // that is already chained. Without this, a PlayFile whose ToFrame lies
                        // before a chained command would revisit it forever.
                        if (chain[j].ExecuteFrame == sortedCommands[i].ExecuteFrame)
                        {
                            return false;
                        }
                    }

                    switch (sortedCommands[i].Type)
                    {
                        case ScenarioCommandType.PlayFile:
                            // PlayFile and PlayCycle continue from their ToFrame, which may lie
                            // before or after their ExecuteFrame. All other commands continue from
                            // their own frame, so the next search skips any other command at that
                            // same frame.
                            currentFrame = ((PlayFileCommand)sortedCommands[i]).ToFrame;
                            chain.Add(sortedCommands[i]);
                            return true;
                        case ScenarioCommandType.PlayCycle:
                            currentFrame = ((PlayCycleCommand)sortedCommands[i]).ToFrame;
                            chain.Add(sortedCommands[i]);
                            return true;
                        default:
                            currentFrame = sortedCommands[i].ExecuteFrame;
                            chain.Add(sortedCommands[i]);
                            return true;
                    }
                    
                }
            }
            // No command lies after currentFrame, so the chain is complete.
            return false;
        }
    }
}
