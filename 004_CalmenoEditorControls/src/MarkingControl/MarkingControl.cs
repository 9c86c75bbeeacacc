/*
 * Stacks a markup canvas and a visual-objects canvas inside a centred inner grid that is sized to
 * the media element. A hit-test-invisible cursor canvas sits above them, and the control clips
 * itself to its own bounds. The constructor binds the dependency properties to paths on the
 * inherited DataContext: current tool, selected video, the selected frame's object map list and
 * the selected active object. Their change callbacks move event subscriptions, give the current
 * tool a reference back to this control and re-raise plain events. When the tool is cleared or an
 * object is selected, one of three selection tools created in the constructor is chosen by popup,
 * sidebar, picture priority on the object's Static behaviours. A left click picks an active object
 * from a clicked path's tag or from the markup canvas's id matrix, but only while no other tool is
 * current.
 */
namespace Calmeno.Editor.Controls.MarkingControl
{
    using Markup;
    using Tools;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Shapes;
    using ViewModel;

    using Brushes = System.Windows.Media.Brushes;
    using Path = System.Windows.Shapes.Path;
    using System.Collections.Specialized;
    using Calmeno.Markup;

    /// <summary>
    /// A control that allows you to markup images with shapes.
    /// </summary>
    public class MarkingControl : Grid
    {
        #region Dependency Properties

        /// <summary>
        /// Specifies the element that is to be marked-up.
        /// </summary>
        public static readonly DependencyProperty MediaElementProperty = DependencyProperty.Register("MediaElement", typeof(Control), typeof(MarkingControl), new PropertyMetadata(null, MediaElementPropertyChanged));

        /// <summary>
        /// Specifies whether to show a pixel grid when zooming in.
        /// </summary>
        public static readonly DependencyProperty ShowPixelGridProperty = DependencyProperty.Register("ShowPixelGrid", typeof(bool), typeof(MarkingControl), new PropertyMetadata(false, ShowPixelGridPropertyChanged));

        /// <summary>
        /// The tool used to markup the image.
        /// </summary>
        public static readonly DependencyProperty CurrentMarkupToolProperty = DependencyProperty.Register(
            "CurrentMarkupTool", typeof(MarkupToolBase), typeof(MarkingControl), new PropertyMetadata(null, CurrentMarkupToolPropertyChanged));

        /// <summary>
        /// Defaults to 1.0 and has no change callback, so setting it only stores the value for
        /// readers elsewhere.
        /// </summary>
        public static readonly DependencyProperty TrackingSpeedProperty = DependencyProperty.Register("TrackingSpeed", typeof(double), typeof(MarkingControl), new PropertyMetadata(1.0));

        /// <summary>
        /// Bound in the constructor to ActiveObjects.SelectedItem; its callback may replace
        /// CurrentMarkupTool before raising SelectedActiveObjectChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedActiveObjectProperty = DependencyProperty.Register("SelectedActiveObject", typeof(ActiveObject), typeof(MarkingControl), new PropertyMetadata(null, SelectedActiveObjectPropertyChanged));

        /// <summary>
        /// Bound to the selected frame's ObjectMapList of the selected video; a change only raises
        /// CurrentObjectMapListChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentObjectMapListProperty = DependencyProperty.Register("CurrentObjectMapList", typeof(ObjectMapList), typeof(MarkingControl), new PropertyMetadata(null, CurrentObjectMapListPropertyChanged));

        /// <summary>
        /// Bound to Videos.SelectedItem; the callback moves the Frames.CollectionChanged
        /// subscription from the old video to the new one.
        /// </summary>
        public static readonly DependencyProperty SelectedVideoProperty = DependencyProperty.Register("SelectedVideo",
           typeof(VideoFile), typeof(MarkingControl), new PropertyMetadata(null, SelectedVideoPropertyChanged));
        /// <summary>
        /// Leaving the AutoTracking state stops an auto tracking tool, if one is current.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty = DependencyProperty.Register("CurrentState",
            typeof(VideoState), typeof(MarkingControl), new PropertyMetadata(VideoState.Stopped, CurrentStatePropertyChanged));
        #endregion
        #region Private/Backing Properties

        /// <summary>
        /// Inner grid centred in this control that hosts both canvases; MediaElement_SizeChanged
        /// sets its width and height to the media element's actual size.
        /// </summary>
        private Grid _layoutRoot;
        /// <summary>
        /// Assigned to this.Clip in the constructor; each layout pass resets its rectangle to the
        /// control's actual size so nothing draws outside the control.
        /// </summary>
        private RectangleGeometry _clipRect;

