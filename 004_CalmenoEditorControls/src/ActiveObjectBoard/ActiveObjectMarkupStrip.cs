/*
 * Draws one horizontal strip of markup blocks for an active object. The block data comes from a
 * MarkupStripVm set as the DataContext, and the layout numbers come from bound dependency
 * properties. A redraw through UpdateMarkupStrip follows any change to the scroll value, frame
 * width, virtual or visible width, the block collection or the selected item, and also follows
 * loading. Each redraw removes all children and re-adds the tinted background grid. It then
 * creates a MarkupBlock only for blocks overlapping the visible frame range, placed by frame
 * position minus the scroll offset. A clip rectangle keeps drawing inside the visible width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Specialized;
using Calmeno.Editor.ViewModel;


namespace Calmeno.Editor.Controls.ActiveObjectBoard
{
    /// <summary>
    /// Displays the markup strip of an active object with its markup blocks, positioned by the current scroll value and frame width.
    /// </summary>
    public class ActiveObjectMarkupStrip : Grid
    {
        /// <summary>
        /// Brush picked from the active object's ID when a view model arrives; the background grid
        /// and every block share it, so the whole strip uses one tint.
        /// </summary>
        private GradientBrush _blockBrush;
        /// <summary>
        /// Tinted backdrop at 0.2 opacity; ClearStrip re-adds it as the first child so blocks added
        /// after it are drawn on top.
        /// </summary>
        private Grid _backgroundGrid;
        /// <summary>
        /// Geometry assigned to Clip; UpdateMarkupStrip resizes it to the visible width and current
        /// height so blocks partly scrolled out of view are cut at the edges.
        /// </summary>
        private RectangleGeometry _clipRect;
        /// <summary>
        /// Current view model, kept so its event handlers can be removed when the DataContext
        /// changes; while it is null nothing is drawn.
        /// </summary>
        private MarkupStripVm _vm;

        #region bindings

        /// <summary>
        /// Gets from binding on the boards grid containing the timeline.
        /// </summary>
        public double CurrentScrollValue
        {
            get { return (double)this.GetValue(CurrentScrollValueProperty); }
            set { SetValue(CurrentScrollValueProperty, value); }
        }

        /// <summary>
        /// Horizontal scroll position in pixels; divided by FrameWidth to find the first visible
        /// frame.
        /// </summary>
        public static DependencyProperty CurrentScrollValueProperty = DependencyProperty.Register("CurrentScrollValue",
                                                                                      typeof(double),
                                                                                      typeof(ActiveObjectMarkupStrip),
                                                                                      new PropertyMetadata(0.0,
                                                                                          new PropertyChangedCallback(CurrentScrollValuePropertyChanged)));

        /// <summary>
        /// Gets from binding on the boards grid containing the timeline.
        /// </summary>
        public double FrameWidth
        {
            get { return (double)this.GetValue(FrameWidthProperty); }
            set { SetValue(FrameWidthProperty, value); }
        }

        /// <summary>
        /// Pixel width of one frame; it shares the VirtualWidth callback, so a change to either
        /// redraws the strip.
        /// </summary>
        public static DependencyProperty FrameWidthProperty = DependencyProperty.Register("FrameWidth",
                                                                                      typeof(double),
                                                                                      typeof(ActiveObjectMarkupStrip),
                                                                                      new PropertyMetadata(0.0,
                                                                                          new PropertyChangedCallback(VirtualWidthPropertyChanged)));

        /// <summary>
        /// Gets from binding on the boards grid containing the timeline.
        /// </summary>
        public double VirtualWidth
        {
            get { return (double)this.GetValue(VirtualWidthProperty); }
            set { SetValue(VirtualWidthProperty, value); }
        }

        public static DependencyProperty VirtualWidthProperty = DependencyProperty.Register("VirtualWidth",
                                                                                      typeof(double),
                                                                                      typeof(ActiveObjectMarkupStrip),
                                                                                      new PropertyMetadata(0.0,
                                                                                          new PropertyChangedCallback(VirtualWidthPropertyChanged)));

        /// <summary>
        /// Gets from binding on the boards grid containing the timeline.
        /// </summary>
        public double VisibleWidth
        {
            get { return (double)this.GetValue(VisibleWidthProperty); }
            set { SetValue(VisibleWidthProperty, value); }
        }

        /// <summary>
        /// Pixel width of the viewport; it sets both the last visible frame and the clip width.
        /// </summary>
        public static DependencyProperty VisibleWidthProperty = DependencyProperty.Register("VisibleWidth",
                                                                                      typeof(double),
                                                                                      typeof(ActiveObjectMarkupStrip),
                                                                                      new PropertyMetadata(0.0,
                                                                                          new PropertyChangedCallback(VisibleWidthPropertyChanged)));

        /// <summary>
        /// Updates the markup strip whenever this changes
        /// </summary>
        private static DependencyProperty DataContextWatcherProperty = DependencyProperty.Register("DataContextWatcher",
                                                                                      typeof(object),
                                                                                      typeof(ActiveObjectMarkupStrip),
                                                                                      new PropertyMetadata(new PropertyChangedCallback(DataContextChanged)));

        /// <summary>
        /// Gets the activeObjectBoard object
        /// </summary>
        public ActiveObjectBoard ActiveObjectBoard
        {
            get { return (ActiveObjectBoard)GetValue(ActiveObjectBoardProperty); }
            set { SetValue(ActiveObjectBoardProperty, value); }
        }

        private static DependencyProperty ActiveObjectBoardProperty = DependencyProperty.Register("ActiveObjectBoard", typeof(ActiveObjectBoard), typeof(ActiveObjectMarkupStrip), new PropertyMetadata(null));

        #endregion


        /// <summary>
        /// Deselects every block view model of the current strip; does nothing before a view model
        /// is set.
        /// </summary>
        public void ClearSelectedMarkupBlocks()
        {
            if (_vm == null)
                return;

            foreach (MarkupBlockVm b in _vm.MarkupBlockVmCollection)
            {
                b.IsSelected = false;
            }
        }


        private List<MarkupBlockVm> _markupVms = new List<MarkupBlockVm>();

        public ActiveObjectMarkupStrip()
        {
            _clipRect = new RectangleGeometry();
            Clip = _clipRect;

            _backgroundGrid = new Grid();
            Children.Add(_backgroundGrid);
            _backgroundGrid.Opacity = 0.2;
            DrawMarkupStrip();

            // A Binding with no path binds to the DataContext itself, so DataContextChanged runs
            // each time the DataContext is replaced.
            SetBinding(DataContextWatcherProperty, new Binding());
            // Redraws once loaded so the clip rectangle uses the laid-out ActualHeight.
            Loaded += new RoutedEventHandler(ActiveObjectMarkupStrip_Loaded);
            PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ActiveObjectMarkupStrip_PreviewMouseLeftButtonDown);
        }

        private void ActiveObjectMarkupStrip_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Creates a new clip geometry and a 0.2-opacity background grid, adds the grid as a child
        /// and points the fields at both.
        /// </summary>
        private void DrawMarkupStrip()
        {
            _clipRect = new RectangleGeometry();
            Clip = _clipRect;

            _backgroundGrid = new Grid();
            Children.Add(_backgroundGrid);
            _backgroundGrid.Opacity = 0.2;
        }

        private void MarkupBlockVmCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateMarkupStrip();
        }

        /// <summary>
        /// Swaps the view model. It unhooks the old one's collection and selection events so that
        /// model no longer redraws this strip, and casts the new DataContext to MarkupStripVm, so
        /// another type throws. It then picks the block brush from the active object's ID, hooks
        /// the new events and redraws.
        /// </summary>
        private static void DataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ActiveObjectMarkupStrip markupStrip = (ActiveObjectMarkupStrip)d;
            if (markupStrip._vm != null)
            {
                markupStrip._vm.MarkupBlockVmCollection.CollectionChanged -= new NotifyCollectionChangedEventHandler(markupStrip.MarkupBlockVmCollection_CollectionChanged);
                markupStrip._vm.SelectedItemChanged -= new EventHandler(markupStrip._vm_SelectedItemChanged);
            }

            markupStrip._vm = (MarkupStripVm)e.NewValue;
            if (markupStrip._vm == null)
                return;

            markupStrip._blockBrush = ColorTable.GetNextBlockBrush((int)(markupStrip._vm).ActiveObject.ID);
            markupStrip._backgroundGrid.Background = markupStrip._blockBrush;

            markupStrip._vm.MarkupBlockVmCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(markupStrip.MarkupBlockVmCollection_CollectionChanged);
            markupStrip._vm.SelectedItemChanged += new EventHandler(markupStrip._vm_SelectedItemChanged);

            markupStrip.UpdateMarkupStrip();
        }

        void _vm_SelectedItemChanged(object sender, EventArgs e)
        {
            UpdateMarkupStrip();
        }

        private static void VirtualWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ActiveObjectMarkupStrip markupStrip = (ActiveObjectMarkupStrip)d;
            markupStrip.UpdateMarkupStrip();
        }

        private static void CurrentScrollValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ActiveObjectMarkupStrip markupStrip = (ActiveObjectMarkupStrip)d;
            markupStrip.UpdateMarkupStrip();
        }

        private static void VisibleWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ActiveObjectMarkupStrip markupStrip = (ActiveObjectMarkupStrip)d;
            markupStrip.UpdateMarkupStrip();
        }

        private void ActiveObjectMarkupStrip_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMarkupStrip();
        }

        private void UpdateMarkupStrip()
        {
            if (_vm == null)
                return;

            ClearStrip();
            // Visible frame range, truncated to whole frames: scroll 250, FrameWidth 10 and
            // VisibleWidth 300 give leftMarker 25 and rightMarker 55.
            uint leftMarker = (uint)(CurrentScrollValue / FrameWidth); // left(back) frame
            uint rightMarker = (uint)((CurrentScrollValue + VisibleWidth) / FrameWidth); // right(forward) frame

            MarkupBlock markupBlock;

            // BlockPoint.X acts as the start frame and BlockPoint.Y as the length in frames, as
            // the offset and width math below shows.
            for (int i = 0; i < _vm.MarkupBlockVmCollection.Count;i++ )
            {
                MarkupBlockVm item = _vm.MarkupBlockVmCollection[i];

                // Skips blocks that end before the first visible frame: X 20 with Y 3 ends at 23,
                // which is below 25.
                if (item.BlockPoint.X + item.BlockPoint.Y < leftMarker) continue;
                // Stops at the first block starting past the right edge, which relies on the
                // collection being ordered by start frame; later blocks are never examined.
                if (item.BlockPoint.X > rightMarker)  break;

                markupBlock = new MarkupBlock(this, item);
                markupBlock.Background = _blockBrush;
                // Offset is negative for a block starting left of the view; X 30 gives 300 − 250 =
                // 50 pixels, and Y 5 gives a width of 50.
                markupBlock.Offset = item.BlockPoint.X * FrameWidth - CurrentScrollValue;
                markupBlock.Width = item.BlockPoint.Y * FrameWidth;
                Children.Add(markupBlock);
                
            }
            // Clips to the visible width so blocks overhanging either edge are cut off.
            _clipRect.Rect = new Rect(0, 0, VisibleWidth, this.ActualHeight);
        }


        /// <summary>
        /// Removes every child, calling Detach on MarkupBlocks first, then re-adds only the
        /// background grid so it is the bottom layer for the next set of blocks.
        /// </summary>
        private void ClearStrip()
        {
            while (Children.Count > 0)
            {
                MarkupBlock block = Children[0] as MarkupBlock;
                if (block != null)
                    block.Detach();
                Children.RemoveAt(0);
            }

            Children.Add(_backgroundGrid);
        }
    }
}
