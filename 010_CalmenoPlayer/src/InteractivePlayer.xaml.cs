using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Calmeno.Api;
using Calmeno.Editor.ViewModel;
using Calmeno.IO;
using Calmeno.Markup;
using Calmeno.Player.ActiveObjectHandler;
using Calmeno.Player.Api.Implementation;
using Calmeno.Player.Extensions;
using Calmeno.Player.Statistics;

namespace Calmeno.Player
{
    /// <summary>
    /// The interactive player: plays the first video of a project, runs its start scenario and
    /// makes its active objects answer the mouse. It takes the video's size, so player
    /// coordinates are video pixels, the coordinates the project keeps.
    /// </summary>
    public partial class InteractivePlayer : UserControl
    {
        /// <summary>
        /// How long the click marker stays: its three rings' 1.5 s cycles, started 0.5 s apart.
        /// </summary>
        private static readonly TimeSpan VisualMarkerTime = TimeSpan.FromSeconds(2.5);

        /// <summary>
        /// Given this control; what it exposes to other code is defined elsewhere.
        /// </summary>
        internal IPlayer _iPlayer;
        /// <summary>
        /// The markup of the current frame: the object id in each grid cell, 0 for none, and the
        /// markers that place static visuals; UpdateFrame clears and refills it on every new frame.
        /// </summary>
        internal MarkupMatrix _matrix;
        /// <summary>
        /// One builder reused for every statistics message; SendStatistics clears it before each
        /// use.
        /// </summary>
        internal StatisticsStringBuilder _statisticsStringBuilder;
        /// <summary>
        /// Grows by one with each popup, sidebar or picture shown, so the one shown last lies on
        /// top.
        /// </summary>
        internal int _currentZIndex;

        private readonly ScenarionEngine _scenarioEngine;
        private readonly CoordinateConverter _coordinateConverter;
        private readonly ActiveObjectHandlerBase[] _handlers;
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// One visual per active object, made on first use; OpenAvs empties these dictionaries
        /// together with CanvasVisualObjects so that no entry outlives its element.
        /// </summary>
        private readonly Dictionary<ActiveObject, CalmenoPopup> _popups = new Dictionary<ActiveObject, CalmenoPopup>();
        private readonly Dictionary<ActiveObject, CalmenoSidebar> _sidebars = new Dictionary<ActiveObject, CalmenoSidebar>();
        private readonly Dictionary<ActiveObject, CalmenoPicture> _pictures = new Dictionary<ActiveObject, CalmenoPicture>();
        /// <summary>
        /// Objects whose marker lies in the current frame's markup; entering the set marks a static
        /// visual as newly shown, leaving it hides the visual.
        /// </summary>
        private readonly HashSet<ActiveObject> _staticShown = new HashSet<ActiveObject>();
        private VideoFile _video;
        /// <summary>
        /// The object under the mouse at the last move, so hover behaviours fire once on entering
        /// an object, not on every move over it.
        /// </summary>
        private ActiveObject _activeObjectUnderMouse;
        private VisualMarker _visualMarker;
        private DateTime _visualMarkerShown;

        public event EventHandler CurrentAvsChanged;
        public event EventHandler CurrentFrameChanged;

        public IStatisticsManager StatisticsManager { get; private set; }

        public AvsProject CurrentAvs { get; private set; }

        public uint CurrentFrame { get; private set; }

        public TimeSpan Position
        {
            get { return MediaElementVideo.Position; }
            set { MediaElementVideo.Position = value; }
        }

        /// <summary>
        /// Opens the project file and starts playing it.
        /// </summary>
        public InteractivePlayer(string fileName, IStatisticsManager statisticsManager)
        {
            InitializeComponent();

            StatisticsManager = statisticsManager;
            _iPlayer = new PlayerImplementation(this);
            _matrix = new MarkupMatrix();
            _statisticsStringBuilder = new StatisticsStringBuilder();
            // InitializeComponent must already have run, because the converter, handlers and
            // OpenAvs use the named elements of the XAML.
            _coordinateConverter = new CoordinateConverter(this);
            _scenarioEngine = new ScenarionEngine(this);
            _handlers = new ActiveObjectHandlerBase[] { new ToolTipPopulator(this, BorderToolTip) };

            // 40 ms gives 25 ticks a second; OpenAvs runs before Start so that no tick finds
            // _video unset.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };
            _timer.Tick += Timer_Tick;

            // GetFullPath makes a command-line name relative to the working directory absolute,
            // which the Uri needs.
            OpenAvs(new Uri(Path.GetFullPath(fileName)));
            _timer.Start();
        }

