/*
 * Abstract base for commands attached to a scenario. Subclasses supply the name and type, while
 * the execution frame and video file can be set and raise property changes.
 */
using System;


namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    public abstract class ScenarioCommand : ModelBase
    {
        public abstract string Name { get; }
        public abstract ScenarioCommandType Type { get; }
        private uint _executeFrame;

        public uint ExecuteFrame
        {
            get { return _executeFrame; }
            set { _executeFrame = value; OnPropertyChanged("ExecuteFrame"); }
        }
        private VideoFile _videoFile;

        public VideoFile VideoFile
        {
            get { return _videoFile; }
            set { _videoFile = value; OnPropertyChanged("VideoFile"); }
        }
        private Scenario _scenario;

        public Scenario Scenario
        {
            get { return _scenario; }
            private set { _scenario = value; }
        }
        /// <summary>
        /// The owning scenario is set only here, because its setter is private; a null scenario is
        /// stored as given.
        /// </summary>
        public ScenarioCommand(Scenario scenario)
        {
            this.Scenario = scenario;
        }
    }
}
