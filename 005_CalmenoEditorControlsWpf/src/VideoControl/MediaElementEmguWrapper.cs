/*
 * Plays a video file inside a WPF Image by decoding frames with an Emgu CV Capture and copying
 * each frame into a paging-file-backed memory section that an InteropBitmap shows. Setting Source
 * stops playback, reopens the capture, reads width, height, frame rate and duration through
 * MediaInfo, builds the memory section and loads frame 0. While playing, a 40 ms DispatcherTimer
 * advances a fractional frame counter and reads frames forward without seeking. Seeks come in
 * through the CurrentFrame dependency property, whose change callback calls UpdatePosition unless
 * the timer itself is writing the property.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Calmeno.Log;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.Util;
using MediaInfoLib;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.Wpf.VideoControl
{
    public sealed class MediaElementEmguWrapper : MediaElementAbstract, IDisposable
    {
        /// <summary>
        /// Held while UpdatePosition moves the capture position.
        /// </summary>
        private readonly object _seekLock = new object();
        private readonly DispatcherTimer _timer;
        private Capture _capture;
        /// <summary>
        /// TimerTick clears this while it writes CurrentFrame, so CurrentFrameChanged does not seek
        /// to frames the timer has already read.
        /// </summary>
        private bool _allowChangeFrame = true;
        /// <summary>
        /// Holds 0 when muted and 1 otherwise; IsMuted reads and writes it.
        /// </summary>
        private float _volume;

        /// <summary>
        /// Handle of the paging-file-backed section made in CreateMemoryMap and closed in
        /// DestroyMemorySection.
        /// </summary>
        private IntPtr _memorySection = IntPtr.Zero;
        /// <summary>
        /// Address of the mapped view of that section, where each decoded frame is copied.
        /// </summary>
        private IntPtr _memoryMap = IntPtr.Zero;
        /// <summary>
        /// Size of one frame in the section: width times height times 3 bytes for Bgr24.
        /// </summary>
        private uint _frameByteCount;
        /// <summary>
        /// Bitmap that reads its pixels straight from the section; calling Invalidate after a copy
        /// makes WPF redraw it.
        /// </summary>
        private InteropBitmap _source;
        /// <summary>
        /// Fractional playback position that TimerTick advances and rounds to get the frame to
        /// show.
        /// </summary>
        private double _currentFrameValue;
        /// <summary>
        /// Frames to advance per timer tick, set by UpdateTimerInterval.
        /// </summary>
        private double _currentFrameIncrement;
        /// <summary>
        /// Last frame actually read from the capture; UpdatePosition compares against it to choose
        /// between reading the next frame and seeking.
        /// </summary>
        private uint _previousFrame;

        /// <summary>
        /// Frees the GDI bitmap handle created in ToBitmapSource.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, int flProtect,
                                                      int dwMaximumSizeLow, int dwMaximumSizeHigh, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh,
                                                  uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Frame count derived from Duration when a source loads; UpdatePosition ignores frames at
        /// or past the last one.
        /// </summary>
        private uint _totalFrames;

        public override event EventHandler EndLoad;

        /// <summary>
        /// Raises EndLoad and then binds the Image to the current _source, so the display follows
        /// whatever bitmap the load left in place.
        /// </summary>
        public override void OnEndLoad(object sender, EventArgs args)
        {
            if (EndLoad != null)
                EndLoad(sender, args);

            _image.SetBinding(Image.SourceProperty, new Binding {Source = _source});
        }

        public override event EventHandler BeginLoad;

        public override void OnBeginLoad(object sender, EventArgs args)
        {
            if (BeginLoad != null)
                BeginLoad(sender, args);
        }

        /// <summary>
        /// Raised after every CurrentState change.
        /// </summary>
        public event EventHandler CurrentStateChanged;

        /// <summary>
        /// Raised when the control is loaded into the visual tree and again after each successful
        /// source load.
        /// </summary>
        public event EventHandler LoadMediaElement;

        /// <summary>
        /// Any change reloads the media through SourcePropertyChanged.
        /// </summary>
        public static DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof (Uri), typeof (MediaElementEmguWrapper),
                                        new PropertyMetadata(null, SourcePropertyChanged));

        public static DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof (TimeSpan),
                                                                                        typeof (MediaElementEmguWrapper),
                                                                                        new PropertyMetadata(TimeSpan.Zero));

        public static DependencyProperty VideoHeightProperty =
            DependencyProperty.Register("VideoHeight", typeof (uint), typeof (MediaElementEmguWrapper),
                                        new PropertyMetadata((uint)0));

        public static DependencyProperty VideoWidthProperty =
            DependencyProperty.Register("VideoWidth", typeof (uint), typeof (MediaElementEmguWrapper),
                                        new PropertyMetadata((uint)0));

        /// <summary>
        /// UpdateTimerInterval uses this default of 25 until a file reports its own rate.
        /// </summary>
        public static DependencyProperty FrameRateProperty = DependencyProperty.Register("FrameRate", typeof (double),
                                                                                         typeof (MediaElementEmguWrapper),
                                                                                         new PropertyMetadata(25.0));
        public static DependencyProperty SelectedRangeProperty =
            DependencyProperty.Register("SelectedRange", typeof (Calmeno.Editor.ViewModel.UInt32Range), typeof (MediaElementEmguWrapper),
                                        new PropertyMetadata(default(Calmeno.Editor.ViewModel.UInt32Range)));

        /// <summary>
        /// Every change goes to CurrentFrameChanged, which turns it into a seek or a sequential
        /// read.
        /// </summary>
        public static DependencyProperty CurrentFrameProperty = DependencyProperty.Register("CurrentFrame",
                                                                                            typeof (uint),
                                                                                            typeof (MediaElementEmguWrapper),
                                                                                            new PropertyMetadata((uint)0,
                                                                                                                 (s, e) =>
                                                                                                                 ((
                                                                                                                  MediaElementEmguWrapper
                                                                                                                  )s).
                                                                                                                     CurrentFrameChanged
                                                                                                                     (e)));

        /// <summary>
        /// A change to Stopped from Playing or Paused calls Stop, and every change raises
        /// CurrentStateChanged.
        /// </summary>
        public static DependencyProperty CurrentStateProperty =
            DependencyProperty.Register("CurrentState", typeof (VideoState), typeof (MediaElementEmguWrapper),
                                        new PropertyMetadata(VideoState.Stopped, CurrentStatePropertyChanged));

        private readonly Image _image = new Image();

        private double _speedRatio = 1;
        public MediaElementEmguWrapper()
        {
            // 40 ms gives 25 ticks per second; speed changes go through the per-tick increment,
            // not through this interval.
            _timer = new DispatcherTimer
                         {IsEnabled = false, Interval = new TimeSpan(0, 0, 0, 0, 40)};
            _timer.Tick += new EventHandler(TimerTick);

            // The Image shows the InteropBitmap once OnEndLoad binds it.
            this.AddChild(_image);
            //Umożliwia operowanie na wczytanej klatce
            this.Loaded += MediaElementEmguWrapperLoaded;
        }

        /// <summary>
        /// Stops the timer first so no tick reads from a capture that is about to be disposed.
        /// </summary>
        public void Dispose()
        {
            if (_timer.IsEnabled)
                _timer.Stop();

            DestroyMemorySection();

            if (_capture != null)
                _capture.Dispose();
        }

        private void MediaElementEmguWrapperLoaded(object sender, RoutedEventArgs e)
        {
            if (LoadMediaElement != null)
                LoadMediaElement(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Advances the fractional position, then reads every frame up to the rounded target in
        /// order and copies only the last one into the bitmap. At 25 fps and speed 1 the increment
        /// is 1.0, so one frame is read per tick. At 50 fps it is 2.0, so one frame is decoded and
        /// skipped and the next is shown. At 29.97 fps it is 1.1988, so rounding makes some ticks
        /// advance two frames.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            _currentFrameValue += _currentFrameIncrement;

            uint targetFrame = (uint) Math.Round(_currentFrameValue);

            // No frame is read when rounding still gives the current frame, for example at speed
            // 0.1 and 25 fps, where an increment of 0.1 needs ten ticks per frame.
            if (targetFrame > CurrentFrame)
            {
                var frame = CurrentFrame;

                while (targetFrame > frame)
                {
                    frame++;
                    // Intermediate frames are decoded without being copied; outside the Playing
                    // state a failed read just moves on to the next frame.
                    if (ReadCaptureFrame(frame == targetFrame)) continue;
                    //Gdy wystąpi błąd w odczycie klatki następuje stopowanie i restart instancji klasy capture
                    if (CurrentState != VideoState.Playing) continue;

                    // A failed read while playing stops playback and rewinds to frame 0; if the
                    // frame was not already 0, that also seeks back through CurrentFrameChanged.
                    _timer.Stop();
                    CurrentState = VideoState.Paused;
                    CurrentFrame = 0;
                    //Ponowne inicjalizowanie podstawowej klasy przechwytywania obrazu
                    if (!(_capture.GetCaptureProperty(CAP_PROP.CV_CAP_PROP_POS_MSEC) > 0)) return;

                    // Errors while reopening are logged and then rethrown.
                    try
                    {
                        _capture.Dispose();
                        _capture = new Capture(Source.LocalPath);
                    }
                    catch (Exception exception)
                    {
                        BugReporter.Log(exception);
                        throw;
                    }
                    return;
                }
                // Clearing the flag keeps CurrentFrameChanged from seeking back to a frame the
                // loop has already read.
                _allowChangeFrame = false;
                CurrentFrame = frame;
                _allowChangeFrame = true;
                // Recording the frame lets the next UpdatePosition call tell a one-frame step from
                // a seek.
                _previousFrame = frame;
            }
        }

        public override uint VideoHeight
        {
            get { return (uint) GetValue(VideoHeightProperty); }
            set { SetValue(VideoHeightProperty, value); }
        }

        public override uint VideoWidth
        {
            get { return (uint) GetValue(VideoWidthProperty); }
            set { SetValue(VideoWidthProperty, value); }
        }

        public override TimeSpan Duration
        {
            get { return (TimeSpan) GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public override double FrameRate
        {
            get { return (double) GetValue(FrameRateProperty); }
            set { SetValue(FrameRateProperty, value); }
        }

        public override Uri Source
        {
            get { return (Uri) GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Values outside the open range 0 to 10 are ignored without error; an accepted value only
        /// changes the per-tick increment.
        /// </summary>
        public override double SpeedRatio
        {
            get { return _speedRatio; }
            set
            {
                if (value > 0 && value < 10)
                {
                    _speedRatio = value;
                    UpdateTimerInterval();
                }
            }
        }

        public override uint CurrentFrame
        {
            get { return (uint) GetValue(CurrentFrameProperty); }
            set { SetValue(CurrentFrameProperty, value); }
        }

        public override Calmeno.Editor.ViewModel.UInt32Range SelectedRange
        {
            get { return (Calmeno.Editor.ViewModel.UInt32Range)GetValue(SelectedRangeProperty); }
            set { SetValue(SelectedRangeProperty, value); }
        }

        public override VideoState CurrentState
        {
            get { return (VideoState) GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        /// <summary>
        /// Muted means _volume is exactly 0.
        /// </summary>
        public override bool IsMuted
        {
            get { return _volume == 0; }
            set
            {
                _volume = value ? 0 : 1;
            }
        }

        /// <summary>
        /// Stops playback, then runs the whole reload synchronously on the control's dispatcher.
        /// Each early return raises OnEndLoad after OnBeginLoad, so listeners get a matching end
        /// for the begin.
        /// </summary>
        private static void SourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wrapper = (MediaElementEmguWrapper) d;
            if (e.NewValue == e.OldValue && e.NewValue != null) return;
            // Stopping first halts the timer, so no tick reads from the capture that is replaced
            // below.
            wrapper.Stop();
            wrapper.
                Dispatcher.
                Invoke(
                    DispatcherPriority.Normal,
                    new Action(
                        () =>
                            {
                                wrapper.OnBeginLoad(d, EventArgs.Empty);

                                // The previous capture and its memory section are released before
                                // anything new is opened.
                                if (wrapper._capture != null)
                                {
                                    wrapper.DestroyMemorySection();
                                    wrapper._capture.Dispose();
                                    wrapper._capture = null;
                                }

                                if (e.NewValue == null)
                                {
                                    wrapper.OnEndLoad(d, EventArgs.Empty);
                                    return;
                                }
                                var uri = e.NewValue as Uri;
                                if (uri == null)
                                {
                                    wrapper.OnEndLoad(d, EventArgs.Empty);
                                    return;
                                }

                                try
                                {
                                    // If opening fails, the error is logged and the wrapper is
                                    // left with no capture.
                                    wrapper._capture = new Capture(uri.LocalPath);
                                }
                                catch (Exception exception)
                                {
                                    BugReporter.Log(exception);
                                    if (wrapper._capture != null)
                                        wrapper._capture.Dispose();
                                    wrapper._capture = null;
                                    wrapper.OnEndLoad(d, EventArgs.Empty);
                                    return;
                                }

                                // MediaInfo supplies size, rate and duration; a non-positive
                                // result from Open counts as failure and drops the new capture.
                                MediaInfo mediaInfo = new MediaInfo();

                                if (mediaInfo.Open(uri.LocalPath) <= 0)
                                {
                                    wrapper._capture.Dispose();
                                    wrapper._capture = null;
                                    wrapper.OnEndLoad(d, EventArgs.Empty);
                                    return;
                                }

                                // en-US parsing reads the dot as the decimal separator, so rates
                                // such as 29.970 parse the same under any current culture.
                                var provider = CultureInfo.CreateSpecificCulture("en-US");

                                mediaInfo.Option("Inform", "Video;%Width%");
                                wrapper.VideoWidth = UInt32.Parse(mediaInfo.Inform());
                                mediaInfo.Option("Inform", "Video;%Height%");
                                wrapper.VideoHeight = UInt32.Parse(mediaInfo.Inform());
                                mediaInfo.Option("Inform", "Video;%FrameRate%");
                                wrapper.FrameRate = Double.Parse(mediaInfo.Inform(), provider);
                                mediaInfo.Option("Inform", "Video;%Duration%");
                                wrapper.Duration =
                                    TimeSpan.FromMilliseconds(Double.Parse(mediaInfo.Inform(), provider));
                                // Recomputes the increment because FrameRate has just changed.
                                wrapper.UpdateTimerInterval();
                                mediaInfo.Close();

                                // The values are unsigned, so this rejects only a zero width or
                                // height.
                                if (wrapper.VideoWidth <= 0 || wrapper.VideoHeight <= 0)
                                {
                                    wrapper._capture.Dispose();
                                    wrapper._capture = null;
                                    wrapper.OnEndLoad(d, EventArgs.Empty);
                                    return;
                                }

                                // The memory section is sized from VideoWidth and VideoHeight, so
                                // it is built only after they are set.
                                wrapper.CreateMemoryMap();
                                //Bezpieczniejsze wczytanie pierwszej klatki
                                wrapper.CurrentFrame = 1;
                                // Stop has already set CurrentFrame to 0, so stepping through 1
                                // first makes the assignment of 0 a real change that reaches
                                // CurrentFrameChanged and UpdatePosition and loads the first frame
                                // into the new bitmap.
                                wrapper.CurrentFrame = 0;
                                // Resyncs the timer's fractional position to the loaded frame.
                                wrapper._currentFrameValue = wrapper.CurrentFrame;
                                // Frame count comes from Duration through ConvertToFrame.
                                wrapper._totalFrames = wrapper.ConvertToFrame(wrapper.Duration.TotalMilliseconds);

                                // This raise passes a null sender, unlike the one from the Loaded
                                // handler.
                                if (wrapper.LoadMediaElement != null)
                                    wrapper.LoadMediaElement(null, EventArgs.Empty);

                                wrapper.SetDescription();
                                wrapper.OnEndLoad(d, EventArgs.Empty);
                            }));
        }

        /// <summary>
        /// Frames per tick equals SpeedRatio times the tick length in seconds times FrameRate; at
        /// speed 2, 40 ms and 25 fps that is 2 × 0.04 × 25 = 2 frames.
        /// </summary>
        private void UpdateTimerInterval()
        {
            _currentFrameIncrement = SpeedRatio * _timer.Interval.TotalMilliseconds * FrameRate / 1000.0;
        }

        /// <summary>
        /// Turns an outside change of CurrentFrame into a seek or a sequential read. The old value
        /// becomes _previousFrame so UpdatePosition can spot a one-frame step. The fractional timer
        /// position is then reset so playback continues from the chosen frame.
        /// </summary>
        public void CurrentFrameChanged(DependencyPropertyChangedEventArgs e)
        {
            var iNewFrame = (uint) e.NewValue;
            var iOldFrame = (uint) e.OldValue;

            if (!_allowChangeFrame || _capture == null || iNewFrame == iOldFrame) return;
            _previousFrame = iOldFrame;
            UpdatePosition((uint) e.NewValue);
            _currentFrameValue = CurrentFrame;
        }

        /// <summary>
        /// Decodes the next frame from the capture and, when updateSource is true, copies its bytes
        /// into the mapped section and invalidates the bitmap so the Image redraws. Returns false
        /// when there is no capture or QueryFrame yields no frame, and TimerTick treats that as a
        /// read failure.
        /// </summary>
        private bool ReadCaptureFrame(bool updateSource = true)
        {
            if (_capture == null) return false;

            // The using block disposes the decoded frame after its bytes are copied.
            using (Image<Bgr, Byte> frame = _capture.QueryFrame())
            {
                if (frame == null) return false;
                if (updateSource)
                {
                    System.Runtime.InteropServices.Marshal.Copy(frame.Bytes, 0, _memoryMap, (int) _frameByteCount);
                    _source.Invalidate();
                }
                return true;
            }
        }

        /// <summary>
        /// Calling Stop from here sets CurrentState to Stopped again; the value does not change, so
        /// this callback does not run a second time.
        /// </summary>
        private static void CurrentStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wrapper = (MediaElementEmguWrapper) d;
            var newState = (VideoState) e.NewValue;
            var oldState = (VideoState) e.OldValue;
            switch (newState)
            {
                case VideoState.Stopped:
                    if (oldState == VideoState.Playing || oldState == VideoState.Paused)
                    {
                        wrapper.Stop();
                    }
                    break;
            }
            if (wrapper.CurrentStateChanged != null)
                wrapper.CurrentStateChanged(wrapper, EventArgs.Empty);
        }

        /// <summary>
        /// Without a loaded capture, Play does nothing and leaves the state unchanged.
        /// </summary>
        public override void Play()
        {
            if (_capture == null)
                return;

            _timer.Start();
            CurrentState = VideoState.Playing;
        }

        public override void Pause()
        {
            _timer.Stop();
            CurrentState = VideoState.Paused;
        }

        /// <summary>
        /// Setting CurrentFrame to 0 rewinds through CurrentFrameChanged when a capture is loaded,
        /// and the state change raises CurrentStateChanged.
        /// </summary>
        public override void Stop()
        {            
            _timer.Stop();
            CurrentFrame = 0;
            CurrentState = VideoState.Stopped;
        }

        /// <summary>
        /// Moves the capture to requiredFrame and reads that frame into the bitmap. A step of
        /// exactly one frame forward, such as 10 to 11, is read sequentially. Any other move seeks
        /// by time through ConvertToTime first; this includes backward moves, where the unsigned
        /// difference wraps. Frames at or past _totalFrames - 1 and the frame already read are
        /// ignored.
        /// </summary>
        public override void UpdatePosition(uint requiredFrame)
        {
            if (_capture == null) return;

            if (requiredFrame >= _totalFrames - 1)
                return;

            if (_previousFrame == requiredFrame) 
                return;

            lock (_seekLock)
            {
                if (requiredFrame - _previousFrame != 1)
                    _capture.SetCaptureProperty(CAP_PROP.CV_CAP_PROP_POS_MSEC, ConvertToTime(requiredFrame));
            }
            ReadCaptureFrame();
            _previousFrame = requiredFrame;
        }

        /// <summary>
        /// Renders the current frame scaled to width by height at 96 DPI as Pbgra32 and returns it
        /// as a WriteableBitmap; returns null before any source is loaded.
        /// </summary>
        public override WriteableBitmap GetImage(Int32 width, Int32 height)
        {
            if (_source == null)
                return null;

            var drawingVisual = new DrawingVisual();
            var renderTarget = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);

            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(_source, new Rect(0, 0, width, height));
            }

            renderTarget.Render(drawingVisual);

            return new WriteableBitmap(renderTarget);
        }

        /// <summary>
        /// Creates an unnamed section backed by the paging file (handle -1) with read-write pages,
        /// maps a view of it and wraps the section in an InteropBitmap in Bgr24 with a stride of
        /// width times 3. For 640 by 480 that is 1920 bytes per row and 921600 bytes in all.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        private void CreateMemoryMap()
        {
            var pixelFormat = PixelFormats.Bgr24;
            _frameByteCount = (uint) (VideoWidth * VideoHeight * pixelFormat.BitsPerPixel / 8);

            try
            {
                _memorySection = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, 0x04, 0, (int) _frameByteCount, null);
                _memoryMap = MapViewOfFile(_memorySection, 0xF001F, 0, 0, _frameByteCount);
                _source = Imaging.CreateBitmapSourceFromMemorySection(_memorySection, (int) VideoWidth, (int) VideoHeight,
                                                                      pixelFormat,
                                                                      (int) (VideoWidth*pixelFormat.BitsPerPixel/8), 0) as
                          InteropBitmap;
            }
            catch (Exception exception)
            {
                BugReporter.Log(exception);
            }
        }

        /// <summary>
        /// Does nothing when no bitmap exists. Otherwise it drops the bitmap, unmaps the view and
        /// closes the section handle, logging any exception.
        /// </summary>
        private void DestroyMemorySection()
        {
            if (_source == null) return;
            _source = null;

            try
            {
                UnmapViewOfFile(_memoryMap);
                CloseHandle(_memorySection);
            }
            catch (Exception e)
            {
                BugReporter.Log(e);
            }
        }

        
        /// <summary>
        /// Converts an Emgu image to a WPF BitmapSource through a GDI bitmap handle, which is
        /// deleted once the BitmapSource exists.
        /// </summary>
        public static BitmapSource ToBitmapSource(IImage image)
        {
            using (System.Drawing.Bitmap source = image.Bitmap)
            {
                IntPtr ptr = source.GetHbitmap();
                BitmapSource bs = Imaging.CreateBitmapSourceFromHBitmap(
                    ptr,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

                DeleteObject(ptr);
                return bs;
            }
        }

        /// <summary>
        /// Delegate taking a frame number, matching the signature of UpdatePosition.
        /// </summary>
        public delegate void UpdatePositionDelegate(uint position);
    }
}