        #region Playback

        public void Play()
        {
            MediaElementVideo.Play();
        }

        public void Pause()
        {
            MediaElementVideo.Pause();
        }

        /// <summary>
        /// The start of the frame, rounded up to whole ticks so that the frame of the position is
        /// the frame again.
        /// </summary>
        public TimeSpan ConvertToPosition(uint frame)
        {
            // At 25 fps, frame 3 gives 3 × 10,000,000 / 25 = 1,200,000 ticks (0.12 s), and
            // UpdateFrame turns 1,200,000 × 25 / 10,000,000 back into 3.
            return TimeSpan.FromTicks((long)Math.Ceiling(frame * TimeSpan.TicksPerSecond / _video.FrameRate));
        }

        public void GoToFrame(uint frame)
        {
            Position = ConvertToPosition(frame);
            // The frame is read back from the new position at once, so markup and events follow
            // the jump before the next tick.
            UpdateFrame(false);
        }

        public void PerformActiveObjectClick(uint activeObjectID)
        {
            // An ID that no active object has is ignored.
            ActiveObject activeObject = CurrentAvs.ActiveObjects.FirstOrDefault(ao => ao.ID == activeObjectID);
            if (activeObject != null)
                PerformClick(activeObject);
        }

        /// <summary>
        /// Goes over to another project: parameters name its file, relative to this project's.
        /// </summary>
        public void PerformAvsTransition(string parameters)
        {
            // Resolved before OpenAvs moves the base address, so the path is taken relative to the
            // project playing now.
            OpenAvs(ApiHelper.UriResolver.ResolveUri(parameters));
        }

        private void OpenAvs(Uri uri)
        {
            // Set first, so that later resolution, including a following project transition, is
            // relative to this file.
            ApiHelper.UriResolver.SetBaseUri(uri);
            AvsProject avs;
            using (Stream stream = File.OpenRead(uri.LocalPath))
            {
                avs = Reader.Read(stream);
            }
            // Reader gives null for a file it can't read.
            if (avs == null)
                throw new InvalidDataException("The player can't read the project file " + uri.LocalPath);

            CurrentAvs = avs;
            // Only the first video plays; its size becomes the control's size, so the screen
            // coordinates are video pixels.
            _video = avs.Videos[0];
            Width = _video.VideoWidth;
            Height = _video.VideoHeight;
            // The matrix takes the grid's cell counts, so a cell covers the video size divided by
            // the grid size.
            _matrix.Width = (int)_video.GridSizeX;
            _matrix.Height = (int)_video.GridSizeY;

            // The visuals belong to the previous project's objects, so they and their caches go
            // before the new project shows anything.
            CanvasVisualObjects.Children.Clear();
            _popups.Clear();
            _sidebars.Clear();
            _pictures.Clear();
            _staticShown.Clear();

            MediaElementVideo.Source = _video.Uri;
            _scenarioEngine.Reset();
            // Forced, because the computed frame can equal the old CurrentFrame (both 0, say) and
            // the new markup must still be decoded.
            UpdateFrame(true);
            if (CurrentAvsChanged != null)
                CurrentAvsChanged(this, EventArgs.Empty);

            SendStatistics(StatisticsObjectType.Video, _video.VideoName, _video.ID);
            Play();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The frame is brought up to date first so the scenario engine and the expiry checks
            // work on the current frame.
            UpdateFrame(false);
            _scenarioEngine.ProcessTimerTick();
            HideExpired();
        }

