namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
    /// <summary>
    /// Команда, которая переходит к кадру ToFrame видеофайла ToFile.
    /// </summary>
    public abstract class PlayCommandBase : ScenarioCommand
    {
        private VideoFile _toFile;

        /// <summary>
        /// Видеофайл, который начинает играть.
        /// </summary>
        public VideoFile ToFile
        {
            get { return _toFile; }
            set { _toFile = value; OnPropertyChanged("ToFile"); }
        }

        private uint _toFrame;

        /// <summary>
        /// Кадр, с которого он играет.
        /// </summary>
        public uint ToFrame
        {
            get { return _toFrame; }
            set { _toFrame = value; OnPropertyChanged("ToFrame"); }
        }

        protected PlayCommandBase(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