        /// <summary>
        /// These four events carry EventArgs.Empty with this control as sender, so subscribers must
        /// read the new values from the properties.
        /// </summary>
        public event EventHandler SelectedActiveObjectChanged;
        public event EventHandler CurrentObjectMapListChanged;
        public event EventHandler FramesCollectionChanged;
        public event EventHandler CurrentMarkupToolChanged;



        /// <summary>
        /// Created once in the constructor and reused; the click handler compares against these
        /// exact instances to decide whether object picking is allowed.
        /// </summary>
        private PopupSelectionTool _defaultPopupSelectionTool;
        private SidebarSelectionTool _defaultSidebarSelectionTool;
        private PictureSelectionTool _defaultPictureSelectionTool;
        #endregion

        public double TrackingSpeed
        {
            get { return (double)GetValue(TrackingSpeedProperty); }
            set { SetValue(TrackingSpeedProperty, value); }
        }

        private CanvasMarkup _canvasMarkup;
        /// <summary>
        /// Created in the constructor with a reference to this control; its Matrix maps canvas
        /// pixels to object ids for click picking.
        /// </summary>
        public CanvasMarkup CanvasMarkup { get => _canvasMarkup; set => _canvasMarkup = value; }

        private CanvasVisualObjects _canvasVisualObjects;
        /// <summary>
        /// Set only in the constructor, after CanvasMarkup, so it sits above the markup canvas in
        /// the inner grid.
        /// </summary>
        public CanvasVisualObjects CanvasVisualObjects
        {
            get
            {
                return _canvasVisualObjects;
            }
            private set
            {
                _canvasVisualObjects = value;
            }
        }

        public MarkingControl()
        {
            // Create the root panel and add it to our control to host the media and the canvas
            _layoutRoot = new Grid();
            _layoutRoot.HorizontalAlignment = HorizontalAlignment.Center;
            _layoutRoot.VerticalAlignment = VerticalAlignment.Center;
            this.Children.Add(_layoutRoot);

            // Initialize marking panel
            this.CanvasMarkup = new CanvasMarkup(this);
            this.CanvasMarkup.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            this.CanvasMarkup.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            _layoutRoot.Children.Add(this.CanvasMarkup);

            // Initialize visual markup panel
            this.CanvasVisualObjects = new CanvasVisualObjects(this);
            this.CanvasVisualObjects.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            this.CanvasVisualObjects.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // A transparent brush, unlike a null background, is hit-testable, so clicks anywhere
            // on this canvas are delivered.
            this.CanvasVisualObjects.Background = new SolidColorBrush(Colors.Transparent);
            _layoutRoot.Children.Add(this.CanvasVisualObjects);

            // Added to this control rather than the inner grid, so it spans the whole control.
            // ZIndex 1000 keeps it above the inner grid, and disabling hit testing lets clicks
            // fall through to the canvases.
            CursorCanvas = new Canvas();
            CursorCanvas.SetValue(Canvas.ZIndexProperty, 1000);
            CursorCanvas.IsHitTestVisible = false;
            // CursorLocation moves the whole cursor canvas to the pointer, while CursorImageOffset
            // shifts the image within it.
            CursorLocation = new TranslateTransform();
            CursorCanvas.RenderTransform = CursorLocation;
            CursorCanvas.HorizontalAlignment = HorizontalAlignment.Left;
            CursorCanvas.VerticalAlignment = VerticalAlignment.Top;
            Children.Add(CursorCanvas);

            CursorImage = new Image();
            CursorCanvas.Children.Add(CursorImage);
            CursorImageOffset = new TranslateTransform();
            CursorImage.RenderTransform = CursorImageOffset;
            // Starts hidden; ShowCursorImage and HideCursorImage switch it by opacity.
            CursorCanvas.Opacity = 0;

            _clipRect = new RectangleGeometry();
            this.Clip = _clipRect;

            // Register bindings and event handlers
            this.SetBinding(CurrentMarkupToolProperty, new Binding("CurrentTool") { Mode = BindingMode.TwoWay });
            // If any step of this path is null the binding cannot resolve, and the property falls
            // back to null, which still raises CurrentObjectMapListChanged.
            this.SetBinding(CurrentObjectMapListProperty, new Binding("Videos.SelectedItem.Frames.SelectedItem.ObjectMapList"));
            this.SetBinding(SelectedActiveObjectProperty, new Binding("ActiveObjects.SelectedItem"));
            this.SetBinding(SelectedVideoProperty, new Binding("Videos.SelectedItem"));
            this.MouseMove += new MouseEventHandler(MarkingControl_MouseMove);
            this.LayoutUpdated += new EventHandler(MarkingControlLayoutUpdated);
            // Attached to this control, not to CanvasVisualObjects, so it receives left clicks
            // bubbling up from either canvas.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(CanvasVisualObjectsMouseLeftButtonDown);

            _defaultPictureSelectionTool = new PictureSelectionTool();
            _defaultPopupSelectionTool = new PopupSelectionTool();
            _defaultSidebarSelectionTool = new SidebarSelectionTool();
        }

