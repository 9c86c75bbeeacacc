/*
 * Pairs a scenario command with three unsigned 32-bit ids: source video, target video and target
 * scenario.
 */
using System;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.IO
{
    public struct IdBufferInCommands
    {
        public UInt32 fromVideoFile;
        public UInt32 toVideoFile;
        public UInt32 toScenario;
        public ScenarioCommand scenarioCommand;
    }
}