        /// <summary>
        /// Takes the frame of the position; on a new frame decodes its markup into the matrix.
        /// </summary>
        private void UpdateFrame(bool force)
        {
            // The floor of the position in frames: 0.13 s at 25 fps is 1,300,000 × 25 / 10,000,000
            // = 3.25, so frame 3.
            uint frame = (uint)(Position.Ticks * _video.FrameRate / TimeSpan.TicksPerSecond);
            if (frame == CurrentFrame && !force)
                return;

            CurrentFrame = frame;
            _matrix.Clear();
            Editor.ViewModel.Frame markup = _video.Frames.GetMarkupFrame(frame);
            // Where no markup frame covers the frame, the matrix stays empty, so no object answers
            // the mouse and every static visual is hidden.
            if (markup != null)
                _matrix.Decode(markup.ObjectMapList);

            UpdateStaticObjects();
            if (CurrentFrameChanged != null)
                CurrentFrameChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Mouse

        private ActiveObject GetActiveObject(Point position)
        {
            Point cell = _coordinateConverter.ScreenToMatrix(position);
            // Matrix value 0 means no object; an id with no matching active object also gives
            // null.
            uint id = _matrix[(int)cell.X, (int)cell.Y];
            return id == 0 ? null : CurrentAvs.ActiveObjects.FirstOrDefault(ao => ao.ID == id);
        }

        private void CanvasVideo_MouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(this);
            ActiveObject activeObject = GetActiveObject(position);
            foreach (ActiveObjectHandlerBase handler in _handlers)
                handler.Process(activeObject, position);

            // Hover behaviours fire only when the pointer enters a different object; the handlers
            // still get every move.
            if (activeObject != null && activeObject != _activeObjectUnderMouse)
                PerformBehaviours(activeObject, EnableBehaviour.OnHover);
            _activeObjectUnderMouse = activeObject;
        }

        private void CanvasVideo_MouseLeave(object sender, MouseEventArgs e)
        {
            foreach (ActiveObjectHandlerBase handler in _handlers)
                handler.Process(null, null);
            _activeObjectUnderMouse = null;
        }

        private void CanvasVideo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(this);
            ActiveObject activeObject = GetActiveObject(position);
            if (activeObject == null)
                return;

            // The click marker pulses where the viewer clicked.
            CanvasOverlay.Children.Remove(_visualMarker);
            // A fresh marker restarts its pulse; the old one is taken off first so only one shows.
            _visualMarker = new VisualMarker();
            Canvas.SetLeft(_visualMarker, position.X);
            Canvas.SetTop(_visualMarker, position.Y);
            CanvasOverlay.Children.Add(_visualMarker);
            // HideExpired removes the marker 2.5 s after this time.
            _visualMarkerShown = DateTime.Now;

            PerformClick(activeObject);
        }

        #endregion

        #region Active objects

        /// <summary>
        /// The object's behaviours set to the click, then its link.
        /// </summary>
        private void PerformClick(ActiveObject activeObject)
        {
            // Behaviours run before the link, so a pause or popup takes effect before a jump; an
            // Avs link then clears every visual when OpenAvs loads the new project.
            PerformBehaviours(activeObject, EnableBehaviour.OnClick);
            // Empty links send no statistics.
            if (activeObject.Type != ActiveObjectLinkType.Empty)
                SendStatistics(StatisticsObjectType.Link, activeObject.Title, activeObject.ID);

            switch (activeObject.Type)
            {
                case ActiveObjectLinkType.Frame:
                    GoToFrame(activeObject.ToFrameNumber);
                    break;
                // A scenario link only moves playback to the scenario's first frame.
                case ActiveObjectLinkType.Scenario:
                    GoToFrame(activeObject.Scenario.FirstFrame);
                    break;
                case ActiveObjectLinkType.Web:
                    CustomHyperlinkButton.Navigate(new Uri(activeObject.URL), "_blank");
                    break;
                case ActiveObjectLinkType.Avs:
                    PerformAvsTransition(activeObject.URL);
                    break;
            }
        }

        private void PerformBehaviours(ActiveObject activeObject, EnableBehaviour behaviour)
        {
            // Each behaviour fires only when its trigger equals the one passed; Static ones are
            // left to UpdateStaticObjects.
            if (activeObject.PauseMouseBehaviour == behaviour)
                Pause();
            if (activeObject.PopupBehaviour == behaviour)
                ShowPopup(activeObject, new Point(activeObject.PopupLeftTopX, activeObject.PopupLeftTopY), null);
            if (activeObject.SidebarBehaviour == behaviour)
                ShowSidebar(activeObject);
            if (activeObject.PictureBehaviour == behaviour)
                ShowPicture(activeObject, new Point(activeObject.PicturePosX, activeObject.PicturePosY));
        }

