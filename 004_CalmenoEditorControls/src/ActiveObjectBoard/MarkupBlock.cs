/*
 * Draws one markup block on an active object's strip and turns mouse gestures and context menu
 * clicks on it into markup commands. DrawBlock builds the visuals. The IsSelected property shows
 * or hides the selection outline and the three drag handles, and a two-way binding keeps that
 * property in step with the block's view model. Dragging a triangle handle resizes the block in
 * whole frames, and dragging the middle moves it; both snap to the current video frame and to the
 * edges of unselected blocks in the selected strip. The command objects are static, so every block
 * shares them, and each handler sets their properties right before executing them.
 */
using static Calmeno.Api.ApiHelper;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;
using Calmeno.Log;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calmeno.Editor.Controls.ActiveObjectBoard
{
    public class MarkupBlock : Border
    {
        /// <summary>
        /// Kept as fields so cmenu_Opened can enable or disable them each time the menu opens. The
        /// Copy item stays local because it is never disabled.
        /// </summary>
        private MenuItem pasteMi;
        private MenuItem cutMi;
        private MenuItem deleteMi;

        /// <summary>
        /// The strip that owns this block. Its board supplies the zoom, the list of strips and the
        /// ruler that turns pixels into frames and back.
        /// </summary>
        private readonly ActiveObjectMarkupStrip _strip;
        private Rectangle _selectionRect;
        /// <summary>
        /// Places the block horizontally inside the strip, in pixels. Moves and start-side resizes
        /// change it, while Width holds the block's length.
        /// </summary>
        private TranslateTransform _translateTransform;
        private Point _dragDropStartPointStrip;
        /// <summary>
        /// Pointer position inside the block when a middle drag starts. Subtracting it from the
        /// pointer's strip position gives where the block's left edge should go.
        /// </summary>
        private Point _dragDropStartPointBlock;
        /// <summary>
        /// Drag flags are set on button down over a handle and cleared on release. The move
        /// handlers do nothing while their flag is false.
        /// </summary>
        private bool _isLeftMouseButtonPressedOnCenterThumb;
        /// <summary>
        /// Set once a middle drag has produced a move, so a click without movement never ends a
        /// move.
        /// </summary>
        private bool _isBlockMoves;
        private Rectangle _centerThumb;
        private Rectangle _lengthwiseRect;
        private Polygon _leftThumb;
        private Polygon _rightThumb;
        private bool _isLeftMouseButtonPressedOnLeftThumb;
        private bool _isLeftMouseButtonPressedOnRightThumb;

        #region DependencyProperties

        /// <summary>
        /// Selected state, bound two-way to the view model's IsSelected in SetUpBinding.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue (IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// The change callback uses Hidden rather than Collapsed, so the outline and handles keep
        /// their layout space and showing them again shifts nothing. It dereferences the visual
        /// fields, so it must not fire before DrawBlock has run.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
          DependencyProperty.Register("IsSelected", typeof(bool), typeof(MarkupBlock),
            new PropertyMetadata((d, e) =>

            {
               MarkupBlock markupBlock = d as MarkupBlock;
               if (markupBlock == null)
                  return;

               bool IsSelected = (bool)e.NewValue;
               if (IsSelected)
               {
                   markupBlock._selectionRect.Visibility = Visibility.Visible;
                   markupBlock._centerThumb.Visibility = Visibility.Visible;
                   markupBlock._lengthwiseRect.Visibility = Visibility.Visible;
                   markupBlock._leftThumb.Visibility = Visibility.Visible;
                   markupBlock._rightThumb.Visibility = Visibility.Visible;
               }
               else
               {
                   markupBlock._selectionRect.Visibility = Visibility.Hidden;
                   markupBlock._centerThumb.Visibility = Visibility.Hidden;
                   markupBlock._lengthwiseRect.Visibility = Visibility.Hidden;
                   markupBlock._leftThumb.Visibility = Visibility.Hidden;
                   markupBlock._rightThumb.Visibility = Visibility.Hidden;
               }
            }));

        #endregion

        #region Markup Commands

        /// <summary>
        /// Shared by every block. Each handler sets SelectedRange, Position or IsCut just before
        /// Execute, because another block may have left different values there.
        /// </summary>
        private static MoveMarkupBlock _moveMarkupCommand = new MoveMarkupBlock();
        private static DeleteMarking _deleteMarkup = new DeleteMarking();
        private static CopyMultipleMarking _copyMarkingCommand = new CopyMultipleMarking();
        private static PasteMultipleMarkup _pasteMarkupCommand = new PasteMultipleMarkup();
        private static CopyCurrentFrameToEverySelectedFrames _copyMarkup = new CopyCurrentFrameToEverySelectedFrames();
        #endregion

        /// <summary>
        /// Pixel offset of the block's left edge within the strip, read and written directly on the
        /// translate transform.
        /// </summary>
        public double Offset
        {
          get { return _translateTransform.X; }
          set
          {
             _translateTransform.X = value;
          }
        }

        private MarkupBlockVm vm;
        public MarkupBlockVm VM
        {
            get { return vm; }
            private set { vm = value; }
        }

        /// <summary>
        /// Order matters here. DrawBlock creates the rectangles and handles that the IsSelected
        /// callback and the subscriptions below dereference, so it must run before SetUpBinding,
        /// which may push a selected state from the view model.
        /// </summary>
        public MarkupBlock(ActiveObjectMarkupStrip strip, MarkupBlockVm vm)
        {
            this.CornerRadius = new CornerRadius (5);
            _strip = strip;
            VM = vm;
            // Keeps a block only a few frames long wide enough to see and click.
            MinWidth = 4;
            DrawBlock();

            SetUpBinding();

            // These view model subscriptions are removed again in Detach.
            VM.CopyMarkup += VM_CopyMarkup;
            VM.DeleteMarkup += VM_DeleteMarkup;
            VM.MoveMarkup += VM_MoveMarkup;
            MouseLeftButtonDown += MarkupBlock_MouseLeftButtonDown;
            MouseLeftButtonUp += MarkupBlock_MouseLeftButtonUp;

            _centerThumb.MouseLeftButtonDown += CenterThumb_MouseLeftButtonDown;
            _centerThumb.MouseMove += CenterThumb_MouseMove;
            _centerThumb.MouseLeftButtonUp += CenterThumb_MouseLeftButtonUp;

            _leftThumb.MouseLeftButtonDown += LeftThumb_MouseLeftButtonDown;
            _leftThumb.MouseMove += LeftThumb_MouseMove;
            _leftThumb.MouseLeftButtonUp += LeftThumb_MouseLeftButtonUp;

            _rightThumb.MouseLeftButtonDown += RightThumb_MouseLeftButtonDown;
            _rightThumb.MouseMove += RightThumb_MouseMove;
            _rightThumb.MouseLeftButtonUp += RightThumb_MouseLeftButtonUp;

            // Context menu with Copy, Paste, Cut and Delete. Its icons are pack resources from the
            // controls assembly.
            ContextMenu cmenu = new ContextMenu();

            MenuItem mi = new MenuItem();
            mi.Header = "Copy";
            Image copyIcon = new Image();
            copyIcon.Source =  new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Calmeno.Editor.Controls;component/ActiveObjectBoard/Assets/Copy.png"));
            copyIcon.Width = 16;
            copyIcon.Height = 16;
            mi.Icon = copyIcon;
            mi.Click += mi_CopyClick;
            cmenu.Items.Add(mi);

            pasteMi = new MenuItem();
            pasteMi.Header = "Paste";
            Image pasteIcon = new Image();
            pasteIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Calmeno.Editor.Controls;component/ActiveObjectBoard/Assets/edit-paste.png"));
            pasteIcon.Width = 16;
            pasteIcon.Height = 16;
            pasteMi.Icon = pasteIcon;
            pasteMi.Click += mi_PasteClick;
            cmenu.Items.Add(pasteMi);

            cutMi = new MenuItem();
            cutMi.Header = "Cut";
            Image cutIcon = new Image();
            cutIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Calmeno.Editor.Controls;component/ActiveObjectBoard/Assets/Scissors.png"));
            cutIcon.Width = 16;
            cutIcon.Height = 16;
            cutMi.Icon = cutIcon;
            cutMi.Click += mi_CutClick;
            cmenu.Items.Add(cutMi);

            deleteMi  = new MenuItem();
            deleteMi.Header = "Delete";
            Image deleteIcon = new Image();
            deleteIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Calmeno.Editor.Controls;component/ActiveObjectBoard/Assets/button_cancel.png"));
            deleteIcon.Width = 16;
            deleteIcon.Height = 16;
            deleteMi.Icon = deleteIcon;
            deleteMi.Click += mi_DeleteClick;
            cmenu.Items.Add(deleteMi);

            // Item availability is worked out each time the menu opens, from the lock state of the
            // block's object at that moment.
            cmenu.Opened += cmenu_Opened;
            cmenu.Background = Brushes.White;
            cmenu.Opacity = 1;
            this.ContextMenu = cmenu;
        }

        /// <summary>
        /// The strip rebuilds its blocks over the same view models, so a dropped block stops
        /// handling their events; otherwise each copy, delete or move would run once per rebuild.
        /// </summary>
        public void Detach()
        {
            VM.CopyMarkup -= VM_CopyMarkup;
            VM.DeleteMarkup -= VM_DeleteMarkup;
            VM.MoveMarkup -= VM_MoveMarkup;
        }

        /// <summary>
        /// On a locked object only Copy stays enabled. Otherwise Paste depends on
        /// PasteMarkup.CheckPasteNotPossibly, and Cut and Delete are enabled.
        /// </summary>
        private void cmenu_Opened(object sender, RoutedEventArgs e)
        {
            if (!VM.ActiveObject.IsNotBlocked)
            {
                pasteMi.IsEnabled = false;
                cutMi.IsEnabled = false;
                deleteMi.IsEnabled = false;
                return;
            }

            if (PasteMarkup.CheckPasteNotPossibly(VM.ActiveObject))
                pasteMi.IsEnabled = false;
            else
                pasteMi.IsEnabled = true;

            cutMi.IsEnabled = true;
            deleteMi.IsEnabled = true;
        }

        /// <summary>
        /// Pastes at the selected video's current frame, not at this block's position. On a locked
        /// object it shows a message and pastes nothing.
        /// </summary>
        private void mi_PasteClick(object sender, RoutedEventArgs e)
        {
            if (VM == null)
                return;

            if (!VM.ActiveObject.IsNotBlocked)
            {
                ErrorWindow.ShowStaticMessage("Current layer is locked. Select another layer and try again.", null);
                return;
            }

            _pasteMarkupCommand.Position = AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame;
            _pasteMarkupCommand.Execute(VM.ActiveObject);
        }

        /// <summary>
        /// Copy runs even on a locked object. IsCut must be reset to false here because Cut sets it
        /// on the same shared command.
        /// </summary>
        private void mi_CopyClick(object sender, RoutedEventArgs e)
        {
            if (VM == null)
                return;

            _copyMarkingCommand.IsCut = false;
            _copyMarkingCommand.SelectedRange = VM.SelectedRange;
            _copyMarkingCommand.Execute(VM.ActiveObject);
        }

        /// <summary>
        /// Uses the same command as Copy, with IsCut set to true.
        /// </summary>
        private void mi_CutClick(object sender, RoutedEventArgs e)
        {
            if (VM == null)
                return;

            if (!VM.ActiveObject.IsNotBlocked)
            {
                ErrorWindow.ShowStaticMessage("Current layer is locked. Select another layer and try again.", null);
                return;
            }

            _copyMarkingCommand.IsCut = true;
            _copyMarkingCommand.SelectedRange = VM.SelectedRange;
            _copyMarkingCommand.Execute(VM.ActiveObject);
        }

        /// <summary>
        /// Deletes the block's range from its object. If the selected object's strip then holds no
        /// blocks and the object is static in any behaviour, the whole object is deleted as well.
        /// </summary>
        private void mi_DeleteClick(object sender, RoutedEventArgs e)
        {
            if (VM == null)
                return;

            if (!VM.ActiveObject.IsNotBlocked)
            {
                ErrorWindow.ShowStaticMessage("Current layer is locked. Select another layer and try again.", null);
                return;
            }

            _deleteMarkup.SelectedRange = VM.SelectedRange;
            _deleteMarkup.Execute(VM.ActiveObject);

            // Clears the current tool and assigns the selected active object to itself, so its
            // setter runs again with the same value.
            AvsProject.CurrentProject.CurrentTool = null;
            AvsProject.CurrentProject.ActiveObjects.SelectedItem = AvsProject.CurrentProject.ActiveObjects.SelectedItem;

            if (IsLastMarkupBlock() && IsStaticObject())
            {
                ActiveObjectBoard.DeleteCommand.Execute(VM.ActiveObject);
            }
        }

        /// <summary>
        /// Returns true when any of the popup, picture or sidebar behaviours is Static. A missing
        /// view model or object counts as not static.
        /// </summary>
        public bool IsStaticObject()
        {
            if (VM == null)
                return false;

            ActiveObject ao = VM.ActiveObject;

            if (ao == null)
                return false;

            return ao.PopupBehaviour == EnableBehaviour.Static ||
                ao.PictureBehaviour == EnableBehaviour.Static ||
                ao.SidebarBehaviour == EnableBehaviour.Static;
        }

        /// <summary>
        /// Returns true when the strip of the currently selected active object holds no blocks.
        /// That object need not be this block's own object.
        /// </summary>
        public bool IsLastMarkupBlock()
        {
            try
            {
                ActiveObjectBoardVm activeObjectBoard = _strip.ActiveObjectBoard.DataContext as ActiveObjectBoardVm;
                if (activeObjectBoard == null)
                    return false;

                // First throws when no strip matches the selected object; the catch logs the
                // exception and returns false.
                MarkupStripVm markSt = activeObjectBoard.MarkupStrips.First(x => x.ActiveObject == AvsProject.CurrentProject.ActiveObjects.SelectedItem);
                if (markSt == null)
                    return false;

                return markSt.MarkupBlockVmCollection.Count == 0;
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Clears every drag flag when the button is released over the block, so a later pointer
        /// move over a handle cannot resume an old drag.
        /// </summary>
        private void MarkupBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isLeftMouseButtonPressedOnLeftThumb = false;
            _isBlockMoves = false;
            _isLeftMouseButtonPressedOnRightThumb = false;
            _isLeftMouseButtonPressedOnCenterThumb = false;
        }

        /// <summary>
        /// Runs the shared move command on the event's range. Position is not set here, so it uses
        /// the value the last middle drag of any block stored in CenterThumb_MouseMove.
        /// </summary>
        private void VM_MoveMarkup(object sender, MarkupBlockEventArgs e)
        {
            _moveMarkupCommand.SelectedRange = e.SelectedRange;
            _moveMarkupCommand.Execute(e.ActiveObject);
        }

        /// <summary>
        /// Forwards a view model delete request. The range and object come from the event, not from
        /// this block.
        /// </summary>
        private void VM_DeleteMarkup(object sender, MarkupBlockEventArgs e)
        {
            _deleteMarkup.SelectedRange = e.SelectedRange;
            _deleteMarkup.Execute(e.ActiveObject);
        }

        /// <summary>
        /// Forwards a view model copy request with the event's range and target position.
        /// </summary>
        private void VM_CopyMarkup(object sender, MarkupBlockEventArgs e)
        {
            _copyMarkup.SelectedRange = e.SelectedRange;
            _copyMarkup.Position = e.Position;
            _copyMarkup.Execute(e.ActiveObject);
        }

        /// <summary>
        /// Children are added as lengthwise line, middle handle, left handle, right handle, then
        /// the selection outline, so later ones draw on top. IsSelected is still false here because
        /// the binding does not exist yet, so every part starts hidden.
        /// </summary>
        private void DrawBlock()
        {
            Grid grid = new Grid();
            // The block is placed by this transform rather than by margins. Left alignment makes
            // an X of zero mean the strip's left edge.
            _translateTransform = new TranslateTransform();
            RenderTransform = _translateTransform;
            HorizontalAlignment = HorizontalAlignment.Left;

            // Dashed outline inset 3 pixels. Its black stroke brush is reused for the line and
            // both handles.
            _selectionRect = new Rectangle();
            _selectionRect.Stroke = new SolidColorBrush(Colors.Black);
            _selectionRect.StrokeThickness = 0.5;
            _selectionRect.RadiusX = 3;
            _selectionRect.RadiusY = 3;
            _selectionRect.Margin = new Thickness(3);
            _selectionRect.StrokeDashArray = new DoubleCollection() { 4, 4 };
            if (!IsSelected)
            {
                _selectionRect.Visibility = Visibility.Hidden;
            }

            _lengthwiseRect = new Rectangle();
            // Not hit-testable, so clicks on the centre line reach the middle handle.
            _lengthwiseRect.IsHitTestVisible = false;
            _lengthwiseRect.Stroke = _selectionRect.Stroke;
            _lengthwiseRect.Height = 0.5;
            _lengthwiseRect.StrokeThickness = 0.5;
            _lengthwiseRect.RadiusX = 10;
            _lengthwiseRect.RadiusY = 10;
            _lengthwiseRect.VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Add(_lengthwiseRect);
            if (!IsSelected)
            {
                _lengthwiseRect.Visibility = Visibility.Hidden;
            }

            _centerThumb = new Rectangle();
            // A transparent fill, unlike no fill, lets the whole 500 by 20 area take mouse input
            // while staying invisible.
            _centerThumb.Fill = Brushes.Transparent;
            _centerThumb.HorizontalAlignment = HorizontalAlignment.Center;
            _centerThumb.VerticalAlignment = VerticalAlignment.Center;
            _centerThumb.Cursor = Cursors.Hand;
            _centerThumb.Width = 500;
            _centerThumb.Height = 20;
            grid.Children.Add(_centerThumb);
            if (!IsSelected)
            {
                _centerThumb.Visibility = Visibility.Hidden;
            }

            // Left handle: a triangle 4 pixels wide and 8 high, pointing inward and pinned to the
            // left edge.
            _leftThumb = new Polygon();
            _leftThumb.Fill = _selectionRect.Stroke;
            _leftThumb.HorizontalAlignment = HorizontalAlignment.Left;
            _leftThumb.VerticalAlignment = VerticalAlignment.Center;
            _leftThumb.Cursor = Cursors.SizeWE;
            _leftThumb.Points.Add(new Point(0, 0));
            _leftThumb.Points.Add(new Point(4, 4));
            _leftThumb.Points.Add(new Point(0, 8));
            grid.Children.Add(_leftThumb);
            if (!IsSelected)
            {
                _leftThumb.Visibility = Visibility.Hidden;
            }

            // Right handle: the mirror triangle, pointing inward and pinned to the right edge.
            _rightThumb = new Polygon();
            _rightThumb.Fill = _selectionRect.Stroke;
            _rightThumb.HorizontalAlignment = HorizontalAlignment.Right;
            _rightThumb.VerticalAlignment = VerticalAlignment.Center;
            _rightThumb.Cursor = Cursors.SizeWE;
            _rightThumb.Points.Add(new Point(0, 4));
            _rightThumb.Points.Add(new Point(4, 0));
            _rightThumb.Points.Add(new Point(4, 8));
            grid.Children.Add(_rightThumb);
            if (!IsSelected)
            {
                _rightThumb.Visibility = Visibility.Hidden;
            }

            grid.Children.Add(_selectionRect);

            Child = grid;
        }

        /// <summary>
        /// Two-way, so clicking a block writes VM.IsSelected, and a selection change made in the
        /// view model shows here.
        /// </summary>
        private void SetUpBinding()
        {
            Binding IsSelectedBinding = new Binding("IsSelected")
            {
                Source = VM,
                Mode = BindingMode.TwoWay
            };
            SetBinding(IsSelectedProperty, IsSelectedBinding);
        }

        /// <summary>
        /// Starts an end resize unless the object is locked. Capturing the mouse keeps move events
        /// arriving after the pointer leaves the small triangle. A Z-index of 1000 lifts the block
        /// above its neighbours during the drag. Marking the event handled keeps the block's own
        /// button-down handler from treating it as a plain click.
        /// </summary>
        private void RightThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBlocked())
                return;

            _rightThumb.CaptureMouse();
            SetValue(Panel.ZIndexProperty, 1000);
            _isLeftMouseButtonPressedOnRightThumb = true;
            VM.BeginRightSideResize();
            e.Handled = true;
        }

        /// <summary>
        /// Snaps a frame to the selected video's current frame when it lies inside the snap window.
        /// At zoom 0 the window is a hundredth of the duration: with 1000 frames and current frame
        /// 100, frame 95 differs by 5, which is under 10, so it becomes 100. At any other zoom the
        /// window is 1, so only an exact match snaps. A video under 100 frames gets a window of 0
        /// and never snaps.
        /// </summary>
        public uint SetMagneticToCurrentFrame(uint val)
        {
            VideoFile videoFile = AvsProject.CurrentProject.Videos.SelectedItem;
            uint offsetFrame;
            if (_strip.ActiveObjectBoard.Zoom == 0)
                offsetFrame = (uint) (videoFile.DurationFrames/100);
            else
                 offsetFrame = 1;

            uint newFrameValue = val;
            uint currentVideoFrame = AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame;

            // The uint subtraction wraps when the value is below the current frame. Casting to int
            // turns it back into the negative difference before Math.Abs.
            if (Math.Abs((int)(newFrameValue - currentVideoFrame)) < offsetFrame)
                newFrameValue = currentVideoFrame;
            return newFrameValue;
        }

        /// <summary>
        /// Returns true when this block's object is locked. A missing object counts as not locked.
        /// </summary>
        public bool IsBlocked()
        {
            // The lock is read from this block's own object, whichever strip is selected.
            ActiveObject activeObject = VM.ActiveObject;
            if (activeObject == null)
                return false;

            return !activeObject.IsNotBlocked;
        }

        /// <summary>
        /// Snaps a frame to the start of a nearby unselected block, using the same window as
        /// SetMagneticToCurrentFrame. The blocks come from the strip selected in the board's list,
        /// which need not be this block's strip. If that item is not a MarkupStripVm, or anything
        /// throws, the value comes back unchanged.
        /// </summary>
        public uint SetMagneticToStartAdjacentFrame(uint val)
        {
            VideoFile videoFile = AvsProject.CurrentProject.Videos.SelectedItem;
            uint offsetFrame;
            if (_strip.ActiveObjectBoard.Zoom == 0)
                offsetFrame = (uint)(videoFile.DurationFrames / 100);
            else
                offsetFrame = 1;

            try
            {
                MarkupStripVm markStripVm = _strip.ActiveObjectBoard.ActiveObjectList.SelectedItem as
                    MarkupStripVm;

                if (markStripVm == null)
                    return val;

                uint newFrameValue = val;
                // The first block within range wins, in collection order. Selected blocks are
                // skipped, as in the end variant.
                foreach (MarkupBlockVm markupBlockVm in markStripVm.MarkupBlockVmCollection)
                {
                    if (markupBlockVm.IsSelected)
                        continue;
                    if (Math.Abs((int)(newFrameValue - markupBlockVm.SelectedRange.Start)) < offsetFrame)
                    {
                        newFrameValue = markupBlockVm.SelectedRange.Start;
                        break;
                    }
                }
                return newFrameValue;
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
                return val;
            }
        }

        /// <summary>
        /// Works like the start variant but snaps to block ends, so a start being placed can meet
        /// the end of another block.
        /// </summary>
        public uint SetMagneticToEndAdjacentFrame(uint val)
        {
            VideoFile videoFile = AvsProject.CurrentProject.Videos.SelectedItem;
            uint offsetFrame;
            if (_strip.ActiveObjectBoard.Zoom == 0)
                offsetFrame = (uint)(videoFile.DurationFrames / 100);
            else
                offsetFrame = 1;

            try
            {
                MarkupStripVm markStripVm = _strip.ActiveObjectBoard.ActiveObjectList.SelectedItem as
                    MarkupStripVm;

                if (markStripVm == null)
                    return val;

                uint newFrameValue = val;
                foreach (MarkupBlockVm markupBlockVm in markStripVm.MarkupBlockVmCollection)
                {
                    if (markupBlockVm.IsSelected)
                        continue;
                    if (Math.Abs((int)(newFrameValue - markupBlockVm.SelectedRange.End)) < offsetFrame)
                    {
                        newFrameValue = markupBlockVm.SelectedRange.End;
                        break;
                    }
                }
                return newFrameValue;
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
                return val;
            }
        }

        /// <summary>
        /// Resizes the end edge. The pointer's frame snaps first to the current frame, then to
        /// other blocks' starts, so the end can meet the next block.
        /// </summary>
        private void RightThumb_MouseMove(object sender, MouseEventArgs e)
        {

            if (_isLeftMouseButtonPressedOnRightThumb)
            {
                double mouse = e.GetPosition(_strip).X;
                // BlockPoint.X holds the start frame and BlockPoint.Y the length in frames, as the
                // other handlers also read it. newEndFrame below is the frame under the pointer,
                // which becomes the new end frame.
                uint startFrame = (uint) VM.BlockPoint.X;

                uint newEndFrame = _strip.ActiveObjectBoard.Ruler.GetFrameNumber(mouse);

                newEndFrame = SetMagneticToCurrentFrame(newEndFrame);
                newEndFrame = SetMagneticToStartAdjacentFrame(newEndFrame);

                // Keeps the block at least one frame long. With start 40 and the pointer at frame
                // 30, the end becomes 41 and the width 1.
                if (newEndFrame < (startFrame + 1))
                {
                    newEndFrame = startFrame + 1;
                }

                // Frames 40 to 70 give 30 frames, multiplied by FrameWidth to get pixels. X is
                // recomputed from the start frame, which this drag never changes.
                uint widthInFrames = newEndFrame - startFrame;
                Width = widthInFrames * _strip.ActiveObjectBoard.Ruler.FrameWidth;
                _translateTransform.X = _strip.ActiveObjectBoard.Ruler.GetFramePosition(startFrame);

                // The view model gets each new end frame during the drag, not only on release.
                VM.ContinueRightSideResize(newEndFrame);
            }
        }

        /// <summary>
        /// Acts only if the drag began on this handle. It releases capture, drops back to Z-index 1
        /// and finishes through EndRightSideResize.
        /// </summary>
        private void RightThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isLeftMouseButtonPressedOnRightThumb)
            {
                _isLeftMouseButtonPressedOnRightThumb = false;
                _rightThumb.ReleaseMouseCapture();
                MediaElementWrapper.EndTempPosition();
                SetValue(Panel.ZIndexProperty, 1);
                VM.EndRightSideResize();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts a start-edge resize, with the same lock check, capture and Z-index steps as the
        /// right handle.
        /// </summary>
        private void LeftThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBlocked())
                return;

            _isLeftMouseButtonPressedOnLeftThumb = true;
            _leftThumb.CaptureMouse();
            SetValue(Panel.ZIndexProperty, 1000);
            VM.BeginLeftSideResize();
            e.Handled = true;
        }

        /// <summary>
        /// Resizes the start edge. The start snaps to the current frame, then to other blocks'
        /// ends, while the end frame stays fixed, so both width and offset change.
        /// </summary>
        private void LeftThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isLeftMouseButtonPressedOnLeftThumb)
            {
                double mouse = e.GetPosition(_strip).X;
                uint newPoint = _strip.ActiveObjectBoard.Ruler.GetFrameNumber(mouse);

                newPoint = SetMagneticToCurrentFrame(newPoint);
                newPoint = SetMagneticToEndAdjacentFrame(newPoint);

                uint endFrame = (uint)(VM.BlockPoint.X + VM.BlockPoint.Y);
                // Keeps at least one frame. A block starting at 10 with length 20 ends at 30, so a
                // pointer at 35 gives 29 and a width of 1.
                if (newPoint > (endFrame - 1))
                {
                    newPoint = endFrame - 1;
                }

                uint widthInFrames = endFrame - newPoint;
                Width = widthInFrames * _strip.ActiveObjectBoard.Ruler.FrameWidth;
                _translateTransform.X = _strip.ActiveObjectBoard.Ruler.GetFramePosition(newPoint);

                VM.ContinueLeftSideResize(newPoint);
            }
        }

        /// <summary>
        /// Releases capture, restores Z-index 1 and finishes through EndLeftSideResize.
        /// </summary>
        private void LeftThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isLeftMouseButtonPressedOnLeftThumb)
            {
                _isLeftMouseButtonPressedOnLeftThumb = false;
                _leftThumb.ReleaseMouseCapture();
                SetValue(Panel.ZIndexProperty, 1);
                VM.EndLeftSideResize();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts a move unless the object is locked. The grab point inside the block is recorded
        /// so the block does not jump to put its left edge under the pointer.
        /// </summary>
        private void CenterThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBlocked())
                return;

            _isLeftMouseButtonPressedOnCenterThumb = true;
            _dragDropStartPointStrip = e.GetPosition(_strip);
            _dragDropStartPointBlock = e.GetPosition(this);
            _centerThumb.CaptureMouse();
            SetValue(Panel.ZIndexProperty, 1000);
            e.Handled = true;
        }

        /// <summary>
        /// Moves the block during a middle drag while keeping its length. It only shows the new
        /// place and records the start frame on the shared move command; nothing is committed until
        /// release.
        /// </summary>
        private void CenterThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isLeftMouseButtonPressedOnCenterThumb)
            {
                double mouse = e.GetPosition(_strip).X;
                // Left edge in strip pixels: with the block grabbed 12 pixels in and the pointer
                // at 212, the edge goes to 200.
                double deltaX = mouse - _dragDropStartPointBlock.X;
                uint newPoint = _strip.ActiveObjectBoard.Ruler.GetFrameNumber(deltaX);

                // The start frame snaps first to the current frame, then to the end of an
                // unselected block.
                newPoint = SetMagneticToCurrentFrame(newPoint);
                newPoint = SetMagneticToEndAdjacentFrame(newPoint);

                uint blockWidth = (uint) VM.BlockPoint.Y;
                uint endFramePosition = newPoint + blockWidth;

                // Lets the end snap to the current frame. If the end is outside the window, the
                // call returns it unchanged and the start keeps its earlier snap; otherwise the
                // end snap replaces it.
                newPoint = SetMagneticToCurrentFrame(endFramePosition) - blockWidth;

                // If the end lies near an unselected block's start, the block is placed to end
                // there. Its start is that frame minus the width, or 0 when that would be
                // negative.
                uint newPosition = SetMagneticToStartAdjacentFrame(endFramePosition);
                if (newPosition != endFramePosition)
                {
                    newPoint = SetMagneticToStartAdjacentFrame(endFramePosition);

                    if (newPoint < blockWidth)
                        newPoint = 0;
                    else
                        newPoint -= blockWidth;

                }

                // Keeps the block inside the video. With 1000 frames and width 50, a start of 970
                // gives an end of 1020, so the start becomes 950. The check uses the end computed
                // before snapping.
                if (endFramePosition > AvsProject.CurrentProject.Videos.SelectedItem.DurationFrames)
                {
                    newPoint = (uint)AvsProject.CurrentProject.Videos.SelectedItem.DurationFrames - blockWidth;

                }
            
                // Only the visual offset changes here; VM.BlockPoint keeps the old start until the
                // move is committed.
                _translateTransform.X = _strip.ActiveObjectBoard.Ruler.GetFramePosition(newPoint);
                _moveMarkupCommand.Position = newPoint;
 
                _isBlockMoves = true;
            }
        }

        /// <summary>
        /// Commits on release through EndMove, but only if the drag moved the block and the
        /// recorded start differs from the view model's start frame. A click, or a drag back to the
        /// same frame, commits nothing.
        /// </summary>
        private void CenterThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isLeftMouseButtonPressedOnCenterThumb)
            {
                _isLeftMouseButtonPressedOnCenterThumb = false;
                _centerThumb.ReleaseMouseCapture();
                MediaElementWrapper.EndTempPosition();
                SetValue(Panel.ZIndexProperty, 1);
                if ((_isBlockMoves) && (_moveMarkupCommand.Position != (uint)VM.BlockPoint.X))
                {
                    VM.EndMove();
                }
                _isBlockMoves = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// A click on the block body clears the strip's other selected blocks, then selects this
        /// one, so a click leaves one block selected. Blocks of a locked object cannot be selected
        /// this way.
        /// </summary>
        private void MarkupBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBlocked())
                return;

            if (_strip != null)
                _strip.ClearSelectedMarkupBlocks();
            IsSelected = true;
        }
    }
}
