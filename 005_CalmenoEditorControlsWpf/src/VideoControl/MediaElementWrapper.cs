/*
 * Wraps a WPF MediaElement as a frame-based video player, exposing source, size, duration, frame
 * rate, range, current frame and state as dependency properties. Setting Source closes any open
 * media, reopens it in manual mode, primes it with Play then Pause, and starts a 10 ms timer. That
 * timer polls until size and duration are known, then fills the properties and raises EndLoad.
 * During playback a 5 ms timer turns the media position into CurrentFrame and pauses at the range
 * end or the media end. Outside playback, CurrentFrame changes are throttled by a 50 ms timer that
 * seeks to the latest requested frame.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Calmeno.Editor.ViewModel;
using System.Threading;

namespace Calmeno.Editor.Controls.Wpf.VideoControl
{
    /// <summary>
    /// VideoPlayer через MediaElement.
    /// </summary>
    public class MediaElementWrapper : MediaElementAbstract
    {
        // Переменные.
        private MediaElement _media;
        /// <summary>
        /// Set only by the polling timer once metadata is known; until then CurrentFrameChanged and
        /// the playback tick do nothing.
        /// </summary>
        private bool _isMediaOpened;
        /// <summary>
        /// Означает, что текущий кадр обновляется из таймера.
        /// </summary>
        private bool _isUpdatingPosition;
        /// <summary>
        /// Playback tick, running only between Play and Pause or Stop.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Polls for the opened media, because the wrapper reads its state by checking its
        /// properties.
        /// </summary>
        private DispatcherTimer _mediaOpenedTimer;
        /// <summary>
        /// One-shot delay before a seek requested while not playing.
        /// </summary>
        private DispatcherTimer _changeFrameTimer;
        /// <summary>
        /// False while a delayed seek is pending, so further frame changes only overwrite
        /// _tempCurrentFrame instead of restarting the delay.
        /// </summary>
        private bool _allowChangeFrame = true;
        /// <summary>
        /// Latest frame requested; the delayed seek uses this value, not the one current when the
        /// timer started.
        /// </summary>
        private uint _tempCurrentFrame;

        /// <summary>
        /// Raised from the polling tick once metadata has been applied; BeginLoad is raised from
        /// SourcePropertyChanged before reopening.
        /// </summary>
        public override event EventHandler EndLoad;
        public override void OnEndLoad(object sender, EventArgs args)
        {
            if (EndLoad != null)
                EndLoad(sender, args);
        }

        public override event EventHandler BeginLoad;
        public override void OnBeginLoad(object sender, EventArgs args)
        {
            if (BeginLoad != null)
                BeginLoad(sender, args);
        }

        /// <summary>
        /// CurrentStateChanged follows every CurrentState change; LoadMediaElement fires on the
        /// wrapper's Loaded with the inner MediaElement as sender.
        /// </summary>
        public event EventHandler CurrentStateChanged;
        public event EventHandler LoadMediaElement;

        /// <summary>
        /// The MediaElement becomes the Content, and all three timers are created here but none is
        /// started.
        /// </summary>
        public MediaElementWrapper():base()
        {
            _media = new MediaElement();
            Content = _media;
            Loaded += new RoutedEventHandler(MediaElementWrapper_Loaded);
            _mediaOpenedTimer = new DispatcherTimer();
            _mediaOpenedTimer.Interval = TimeSpan.FromMilliseconds(10);
            _mediaOpenedTimer.Tick += new EventHandler(_mediaOpenedTimer_Tick);
            _timer.Interval = TimeSpan.FromMilliseconds(5);
            _timer.Tick += new EventHandler(_timer_Tick);
            _changeFrameTimer = new DispatcherTimer();
            _changeFrameTimer.Interval = TimeSpan.FromMilliseconds(50);
            _changeFrameTimer.Tick += new EventHandler(_changeFrameTimer_Tick);
        }

        void MediaElementWrapper_Loaded(object sender, RoutedEventArgs e)
        {
            if (LoadMediaElement != null)
                LoadMediaElement(_media, EventArgs.Empty);
        }

        // Параметры зависимости.
        /// <summary>
        /// Путь к видео-файлу.
        /// </summary>
        public static DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElementWrapper),
            new PropertyMetadata(null, new PropertyChangedCallback(SourcePropertyChanged)));


        /// <summary>
        /// Продолжительность видео.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(MediaElementWrapper),
            new PropertyMetadata(TimeSpan.Zero));

        /// <summary>
        /// Zero until the polling tick copies the natural size; a zero height or width also skips
        /// the cell-size step.
        /// </summary>
        public static readonly DependencyProperty VideoHeightProperty =
            DependencyProperty.Register("VideoHeight", typeof(uint), typeof(MediaElementWrapper),
            new PropertyMetadata((uint)0));

        public static readonly DependencyProperty VideoWidthProperty =
            DependencyProperty.Register("VideoWidth", typeof(uint), typeof(MediaElementWrapper),
            new PropertyMetadata((uint)0));

        /// <summary>
        /// 25 is only a default; the polling tick replaces it with the VideoFile's frame rate.
        /// </summary>
        public static readonly DependencyProperty FrameRateProperty =
            DependencyProperty.Register("FrameRate", typeof(double), typeof(MediaElementWrapper),
            new PropertyMetadata(25.0));

        /// <summary>
        /// Определяет диапазон видео-файла.
        /// </summary>
        public static readonly DependencyProperty SelectedRangeProperty =
            DependencyProperty.Register("SelectedRange", typeof(UInt32Range), typeof(MediaElementWrapper),
            new PropertyMetadata(new UInt32Range()));

        /// <summary>
        /// Текущий кадр.
        /// </summary>
        public static readonly DependencyProperty CurrentFrameProperty =
            DependencyProperty.Register("CurrentFrame", typeof(uint), typeof(MediaElementWrapper),
            new PropertyMetadata((uint)0, (s, e) => ((MediaElementWrapper)s).CurrentFrameChanged(e)));

        /// <summary>
        /// Текущее состояние.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty =
            DependencyProperty.Register("CurrentState",
            typeof(VideoState), typeof(MediaElementWrapper),
            new PropertyMetadata(VideoState.Stopped, CurrentStatePropertyChanged));

        // Проперти.
        public override uint VideoHeight
        {
            get { return (uint)GetValue(VideoHeightProperty); }
            set { SetValue(VideoHeightProperty, value); }
        }

        public override uint VideoWidth
        {
            get { return (uint)GetValue(VideoWidthProperty); }
            set { SetValue(VideoWidthProperty, value); }
        }

        /// <summary>
        /// Продолжительность видео.
        /// </summary>
        public override TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public override double FrameRate
        {
            get { return (double)GetValue(FrameRateProperty); }
            set { SetValue(FrameRateProperty, value); }
        }

        /// <summary>
        /// Путь к видео-файлу.
        /// </summary>
        public override Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Текущий кадр.
        /// </summary>
        public override uint CurrentFrame
        {
            get { return (uint)GetValue(CurrentFrameProperty); }
            set
            {
                SetValue(CurrentFrameProperty, value);
            }
        }

        /// <summary>
        /// Определяет диапазон видео-файла.
        /// </summary>
        public override UInt32Range SelectedRange
        {
            get { return (UInt32Range)GetValue(SelectedRangeProperty); }
            set
            {
                SetValue(SelectedRangeProperty, value);
            }
        }

        /// <summary>
        /// Текущее состояние.
        /// </summary>
        public override VideoState CurrentState
        {
            get { return (VideoState)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        /// <summary>
        /// Muted means Volume is exactly 0. Unmuting always sets Volume to 1, so an earlier lower
        /// level is not restored.
        /// </summary>
        public override bool IsMuted
        {
            get
            {
                return (_media.Volume == 0);
            }
            set
            {
                _media.Volume = (value) ? 0 : 1;
            }
        }

        public override double SpeedRatio
        {
            get { return _media.SpeedRatio; }
            set { _media.SpeedRatio = value; }
        }

        private static void SourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a repeated non-null value is ignored; null always reaches the close branch.
            if (e.NewValue == e.OldValue && e.NewValue != null)
                return;
            MediaElementWrapper wrapper = d as MediaElementWrapper;
            if (wrapper != null && wrapper._media != null)
            {
                if (e.NewValue != null)
                {

                    // BeginLoad is raised before the old media is torn down.
                    wrapper.OnBeginLoad(d, EventArgs.Empty);
                    var value = e.NewValue as Uri;
                    // If media is already open, all three timers are stopped and the pending-seek
                    // flag is reset before closing. The UI thread then waits 200 ms before
                    // reopening.
                    if (wrapper._media.Source != null)
                    {
                        wrapper._mediaOpenedTimer.Stop();
                        wrapper._changeFrameTimer.Stop();
                        wrapper._allowChangeFrame = true;
                        wrapper._timer.Stop();
                        wrapper._media.Close();
                        Thread.Sleep(200);
                    }

                    // Manual LoadedBehavior is what lets Play run later. ScrubbingEnabled makes
                    // seeks while paused render the target frame.
                    wrapper._media.BeginInit();
                    wrapper._media.LoadedBehavior = MediaState.Manual;
                    wrapper._media.Source = value;
                    wrapper._media.ScrubbingEnabled = true;
                    wrapper._media.EndInit();
                    // Play then Pause starts opening the file and leaves it paused; the metadata
                    // is read later by the polling tick.
                    wrapper._media.Play();
                    wrapper._media.Pause();
                    wrapper._mediaOpenedTimer.Start();
                }
                else
                {
                    // Clearing the source closes the media and raises neither load event.
                    wrapper._media.Close();
                    Thread.Sleep(200);
                }
            }
        }

        void _mediaOpenedTimer_Tick(object sender, EventArgs e)
        {
            // Метод, обновляющий состояние после открытия видео-файла, когда MediaElement не доступен события
            if (_media.IsLoaded && _media.NaturalVideoWidth != 0 && _media.NaturalVideoHeight != 0 &&
                _media.NaturalDuration != TimeSpan.Zero)
            {
                // Reached only once the element is loaded and reports a non-zero size and
                // duration.
                _isMediaOpened = true;
                // DataContext must be a VideoFile here or the cast throws.
                FrameRate = ((VideoFile)DataContext).FrameRate;
                UpdateVideoSize();
                SetDuration();
                // Stopping here makes this block run once per load.
                _mediaOpenedTimer.Stop();
                // A video with no frames gets a cell size of height/30 in integer division, e.g.
                // 720/30 = 24; otherwise the current value is assigned to itself.
                if (VideoWidth != 0 && VideoHeight != 0 && AvsProject.CurrentProject.Videos.SelectedItem.Frames.Count == 0)
                    AvsProject.CurrentProject.Videos.SelectedItem.CellSize = ((int)VideoHeight / 30);
                else
                    AvsProject.CurrentProject.Videos.SelectedItem.CellSize = AvsProject.CurrentProject.Videos.SelectedItem.CellSize;
                // After the cell size, so the grid shown in the video list is the one just set.
                SetDescription();

                // With _isMediaOpened now true, this goes through CurrentFrameChanged, which
                // schedules a delayed seek to frame 0 unless playing. EndLoad follows.
                CurrentFrame = 0;
                OnEndLoad(sender, e);
            }
        }

        /// <summary>
        /// Always records the requested frame. If the change came from the playback tick, or a seek
        /// is already pending, that is all. While playing it seeks at once; otherwise it starts the
        /// 50 ms delay.
        /// </summary>
        public void CurrentFrameChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_isMediaOpened)
            {
                _tempCurrentFrame = (uint)e.NewValue;
                if (!_isUpdatingPosition && _allowChangeFrame)
                {
                    if (CurrentState == VideoState.Playing)
                    {
                        UpdatePosition(_tempCurrentFrame);
                        return;
                    }

                    _allowChangeFrame = false;
                    _changeFrameTimer.Start();
                }
            }
        }

        /// <summary>
        /// Seeks to the newest recorded frame, then reopens the gate and stops, so each delay ends
        /// in one seek.
        /// </summary>
        void _changeFrameTimer_Tick(object sender, EventArgs e)
        {
            UpdatePosition(_tempCurrentFrame);
            _allowChangeFrame = true;
            _changeFrameTimer.Stop();
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            if (_isMediaOpened && CurrentState == VideoState.Playing)
            {
                // Throws if the base class reports a temporary position is being set.
                if (IsTempPositionBegins)
                    throw new ArgumentException("Нельзя воспроизводить видео в процессе установки временной позиции.");
                var position = _media.Position;
                var currentFrame = ConvertToFrame(position.TotalMilliseconds);

                var range = SelectedRange;
                // A zero-length range means no limit. Otherwise playback pauses once the frame
                // reaches End, which the range excludes.
                if (range.Length > 0)
                {
                    // For a non-empty range, reaching End pauses without updating CurrentFrame to
                    // that frame.
                    if (currentFrame >= SelectedRange.End)
                    {
                        Pause();
                        return;
                    }
                }

                // The flag marks this write as coming from the media, so CurrentFrameChanged does
                // not seek back to it.
                if (currentFrame != CurrentFrame)
                {
                    _isUpdatingPosition = true;
                    CurrentFrame = currentFrame;
                    _isUpdatingPosition = false;
                }

                // At the end of the media, playback pauses and rewinds to frame 0 and position 0
                // under the flag, so no delayed seek is scheduled.
                if (position >= Duration)
                {
                    Pause();
                    _isUpdatingPosition = true;
                    CurrentFrame = 0;
                    _media.Position = TimeSpan.FromSeconds(0);
                    _isUpdatingPosition = false;
                }
            }
        }

        private static void CurrentStatePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Paused and other states have no case, so they only raise the event.
            MediaElementWrapper wrapper = (MediaElementWrapper)d;
            VideoState newState = (VideoState)(e.NewValue);
            VideoState oldState = (VideoState)(e.OldValue);
            // Stopped stops only when coming from Playing or Paused. Playing seeks to CurrentFrame
            // before playing.
            // CurrentStateChanged is raised for every change, including states with no case here.
            switch (newState)
            {
                case VideoState.Stopped:
                    // When Stop sets Stopped from Playing or Paused, this calls Stop again. The
                    // repeated SetValue does not change the value, so it goes no further.
                    if (oldState == VideoState.Playing || oldState == VideoState.Paused)
                        wrapper.Stop();
                    break;
                case VideoState.Playing:
                    // This only seeks and plays; the frame-tracking timer is started by Play.
                    wrapper.UpdatePositionAndPlay();
                    break;
            }
            if(wrapper.CurrentStateChanged != null)
                wrapper.CurrentStateChanged(wrapper, EventArgs.Empty);
        }

        /// <summary>
        /// Proceeds if either behavior is Manual; after a Source is set, LoadedBehavior is Manual.
        /// </summary>
        public override void Play()
        {
            if (_media.LoadedBehavior != MediaState.Manual && _media.UnloadedBehavior != MediaState.Manual)
                return;
            _timer.Start();
            _media.Play();
            // Changing to Playing runs UpdatePositionAndPlay, which seeks to CurrentFrame and
            // plays again.
            CurrentState = VideoState.Playing;
        }

        public override void Pause()
        {
            _media.Pause();
            // Paused has no case in the state callback, so this only raises CurrentStateChanged.
            CurrentState = VideoState.Paused;
            _timer.Stop();
        }

        public override void Stop()
        {
            _media.Stop();
            CurrentState = VideoState.Stopped;
            _timer.Stop();
        }
        /// <summary>
        /// Устанавливает параметр Duration после открытия видеофайла.
        /// </summary>
        private void SetDuration()
        {
            // Without a TimeSpan, such as for a stream, Duration keeps its earlier value.
            if (_media.NaturalDuration.HasTimeSpan)
                Duration = _media.NaturalDuration.TimeSpan;
        }
        private void UpdateVideoSize()
        {
            if (_media.IsLoaded)
            {
                VideoHeight = (uint)_media.NaturalVideoHeight;
                VideoWidth = (uint)_media.NaturalVideoWidth;
            }
        }
        /// <summary>
        /// ConvertToTime returns milliseconds for the frame; the seek is immediate, without the 50
        /// ms delay.
        /// </summary>
        public override void UpdatePosition(uint currentFrame)
        {
            _media.Position = TimeSpan.FromMilliseconds(ConvertToTime(currentFrame));
        }
        /// <summary>
        /// Устанавливает позицию видео по текущему кадру и запускает воспроизведение.
        /// </summary>
        private void UpdatePositionAndPlay()
        {
            _media.Position = TimeSpan.FromMilliseconds(ConvertToTime(CurrentFrame));
            _media.Play();
        }

        /// <summary>
        /// Draws the MediaElement through a VisualBrush scaled to fill width × height at 96 dpi in
        /// Pbgra32. It then wraps the result in a WriteableBitmap.
        /// </summary>
        public override WriteableBitmap GetImage(int width, int height)
        {
            var drawingVisual = new DrawingVisual();
            var renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            using (var context = drawingVisual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(_media), null,
                     new Rect(0, 0, width, height));
            }
            renderTargetBitmap.Render(drawingVisual);
            return new WriteableBitmap(renderTargetBitmap);
        }
    }
}
