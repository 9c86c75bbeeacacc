using Calmeno.Markup;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Разметка, действующая CountVideoFrames кадров начиная с StartVideoFrame.
    /// </summary>
    public class Frame : ModelBase
    {
        private ulong _startVideoFrame;

        private uint _countVideoFrames = 1;

        private ObjectMapList _objectMapList;

        public Frame()
        {
            _objectMapList = new ObjectMapList();
        }

        /// <summary>
        /// Copies the frame with its own copy of the markup, so editing the copy leaves the source
        /// as it was.
        /// </summary>
        public Frame(Frame frame)
        {
            _startVideoFrame = frame.StartVideoFrame;
            _countVideoFrames = frame.CountVideoFrames;
            _objectMapList = new ObjectMapList(frame.ObjectMapList);
        }

        /// <summary>
        /// Первый кадр видео, к которому относится разметка.
        /// </summary>
        public ulong StartVideoFrame
        {
            get { return _startVideoFrame; }
            set
            {
                _startVideoFrame = value;
                OnPropertyChanged("StartVideoFrame");
            }
        }

        /// <summary>
        /// Количество кадров видео с этой разметкой.
        /// </summary>
        public uint CountVideoFrames
        {
            get { return _countVideoFrames; }
            set
            {
                _countVideoFrames = value;
                OnPropertyChanged("CountVideoFrames");
            }
        }

        /// <summary>
        /// Карты объектов и маркеры кадра.
        /// </summary>
        public ObjectMapList ObjectMapList
        {
            get { return _objectMapList; }
            set
            {
                _objectMapList = value;
                OnPropertyChanged("ObjectMapList");
            }
        }
    }
}
