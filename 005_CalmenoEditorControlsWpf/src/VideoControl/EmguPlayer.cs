using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Calmeno.Log;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Calmeno.Editor.Controls.Wpf.VideoControl
{
    // Предоставляет доступ к видео с помощью энджина EmguCV.
    public class EmguPlayer : UserControl
    {
        #region Public Events

        // Событие вызывается при изменении состояния видео плеера.
        public event EventHandler<EventArgs<ViewModel.VideoState>> StateChanged;

        // Событие вызывается при смене текущего кадра.
        public event EventHandler<EventArgs<uint>> FrameChanged;
        #endregion

        #region Public Properties

        // Кадр, который отображается на данный момент.
        public ImageSource ImageSource
        {
            // The bitmap is created in CreateMemoryMap over the shared memory section. It stays
            // null until a video with a known size is opened.
            get { return (ImageSource) GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        // Номер текущего кадра видео.
        public uint CurrentFrame
        {
            get { return _currentFrame; }
            set
            {
                // FrameChanged is raised on every assignment, even when the number has not
                // changed.
                _currentFrame = value;
                if (FrameChanged != null)
                {
                    FrameChanged(this, new EventArgs<uint>(value));
                }
            }
        }

        // Скорость воспроизведения (в долях от нормальной).
        public double SpeedRatio
        {
            get { return _speedRatio; }
            set
            {
                // Values outside the open range 0..10 are ignored without notice. The timer
                // interval stays at 40 ms; only the number of frames advanced per tick changes.
                if ((value > 0) && (value < 10))
                {
                    _speedRatio = value;
                    UpdateTimerInterval();
                }
            }
        }

        // Ссылка на источник видео.
        public Uri Source
        {
            get { return (Uri) GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        // Высота изображения в пикселах.
        public uint VideoHeight;

        // Ширина изображения в пикселах.
        public uint VideoWidth;

        // Длительность видео.
        public TimeSpan Duration;

        // Частота кадров.
        public double FrameRate;

        // Текущее состояние видеоплеера.
        public ViewModel.VideoState CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                if (StateChanged != null)
                {
                    StateChanged(this, new EventArgs<ViewModel.VideoState>(value));
                }
            }
        }

        #endregion;

        #region Constructor && Destructor

        // Конструктор класса EmguPlayer.
        public EmguPlayer()
        {
            // Создание таймера определяющего пропускную способносить видеоплеера.
            _timer = new DispatcherTimer
                         {
                             IsEnabled = false,
                             Interval = new TimeSpan(0, 0, 0, 0, 40) // 25 frames per second.
                         };

            _timer.Tick += TimerTick;
        }

        // Деструктор, который автоматически вызывается GC.
        ~EmguPlayer()
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }

            DestroyMemorySection();

            if (_capture != null)
            {
                _capture.Dispose();
            }
        }
        #endregion

        #region Private Methods

        // Метод описывает поведение плеера при смене кадров (отображение, контроль времени).
        private void TimerTick(object sender, EventArgs e)
        {
            // The fractional counter grows every tick, but a frame is read only when its rounded
            // value passes CurrentFrame. At 25 fps and speed 0.5 the increment is 0.5, so a new
            // frame appears about every second tick.
            _currentFrameValue += _currentFrameIncrement;
            var nextFrame = (uint) Math.Round(_currentFrameValue);

            // Проверка, нужно ли выводить новый кадр.
            if (nextFrame > CurrentFrame)
            {
                var skippedCounter = CurrentFrame; // Номер последнего считанного кадра.

                // Frames between CurrentFrame and nextFrame are still decoded, because the capture
                // reads in sequence. Only the last one is copied to the screen. At 2.4 frames per
                // tick, two or three frames are read on each tick.
                while (nextFrame > skippedCounter)
                {
                    skippedCounter++;

                    // При чтении последнего кадра обновляем отображаемую информацию.
                    if (!ReadCaptureFrame(skippedCounter == nextFrame))
                    {
                        // During playback a failed read counts as the end of the video: the timer
                        // stops, the state becomes Paused and the position returns to frame 0.
                        if (CurrentState == ViewModel.VideoState.Playing)
                        {
                            _timer.Stop();
                            CurrentState = ViewModel.VideoState.Paused;
                            CurrentFrame = 0;
                            // если достигли конца плейлиста уничтожаем и создаем заново _capture, чтобы сбросить кеш видео энджина 
                            if (_capture.GetCaptureProperty(CAP_PROP.CV_CAP_PROP_POS_MSEC) > 0)
                            {
                                // The capture is reopened only if it has moved past 0 ms, so
                                // decoding starts again from the beginning of the file.
                                try
                                {
                                    _capture.Dispose();
                                    _capture = new Capture(Source.LocalPath);
                                }
                                catch (Exception ex)
                                {
                                    BugReporter.Log(ex);
                                    // The error is logged and then rethrown to the dispatcher.
                                    throw;
                                }
                            }

                            return;
                        }
                    }
                }

                // While the flag is false, CurrentFrameChanged does no seek. A FrameChanged
                // handler that passes the number back therefore does not re-read the frame just
                // shown.
                _allowChangeFrame = false; // запрещаем вносить изменения в объект
                CurrentFrame = skippedCounter;
                _allowChangeFrame = true; // разрешаем вносить в объект
            }
        }

        // Метод обновляет интервал таймера (например, при изменении скорости воспроизведения).
        private void UpdateTimerInterval()
        {
            // Frames per tick = speed * interval in ms * fps / 1000. Example: 1.0 * 40 * 25 / 1000
            // = 1; 2.0 * 40 * 30 / 1000 = 2.4. While FrameRate is still 0 the increment is 0.
            _currentFrameIncrement = SpeedRatio*_timer.Interval.TotalMilliseconds*FrameRate/1000;
        }

        // Метод вызывается при смене номера текущего кадра.
        public void CurrentFrameChanged(DependencyPropertyChangedEventArgs e)
        {
            var newPos = (uint) e.NewValue;
            var oldPos = (uint) e.OldValue;

            if (_allowChangeFrame && _capture != null) // Проверка необходимости 
            {
                if (newPos != oldPos)
                {
                    // Storing the old position first lets UpdatePosition read the next frame
                    // straight from the stream, without seeking, when the step is exactly one.
                    _previousFrame = oldPos;
                    UpdatePosition((uint) e.NewValue);

                    // Casting the unsigned difference to int gives the signed step. For example, 3
                    // - 5 gives -2, so jumps in both directions are caught.
                    if (Math.Abs((int) (newPos - oldPos)) > 1)
                    {
                        CurrentFrame = newPos; // смена текущего кадра для открытия видео ?!
                    }

                    // Brings the timer's fractional counter back in line with CurrentFrame, so
                    // playback continues from here.
                    _currentFrameValue = CurrentFrame;
                }
            }
        }

        // Считывает очередной кадр при воспроизведении видео.
        private bool ReadCaptureFrame(bool updateSource = true)
        {
            if (_capture == null)
            {
                return false;
            }

            // QueryFrame moves the capture forward by one frame; null means there are no more
            // frames.
            using (Image<Bgr, byte> image = _capture.QueryFrame())
            {
                if (image == null)
                {
                    return false;
                }

                // With updateSource false, the frame is decoded only to move the capture forward.
                if (updateSource)
                {
                    // Copies _frameByteCount bytes into the view behind ImageSource, so the decoded frame
                    // must match the width and height read from MediaInfo.
                    Marshal.Copy(image.Bytes, 0, _memoryMap, (int) _frameByteCount);
                    ((InteropBitmap) ImageSource).Invalidate();
                }
            }

            return true;
        }

        // Метод начинает воспроизведение видео.
        public void Play()
        {
            // Without an open capture, Play does nothing and the state stays as it was.
            if (_capture != null)
            {
                _timer.Start();
                CurrentState = ViewModel.VideoState.Playing;
            }
        }

        // Метод ставит видеопоток на паузу.
        public void Pause()
        {
            _timer.Stop();
            CurrentState = ViewModel.VideoState.Paused;
        }

        // Метод останавливает воспроизведение видео.
        public void Stop()
        {
            _timer.Stop();
            // Stop resets the position to 0 and reports Stopped, but the capture stays open.
            CurrentFrame = 0;
            CurrentState = ViewModel.VideoState.Stopped;
        }

        # region Seek

        // Метод устанавливает текущий кадр в переданный по параметру.
        public void UpdatePosition(uint requiredFrame)
        {
            if (_capture == null)
            {
                return;
            }

            // Example: 10 s at 25 fps gives 250 frames, so requests for frame 249 or later are
            // ignored.
            var captureLength = ConvertToFrame(Duration.TotalMilliseconds);

            if (requiredFrame >= captureLength - 1)
            {
                return;
            }

            if (_previousFrame == requiredFrame)
            {
                return;
            }

            lock (_seekLock)
            {
                // The next frame is read straight from the stream. Any other jump seeks by time;
                // for example, frame 50 at 25 fps is 2000 ms.
                if (requiredFrame - _previousFrame != 1)//Кадр для показа следующий - нет смысла двигать поток
                {
                    _capture.SetCaptureProperty(CAP_PROP.CV_CAP_PROP_POS_MSEC, ConvertToTime((requiredFrame)));
                }
            }

            // Reads and shows the frame at the new position, which moves the capture on by one.
            ReadCaptureFrame();
        }

        # endregion

        // Метод вызывается при изменении свойства зависимости "Source".
        private static void SourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Создание обертки ассоциированной с текущим плеером видео.
            var wrapper = (EmguPlayer) d;

            // Setting the same non-null Uri object again is ignored. A null source always goes on
            // to close the current video.
            if ((e.NewValue == e.OldValue) && (e.NewValue != null))
            {
                return;
            }

            // Если поступила команда на открытие нового видео, предыдущее останавливаем и закрываем.
            wrapper.Stop();

            // The old capture and memory section are released, and the new ones created,
            // synchronously on the dispatcher thread.
            wrapper.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                // Удаление предыдущего объекта Capture.
                if (wrapper._capture != null)
                {
                    wrapper.DestroyMemorySection();
                    wrapper._capture.Dispose();
                    wrapper._capture = null;
                }

                // Установка нового источника видео.
                if (e.NewValue == null)
                {
                    return;
                }

                var sourceUri = e.NewValue as Uri;
                if (sourceUri == null)
                {
                    return;
                }

                try
                {
                    // If opening fails, the error is logged and the player is left without a
                    // capture.
                    wrapper._capture = new Capture(sourceUri.LocalPath);
                }
                catch (Exception ex)
                {
                    BugReporter.Log(ex);
                    if (wrapper._capture != null)
                    {
                        wrapper._capture.Dispose();
                    }
                    wrapper._capture = null;

                    return;
                }

                // Получение информации о видео.
                var mi = new MediaInfoLib.MediaInfo();
                var open = mi.Open(sourceUri.LocalPath);

                // A positive result from Open is taken as success; otherwise the method returns
                // before any memory map is built.
                if (open > 0) // Если мы смогли считать информацию.
                {
                    // The frame rate is parsed with en-US rules, so a value such as 29.970 reads
                    // the same under any user culture.
                    CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");

                    // Ширина
                    mi.Option("Inform", "Video;%Width%");
                    wrapper.VideoWidth = uint.Parse(mi.Inform());

                    // Высота
                    mi.Option("Inform", "Video;%Height%");
                    wrapper.VideoHeight = uint.Parse(mi.Inform());

                    // Частота кадров
                    mi.Option("Inform", "Video;%FrameRate%");
                    wrapper.FrameRate = double.Parse(mi.Inform(), culture);

                    // Длительность
                    mi.Option("Inform", "Video;%Duration%");
                    // The duration value is taken as milliseconds.
                    wrapper.Duration = TimeSpan.FromMilliseconds((double.Parse(mi.Inform(), culture)));

                    // The per-tick increment depends on FrameRate, so it is worked out again once
                    // the rate is known.
                    wrapper.UpdateTimerInterval();
                    mi.Close();
                }
                else
                {
                    wrapper._capture.Dispose();
                    wrapper._capture = null;
                    return;
                }

                // Если удалось полуить информацию о видео, меняем текущее разрешение. 
                if ((wrapper.VideoWidth > 0) && (wrapper.VideoHeight > 0))
                {
                    // Создание объекта файла в памяти и проецирование его 
                    // в адресное пространство текущего процесса.
                    wrapper.CreateMemoryMap();

                    // Подготовка плеера к показу.
                    wrapper.CurrentFrame = 1;
                    // Playback starts on frame 1, and the timer counter is set to match it.
                    wrapper._currentFrameValue = wrapper.CurrentFrame;
                }
                else
                {
                    // Without a known size no memory map can be built, so the capture is released.
                    wrapper._capture.Dispose();
                    wrapper._capture = null;
                }
            }));
        }

        // Метод используется для создания объекта в памяти, в котором мы будем сохранять кадры видео
        private void CreateMemoryMap()
        {
            PixelFormat format = PixelFormats.Bgr24; // 24 бита 1 пиксель 

            // Bgr24 uses 3 bytes per pixel, so 1920 x 1080 gives 6,220,800 bytes.
            _frameByteCount = (uint) (VideoWidth*VideoHeight*format.BitsPerPixel/8);

            try
            {
                // Создаем область памяти
                _memorySection = CreateFileMapping(new IntPtr(-1),
                                                   IntPtr.Zero,
                                                   0x04,
                                                   0,
                                                   (int) _frameByteCount,
                                                   null);

                _memoryMap = MapViewOfFile(_memorySection,
                                           (uint) 983071,
                                           0,
                                           0,
                                           _frameByteCount);

                // The bitmap reads its pixels from the same section, so copying into _memoryMap
                // changes what it shows. Stride is width * 3, for example 5760 for 1920 pixels.
                ImageSource = Imaging.CreateBitmapSourceFromMemorySection(
                    _memorySection,
                    (int) VideoWidth,
                    (int) VideoHeight,
                    format,
                    (int) (VideoWidth*format.BitsPerPixel/8),
                    0) as InteropBitmap;
            }
            catch (Exception ex)
            {
                // On failure the error is only logged, and ImageSource may stay null.
                BugReporter.Log(ex);
            }
        }

        // Метод для удаления объекта (к которому идет проецирование) из памяти.
        private void DestroyMemorySection()
        {
            // Nothing is released while no view has been mapped.
            if (_memoryMap != (IntPtr) 0)
            {
                try
                {
                    UnmapViewOfFile(_memoryMap);
                    CloseHandle(_memorySection);
                }
                catch (Exception ex)
                {
                    BugReporter.Log(ex);
                }
            }
        }
        #endregion

        #region Dll import

        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes,
                                                      int flProtect, int dwMaximumSizeLow,
                                                      int dwMaximumSizeHigh, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess,
                                                  uint dwFileOffsetHigh, uint dwFileOffsetLow,
                                                  uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
        #endregion

        #region Private Fields

        // Объект-тред, который контролирует воспроизведение видео.
        private readonly DispatcherTimer _timer;

        // Любой доступ к полям объекта EmguCV.Capture должен быть в критической секции,  
        // чтобы избежать ситуации выброса исключения в момент чтения кадра.
        private readonly object _seekLock = new object();

        // Предоставляет доступ к кадрам на определенный момент времени видео ролика.
        private Capture _capture;

        // Хендл указывающий на блок памяти в общей памяти. 
        private IntPtr _memorySection;

        // Хендл указывающий на блок памяти в области адресного пространства данного процесса.
        private IntPtr _memoryMap;

        // Размер последнего считанного кадра видеоролика в байтах.
        private uint _frameByteCount;

        // Вычисляемый (дробью) номер кадра, которые будет считан таймером.
        // Обеспечиваем переход на следующий кадр.
        private double _currentFrameValue;

        // Значения на которое увеличивается _currentFrameValue в течении одного интервала таймера.
        private double _currentFrameIncrement;

        // Текущий кадр
        private uint _currentFrame;

        // Соотношение скорости воспроизведения к обычной
        private double _speedRatio = 1.0;

        // Кадр перед отпусканием вьюпорта от текущего кадра
        private uint _previousFrame;

        //Разрешает менять текущий кадр у плеера
        private bool _allowChangeFrame = true;

        //Текущее состояние плейера
        private ViewModel.VideoState _currentState;

        #endregion

        #region Dependency properties

        // Кадр, который отображается на данный момент.
        public static DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof (ImageSource), typeof (EmguPlayer), new PropertyMetadata(null));

        // Ссылка на источник видео.
        public static DependencyProperty SourceProperty =
            DependencyProperty.Register(
                "Source", typeof (Uri), typeof (EmguPlayer),
                new PropertyMetadata(null, SourcePropertyChanged));
        #endregion

        #region Convert Methods

        // Метод конертирует изображение, хранимое в памяти в формат, передаваемый в элемент Image.
        public static BitmapSource ToBitmapSource(IImage image)
        {
            using (System.Drawing.Bitmap bitmap = image.Bitmap)
            {
                // GetHbitmap creates a GDI bitmap that must be freed with DeleteObject.
                // CreateBitmapSourceFromHBitmap copies the pixels, so the bitmap can be deleted
                // right after.
                IntPtr ptr = bitmap.GetHbitmap();

                BitmapSource bSrc = Imaging.CreateBitmapSourceFromHBitmap(ptr,
                                                                          IntPtr.Zero,
                                                                          Int32Rect.Empty,
                                                                          BitmapSizeOptions.FromEmptyOptions());

                DeleteObject(ptr);
                return bSrc;
            }
        }

        // Метод вычисляет время в мсек соответствующее заднному номеру кадра.
        public double ConvertToTime(double currFrame)
        {
            // Example: frame 50 at 25 fps gives 2000 ms.
            return currFrame*1000/FrameRate;
        }

        // Метод выисляет номер кадра по времени в мсек.
        public uint ConvertToFrame(double currTime)
        {
            // The result is cut down to a whole number: 10,020 ms at 25 fps gives 250.5, which
            // becomes 250.
            return (uint) ((currTime*FrameRate)/1000);
        }
        #endregion
    }
}
