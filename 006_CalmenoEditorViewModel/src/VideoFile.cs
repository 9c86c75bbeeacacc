using System;
using System.Linq;
using System.Collections.Specialized;


namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Модель видеофайла с разметкой.
    /// </summary>
    public class VideoFile : ModelBase, INamedEntity
    {
        #region Properties

        private static volatile uint _idGenerator = 1;
        private static object _locker = new object();

        private string _description;

        private Uri _uri;

        private string _videoName;

        private double _frameRate;

        private uint _videoWidth;

        private uint _videoHeight;

        private int _cellSize = 4;

        private uint _id;

        ulong _durationFrames;
        TimeSpan? _duration;

        /// <summary>
        /// Длительность видео в фреймах.
        /// </summary>
        public ulong DurationFrames
        {
            get
            {
                return _durationFrames;
            }

            set
            {
                _durationFrames = value;
                OnPropertyChanged("DurationFrames");
            }
        }

        /// <summary>
        /// Длительность видео.
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                return _duration;
            }

            set
            {
                // A null duration is ignored, so the last non-null duration is kept.
                if (value == null)
                    return;
                if (value.HasValue)
                {
                    _duration = value;
                    OnPropertyChanged("Duration");
                    // Frame count is truncated toward zero, for example 10.5 s at 25 fps gives 262
                    // frames. It uses the FrameRate current at this moment, so setting Duration
                    // before FrameRate counts frames at the old rate.
                    DurationFrames = (ulong)(value.Value.TotalSeconds * FrameRate);
                }
            }
        }

        /// <summary>
        /// Номер видеофайла, как параметр ScenarioFile
        /// </summary>
        public uint ID => _id;

        /// <summary>
        /// Имя видеофайла.
        /// </summary>
        public string VideoName
        {
            get { return _videoName; }
            set
            {
                _videoName = value;
                OnPropertyChanged("VideoName");
            }
        }

        // Description:
        //   Gets or sets a uniform resource identifier (URI).
        //
        // Returns:
        //   A System.Uri.

        /// <summary>
        /// Файл видеопотока
        /// </summary>
        public Uri Uri
        {
            get { return _uri; }
            set
            {
                _uri = value;
                OnPropertyChanged("Uri");
                VideoName = value != null ? System.IO.Path.GetFileName(value.OriginalString) : null;
            }
        }

        /// <summary>
        /// Частота кадров видеофайла (в секунду).
        /// </summary>
        public double FrameRate
        {
            get { return _frameRate; }
            set
            {
                _frameRate = value;
                OnPropertyChanged("FrameRate");
            }
        }

        /// <summary>
        /// Количество ячеек OX
        /// </summary>
        public uint GridSizeX => (uint)(_videoWidth / CellSize);
        

        /// <summary>
        /// Количество ячеек OY
        /// </summary>
        public uint GridSizeY => (uint)(_videoHeight / CellSize);

        /// <summary>
        /// Высота видеофайла.
        /// </summary>
        public uint VideoHeight
        {
            get { return _videoHeight; }
            set
            {
                _videoHeight = value;
                // Also writes the shared static copy, so the last VideoFile whose size was set
                // defines VideoFileParameters for everyone.
                VideoFileParameters.VideoHeight = value;
                OnPropertyChanged("VideoHeight");
                OnPropertyChanged("GridSizeY");
            }
        }

        /// <summary>
        /// Ширина видеофайла.
        /// </summary>
        public uint VideoWidth
        {
            get { return _videoWidth; }
            set
            {
                _videoWidth = value;
                VideoFileParameters.VideoWidth = value;
                OnPropertyChanged("VideoWidth");
                OnPropertyChanged("GridSizeX");
            }
        }

     
        /// <summary>
        /// Размер ячейки.
        /// </summary>
        public int CellSize
        {
            get { return _cellSize; }
            set
            {
                _cellSize = value;
                OnPropertyChanged("CellSize");
                OnPropertyChanged("GridSizeY");
                OnPropertyChanged("GridSizeX");
            }
        }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        VideoState _currentState;

        /// <summary>
        /// Получает состояние видеофайла
        /// </summary>
        public VideoState CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                OnPropertyChanged("CurrentState");
            }
        }


        uint _currentVideoFrame;

        /// <summary>
        /// Текущий кадр видеофайла
        /// </summary>
        public uint CurrentVideoFrame
        {
            get { return _currentVideoFrame; }
            set
            {
                _currentVideoFrame = value;
                // When DurationFrames is 0, DurationFrames - 1 wraps to ulong.MaxValue, so no
                // clamp happens. When clamping, the ulong is cast to uint, so durations above
                // uint.MaxValue frames are truncated.
                if (_currentVideoFrame > DurationFrames - 1)
                {
                    _currentVideoFrame = (uint)DurationFrames - 1;
                }

                OnPropertyChanged("CurrentVideoFrame");

                // Runs after the notification, so bound views see the new frame before the
                // selected markup changes.
                SelectMarkupFrame();
            }
        }

        UInt32Range _selectedRange;

        /// <summary>
        /// Диапазон кадров
        /// </summary>
        public UInt32Range SelectedRange
        {
            get { return _selectedRange; }
            set
            {
                _selectedRange = value;
                OnPropertyChanged("SelectedRange");
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Начало смещения кадров рамки и маркера в видеофайле
        /// </summary>
        public event Func<uint, uint, uint, bool> ChangeVirtualMarkup;

        /// <summary>
        /// Вызывает все подключенные обработчики события "начало смещения кадров рамки и маркера в видеофайле"
        /// </summary>
        public bool OnChangeVirtualMarkup(uint startFrm, uint endFrm, uint objectId)
        {
            // Returns the result of the last subscribed handler only; with no handlers it returns
            // false.
            if (ChangeVirtualMarkup != null)
                return ChangeVirtualMarkup(startFrm, endFrm, objectId);

            return false;
        }

		/// <summary>
        /// Конец смещения кадров рамки и маркера в видеофайле
        /// </summary>
        public event EventHandler EndChangeVirtualMarkup;

        /// <summary>
        /// Вызывает все подключенные обработчики события "конец смещения кадров рамки и маркера в видеофайле"
        /// </summary>
        public void OnEndChangeVirtualMarkup(object sender, EventArgs args)
        {
            if (EndChangeVirtualMarkup != null)
                EndChangeVirtualMarkup(sender, args);
        }
        #endregion

        #region Constructor
        public VideoFile()
        {
            _frames = new FrameList();
            _frames.CollectionChanged += Frames_CollectionChanged;

            FrameRate = 25;
            SelectedRange = default(UInt32Range);

            // The lock makes reading and incrementing the shared counter one step, so two files
            // built at once do not get the same ID.
            lock (_locker)
            {
                _id = _idGenerator;
                ++_idGenerator;
            }
        }

        public VideoFile(uint id)
        {
            _frames = new FrameList();
            _frames.CollectionChanged += Frames_CollectionChanged;

            FrameRate = 25;
            _id = id;

            lock (_locker)
            {
                // Moves the counter to just after the given ID, so later IDs follow it. It never
                // moves the counter backwards when IDs are loaded out of order.
                if (_id >= _idGenerator)
                    _idGenerator = _id + 1;
            }
        }

        #endregion

        #region Markup
          FrameList _frames;
        /// <summary>
        /// Список разметок для видеофайла.
        /// </summary>
        public FrameList Frames
        {
            // Replacing the list does not move the CollectionChanged subscription to the new list,
            // so the selection then only follows CurrentVideoFrame changes.
            get { return _frames; }
            set 
            { 
                _frames = value;
                OnPropertyChanged("Frames");
            }
        }

        /// <summary>
        /// Выбрать разметку, в соответсвии с текущим кадром
        /// </summary>
        void SelectMarkupFrame()
        {
            // Only a markup starting exactly on the current frame is selected; a frame inside a
            // markup's span clears the selection. If several start on the same frame, the first in
            // list order wins.
            Frame[] frms = _frames.Where(frame => frame.StartVideoFrame == _currentVideoFrame).ToArray();
            if (frms.Length > 0)
			{

                _frames.SelectedItem = frms[0];
			}
            else
            {
                _frames.SelectedItem = null;
            }
        }

        void Frames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SelectMarkupFrame();
        }
        #endregion

        internal static void ResetIDGenerator()
        {
            _idGenerator = 1;
        }

        #region INamedEntity Members

        string INamedEntity.EntityName
        {
            get
            {
                return this.VideoName;
            }
            set
            {
                this.VideoName = value;
            }
        }

        #endregion
    }
}