        #region Property access

        public Control MediaElement
        {
            get { return (Control)GetValue(MediaElementProperty); }
            set { SetValue(MediaElementProperty, value); }
        }

        public bool ShowPixelGrid
        {
            get { return (bool)GetValue(ShowPixelGridProperty); }
            set { SetValue(ShowPixelGridProperty, value); }
        }

        public MarkupToolBase CurrentMarkupTool
        {
            get { return (MarkupToolBase)GetValue(CurrentMarkupToolProperty); }
            set { SetValue(CurrentMarkupToolProperty, value); }
        }

        #endregion
        /// <summary>
        /// Internal, so other code in this assembly can reach the cursor canvas, its image and both
        /// transforms created in the constructor.
        /// </summary>
        internal Canvas CursorCanvas { get; private set; }
        internal Image CursorImage { get; private set; }
        internal TranslateTransform CursorLocation { get; private set; }
        internal TranslateTransform CursorImageOffset { get; private set; }
        public ActiveObject SelectedActiveObject
        {
            get { return (ActiveObject)GetValue(SelectedActiveObjectProperty); }
            set { SetValue(SelectedActiveObjectProperty, value); }
        }
        public ObjectMapList CurrentObjectMapList
        {
            get { return (ObjectMapList)GetValue(CurrentObjectMapListProperty); }
            set { SetValue(CurrentObjectMapListProperty, value); }
        }

        public VideoFile SelectedVideo
        {
            get { return (VideoFile)GetValue(SelectedVideoProperty); }
            set { SetValue(SelectedVideoProperty, value); }
        }
        public VideoState CurrentState
        {
            get { return (VideoState)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        /// <summary>
        /// Only the move away from AutoTracking acts, and it does so whatever the new state is.
        /// </summary>
        static void CurrentStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When tracking ends, stop the auto tracking tool
            MarkingControl markControl = d as MarkingControl;

            // Direct unboxing is valid because the property is registered with type VideoState and
            // a VideoState default.
            VideoState _oldValue = (VideoState)e.OldValue;
            VideoState _newValue = (VideoState)e.NewValue;


            if (_oldValue == VideoState.AutoTracking)
            {
                // The is check also fails for null, so with no tool current, or a tool that isn't
                // an auto tracking tool, leaving AutoTracking does nothing.
                if (markControl.CurrentMarkupTool is AutoTrackingToolBase)
                {
                    (markControl.CurrentMarkupTool as AutoTrackingToolBase).StopMarking();
                }
            }
        }

        /// <summary>
        /// Moves the SizeChanged subscription from the old media element to the new one. Removal
        /// works with a fresh delegate because delegates for the same method and target compare
        /// equal. The canvases are not sized here; that waits for the element's next SizeChanged.
        /// </summary>
        static void MediaElementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkingControl _markingControl = (MarkingControl)d;
            if (e.NewValue != null)
            {

                Control _mediaElement = e.NewValue as Control;
                _mediaElement.SizeChanged += new SizeChangedEventHandler(_markingControl.MediaElement_SizeChanged);

            }
            if (e.OldValue != null)
            {

                Control _mediaElement = e.OldValue as Control;
                _mediaElement.SizeChanged -= new SizeChangedEventHandler(_markingControl.MediaElement_SizeChanged);

            }
        }

        /// <summary>
        /// Forwards the flag to the markup canvas; the field is assigned in the constructor, so it
        /// is set whenever this runs.
        /// </summary>
        static void ShowPixelGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            MarkingControl _markingControl = (MarkingControl)d;