        /// <summary>
        /// Static popups, sidebars and pictures show while the frame's markup holds a marker of
        /// their object, placed at it as the editor draws them (a popup's anchor is the marker of
        /// the negated id, where there is one).
        /// </summary>
        private void UpdateStaticObjects()
        {
            foreach (ActiveObject activeObject in CurrentAvs.ActiveObjects)
            {
                // Object 7 is placed by the marker with id 7, and the marker with id -7, if any,
                // anchors its popup.
                Marker marker = _matrix.Markers.FirstOrDefault(m => m.IdActiveObject == (long)activeObject.ID);
                if (marker == null)
                {
                    if (_staticShown.Remove(activeObject))
                        HideStatic(activeObject);
                    continue;
                }

                // isNew is true only on the first frame of a run in which the marker is present;
                // later frames only move the visuals without showing them again or raising them.
                bool isNew = _staticShown.Add(activeObject);
                Point location = _coordinateConverter.MatrixToScreen(new Point(marker.X, marker.Y));
                if (activeObject.PopupBehaviour == EnableBehaviour.Static)
                {
                    Marker anchor = _matrix.Markers.FirstOrDefault(m => m.IdActiveObject == -(long)activeObject.ID);
                    ShowPopup(activeObject, location, anchor == null ? location : _coordinateConverter.MatrixToScreen(new Point(anchor.X, anchor.Y)), isNew);
                }
                // A sidebar has no position, so it is shown only once per run.
                if (activeObject.SidebarBehaviour == EnableBehaviour.Static && isNew)
                    ShowSidebar(activeObject);
                if (activeObject.PictureBehaviour == EnableBehaviour.Static)
                    ShowPicture(activeObject, location, isNew);
            }
        }

