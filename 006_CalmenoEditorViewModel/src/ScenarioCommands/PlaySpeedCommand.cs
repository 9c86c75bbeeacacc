/*
 * A scenario command with a fixed name and type that stores a target playback speed and raises a
 * change notification when that speed is set.
 */
using System;
using System.ComponentModel;

namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    public class PlaySpeedCommand : ScenarioCommand
    {
        private double _toSpeed;

        public override string Name
        {
            get { return "Play Speed"; }
        }

        public override ScenarioCommandType Type
        {
            get { return ScenarioCommandType.PlaySpeed; }
        }

        /// <summary>
        /// DefaultValue is only metadata for designers and serializers, and nothing here assigns
        /// it, so a new command starts at 0.0.
        /// </summary>
        [DefaultValue(1.0)]
        public double ToSpeed
        {
            get { return _toSpeed; }
            set
            {
                _toSpeed = value;
                OnPropertyChanged("ToSpeed");
            }
        }

        public PlaySpeedCommand(Scenario scenario) : base(scenario) { }
    }
}