            _markingControl._canvasMarkup.ShowPixelGrid = (bool)e.NewValue;

        }
        static void CurrentMarkupToolPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkingControl markControl = (MarkingControl)d;

            MarkupToolBase _oldTool = e.OldValue as MarkupToolBase;

            // Stop marking of current markup tool
            if (_oldTool != null)
            {
                // StopMarking runs while the old tool still holds this control; the reference is
                // cleared only afterwards.
                _oldTool.StopMarking();
                _oldTool.MarkingControl = null;
            }


            MarkupToolBase _newTool = e.NewValue as MarkupToolBase;
            // A non-null tool is only attached; the default-selection branch runs only when the
            // tool became null.
            if(_newTool != null)
            {
                _newTool.MarkingControl = markControl;
            }
            else
            {

                // With no selected object, or none of its behaviours set to Static, the tool stays
                // null. A board tool (no markup tool, so the binding gives null) stays current.
                if(markControl.SelectedActiveObject != null && !(AvsProject.CurrentProject.CurrentTool is ActiveObjectBoard.Tools.ActiveObjectBoardToolBase))
                {
                    if (markControl.SelectedActiveObject.PopupBehaviour == EnableBehaviour.Static)
                    {
                        // Example: the binding clears the tool and the selected object's popup is
                        // Static. This assignment re-enters the callback with old null and new
                        // popup tool, which attaches the tool and raises CurrentMarkupToolChanged.
                        // Because the binding is two-way, the choice is also written back to
                        // CurrentTool.
                        markControl.CurrentMarkupTool = markControl._defaultPopupSelectionTool;
                        markControl._defaultPopupSelectionTool.MarkingControl = markControl;
                    }
                    else if (markControl.SelectedActiveObject.SidebarBehaviour == EnableBehaviour.Static)
                    {
                        markControl.CurrentMarkupTool = markControl._defaultSidebarSelectionTool;
                        markControl._defaultSidebarSelectionTool.MarkingControl = markControl;
                    }
                    else if (markControl.SelectedActiveObject.PictureBehaviour == EnableBehaviour.Static)
                    {
                        markControl.CurrentMarkupTool = markControl._defaultPictureSelectionTool;
                        markControl._defaultPictureSelectionTool.MarkingControl = markControl;
                    }
                }

            }


            

            // After a nested reassignment like the one above, this raises CurrentMarkupToolChanged
            // a second time, reporting the same new tool.
            if (markControl.CurrentMarkupToolChanged != null)
                markControl.CurrentMarkupToolChanged(markControl, EventArgs.Empty);
        }

        /// <summary>
        /// Selecting an object replaces whatever tool is current, using the same popup, sidebar,
        /// picture priority. A null object or one without Static leaves the tool unchanged. The
        /// event is raised after the switch, so listeners see the new tool.
        /// </summary>
        static void SelectedActiveObjectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkingControl markControl = (MarkingControl)d;
            ActiveObject activeObject = (ActiveObject)e.NewValue;

            if (activeObject != null)
            {
                if (activeObject.PopupBehaviour == EnableBehaviour.Static)
                {
                    // This re-enters CurrentMarkupToolPropertyChanged, which stops the previous
                    // tool. If this same selection tool is already current, the value doesn't
                    // change and no callback runs.
                    markControl.CurrentMarkupTool = markControl._defaultPopupSelectionTool;
                    markControl._defaultPopupSelectionTool.MarkingControl = markControl;
                }
                else if (activeObject.SidebarBehaviour == EnableBehaviour.Static)
                {
                    markControl.CurrentMarkupTool = markControl._defaultSidebarSelectionTool;
                    markControl._defaultSidebarSelectionTool.MarkingControl = markControl;
                }
                else if (activeObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    markControl.CurrentMarkupTool = markControl._defaultPictureSelectionTool;
                    markControl._defaultPictureSelectionTool.MarkingControl = markControl;
                }
            }
            
            if (markControl.SelectedActiveObjectChanged != null)
                markControl.SelectedActiveObjectChanged(markControl, EventArgs.Empty);
        }

        /// <summary>
        /// Detaching from the old video first means only the selected video's frame changes are
        /// forwarded; otherwise edits to an earlier video would still raise
        /// FramesCollectionChanged.
        /// </summary>
        static void SelectedVideoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkingControl markControl = (MarkingControl)d;
            VideoFile oldVideo = (VideoFile)e.OldValue;



            if (oldVideo != null)
            {
                oldVideo.Frames.CollectionChanged -= markControl.OnFramesCollectionChanged;
            }
            
            VideoFile newVideo = (VideoFile)e.NewValue;



            if (newVideo != null)
            {
                newVideo.Frames.CollectionChanged += markControl.OnFramesCollectionChanged;
            }
        }

        /// <summary>
        /// Discards the collection change details and re-raises the change as
        /// FramesCollectionChanged with this control as sender.
        /// </summary>
        public void OnFramesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
     
            if (FramesCollectionChanged != null)
                FramesCollectionChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Carries no data; listeners read CurrentObjectMapList for the new list, which may be
        /// null.
        /// </summary>
        static void CurrentObjectMapListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkingControl markControl = (MarkingControl)d;
           
            if (markControl.CurrentObjectMapListChanged != null)
                markControl.CurrentObjectMapListChanged(markControl, EventArgs.Empty);

        }

        /// <summary>
        /// Copies the media element's rendered size to the inner grid and both canvases, so canvas
        /// coordinates line up with the media's pixels. It reads MediaElement rather than sender,
        /// which matches because only the current element stays subscribed.
        /// </summary>
        void MediaElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _layoutRoot.Width = MediaElement.ActualWidth;
            _layoutRoot.Height = MediaElement.ActualHeight;
            this.CanvasMarkup.MediaElementWidth = MediaElement.ActualWidth;
            this.CanvasMarkup.MediaElementHeight = MediaElement.ActualHeight;
            this.CanvasVisualObjects.MediaElementWidth = MediaElement.ActualWidth;
            this.CanvasVisualObjects.MediaElementHeight = MediaElement.ActualHeight;
        }
        /// <summary>
        /// LayoutUpdated fires after layout passes anywhere in the tree, so this re-clips to the
        /// current bounds and lets the tool adapt. For example, an 800 by 600 control clips to
        /// Rect(0, 0, 800, 600).
        /// </summary>
        void MarkingControlLayoutUpdated(object sender, EventArgs e)
        {
            _clipRect.Rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            if (CurrentMarkupTool != null)
            CurrentMarkupTool.UpdateSize();

        }
        public void HideCursorImage()
        {
            // Restores the arrow system cursor as the image is hidden.
            CursorCanvas.Opacity = 0;
            this.Cursor = Cursors.Arrow;
        }
        public void ShowCursorImage()
        {
            // Hides the system cursor so that only the cursor image shows at the pointer.
            this.Cursor = Cursors.None;
            CursorCanvas.Opacity = 1;
        }
        void MarkingControl_MouseMove(object sender, MouseEventArgs e)
        {
            UpdateCursorPosition(e);
        }
        /// <summary>
        /// The position is taken relative to this control, and the cursor canvas is a top-left
        /// aligned child of it, so the translation puts the canvas origin at the pointer.
        /// </summary>
        internal void UpdateCursorPosition(MouseEventArgs e)
        {
            var pos = e.GetPosition(this);
            CursorLocation.X = pos.X;
            CursorLocation.Y = pos.Y;
        }

        void CanvasVisualObjectsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Picking works only with no tool or one of the three default selection tools current;
            // any other tool makes the handler return without selecting.
            if (CurrentMarkupTool != null && 
                CurrentMarkupTool != _defaultPopupSelectionTool && 
                CurrentMarkupTool != _defaultPictureSelectionTool &&
                CurrentMarkupTool != _defaultSidebarSelectionTool)
            {
                return; // A tool is selected, we can't choose a ActiveObject
            }

            // A clicked Path whose Tag holds a PathWrapper is matched against the wrappers held by
            // CanvasVisualObjects, and the matching entry's key becomes the project's selected
            // active object.
            Path path = e.OriginalSource as Path;
            if (path != null && path.Tag != null)
            {
                PathWrapper wrapper = path.Tag as PathWrapper;
                var pair = CanvasVisualObjects._visualObjects.FirstOrDefault(v => v.Value == wrapper);
                // Without a match, pair.Value is null, so the selection is left unchanged.
                if (pair.Value != null)
                    AvsProject.CurrentProject.ActiveObjects.SelectedItem = pair.Key;
            }
            else
            {
                // Try interpret press on current markup
                var pos = e.GetPosition(CanvasMarkup);
                // Negative positions are rejected because the int cast truncates toward zero: -0.5
                // would become 0 and read column 0.
                if (pos.X < 0 || pos.Y < 0)return;

                // Matrix is indexed [x, y] by whole pixels of the markup canvas, and an id of 0 is
                // treated as empty. For example, a click at (12.7, 40.2) reads Matrix[12, 40].
                uint objectId = CanvasMarkup.Matrix[(int)pos.X,(int)pos.Y];
                if(objectId != 0)
                {
                    // Linear search by ID; the first object with a matching ID is selected and the
                    // loop stops.
                    for(int i = 0; i < AvsProject.CurrentProject.ActiveObjects.Count; i++)
                    {
                        if(AvsProject.CurrentProject.ActiveObjects[i].ID == objectId)
                        {
                            AvsProject.CurrentProject.ActiveObjects.SelectedItem = AvsProject.CurrentProject.ActiveObjects[i];
                            break;
                        }
                    }
                }
            }
        }
    }
}