        private void HideStatic(ActiveObject activeObject)
        {
            // Only Static visuals that were made are hidden; hover or click ones keep their own
            // timing.
            if (activeObject.PopupBehaviour == EnableBehaviour.Static && _popups.ContainsKey(activeObject))
                _popups[activeObject].Visibility = Visibility.Collapsed;
            if (activeObject.SidebarBehaviour == EnableBehaviour.Static && _sidebars.ContainsKey(activeObject))
                _sidebars[activeObject].Visibility = Visibility.Collapsed;
            if (activeObject.PictureBehaviour == EnableBehaviour.Static && _pictures.ContainsKey(activeObject))
                _pictures[activeObject].Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Popups and pictures with a display time close that many seconds after they were last
        /// shown or moved over; so does the click marker after its pulse.
        /// </summary>
        private void HideExpired()
        {
            DateTime now = DateTime.Now;
            foreach (CalmenoPopup popup in _popups.Values)
            {
                // A display time of 0 or less keeps the visual until something else hides it; with
                // 5, a popup last shown at 10:00:00 collapses on the first tick after 10:00:05.
                if (popup.ActiveObject.PopupDisplayTime > 0 && (now - popup.LastShowTime).TotalSeconds > popup.ActiveObject.PopupDisplayTime)
                    popup.Visibility = Visibility.Collapsed;
            }
            foreach (CalmenoPicture picture in _pictures.Values)
            {
                if (picture.ActiveObject.PictureDisplayTime > 0 && (now - picture.LastShowTime).TotalSeconds > picture.ActiveObject.PictureDisplayTime)
                    picture.Visibility = Visibility.Collapsed;
            }
            if (_visualMarker != null && now - _visualMarkerShown > VisualMarkerTime)
            {
                CanvasOverlay.Children.Remove(_visualMarker);
                _visualMarker = null;
            }
        }

        /// <summary>
        /// Shows the object's popup at location (made once, then shown again); a null anchor is
        /// the object's own anchor. show false only moves a popup already shown.
        /// </summary>
        private void ShowPopup(ActiveObject activeObject, Point location, Point? anchorPoint, bool show = true)
        {
            CalmenoPopup popup = GetVisualObject(_popups, activeObject, () =>
            {
                CalmenoPopup created = new CalmenoPopup(this, activeObject);
                SetContent(created.Browser, activeObject.LinkInPopup, activeObject.PopupContent);
                return created;
            });

            bool isPercent = activeObject.PopupSizeType == VisualObjectSizeType.Percent;
            // A percent size is taken of the player's size: PopupWidth 50 on a 640-pixel video
            // gives 320 pixels.
            popup.Width = isPercent ? activeObject.PopupWidth / 100.0 * Width : activeObject.PopupWidth;
            popup.Height = isPercent ? activeObject.PopupHeight / 100.0 * Height : activeObject.PopupHeight;
            popup.Left = location.X;
            popup.Top = location.Y;
            // Without an anchor point the popup draws its own shape; with one it draws its shape
            // toward that point.
            if (anchorPoint == null)
                popup.SetPopupFigure();
            else
                popup.SetPopupFigure(anchorPoint.Value);

            if (show)
            {
                popup.Visibility = Visibility.Visible;
                popup.LastShowTime = DateTime.Now;
                // Raising the z-index puts the popup shown last on top of the others.
                popup.ZIndex = ++_currentZIndex;
            }
        }

        private void ShowSidebar(ActiveObject activeObject)
        {
            CalmenoSidebar sidebar = GetVisualObject(_sidebars, activeObject, () =>
            {
                CalmenoSidebar created = new CalmenoSidebar(this, activeObject);
                SetContent(created.Browser, activeObject.LinkInSidebar, activeObject.SidebarContent);
                return created;
            });

            // Updated and raised on every call, not only when made.
            sidebar.UpdateSidebar();
            sidebar.ZIndex = ++_currentZIndex;
            sidebar.Show();
        }

        private void ShowPicture(ActiveObject activeObject, Point location, bool show = true)
        {
            CalmenoPicture picture = GetVisualObject(_pictures, activeObject,
                () => new CalmenoPicture(this, activeObject) { Width = activeObject.PictureWidth, Height = activeObject.PictureHeight });

            picture.Left = location.X;
            picture.Top = location.Y;
            if (show)
            {
                picture.Visibility = Visibility.Visible;
                picture.LastShowTime = DateTime.Now;
                picture.ZIndex = ++_currentZIndex;
            }
        }

        /// <summary>
        /// The object's popup, sidebar or picture, made and placed over the video the first time.
        /// </summary>
        private T GetVisualObject<T>(Dictionary<ActiveObject, T> visualObjects, ActiveObject activeObject, Func<T> create)
            where T : UIElement
        {
            T visualObject;
            // The factory runs once per object; later calls return the cached element with its
            // content already set.
            if (!visualObjects.TryGetValue(activeObject, out visualObject))
            {
                visualObject = create();
                visualObjects.Add(activeObject, visualObject);
                // Added to the canvas together with the cache, so OpenAvs can clear both at once.
                CanvasVisualObjects.Children.Add(visualObject);
            }
            return visualObject;
        }

        /// <summary>
        /// Link (and service) content is a page address; other content is HTML with a body, or
        /// else timed subtitles: elements with start and end frames, each holding a url or html.
        /// </summary>
        private static void SetContent(InteractiveBrowser browser, bool isLink, string content)
        {
            // Empty content leaves the browser as it was made.
            if (string.IsNullOrEmpty(content))
                return;

            // The test for "<body" ignores case; content without it is taken as subtitles.
            if (isLink)
                browser.SetContentUrl(content);
            else if (content.IndexOf("<body", StringComparison.OrdinalIgnoreCase) >= 0)
                browser.SetContentHtml(content);
            else
                browser.SetContentSubtitles(content);
        }

        private void SendStatistics(StatisticsObjectType objectType, string objectName, uint objectID)
        {
            // Clearing first keeps fields of the previous message out of this one.
            _statisticsStringBuilder.Clear();
            _statisticsStringBuilder.ObjectType = objectType;
            _statisticsStringBuilder.ObjectName = objectName;
            _statisticsStringBuilder.ObjectID = objectID;
            StatisticsManager.Send(_statisticsStringBuilder.ToString());
        }

        #endregion
    }
}
