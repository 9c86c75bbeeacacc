/*
 * A sidebar panel docked to one edge of the player that hosts a browser view for a URL, HTML or
 * subtitles. The constructor styles it from the active object, places and rotates the toggle
 * button for the chosen edge, and builds two storyboards that scale the panel along its docking
 * axis. Unless the sidebar is Static, it starts collapsed at zero scale; Show and Hide play the
 * storyboards, and their Completed handlers fix the final scale and visibility. UpdateSidebar
 * sizes and places the panel from the player's current size. Mouse movement raises it through the
 * player's shared z-index counter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Calmeno.Editor.ViewModel;
using Calmeno.Player.Statistics;

namespace Calmeno.Player
{
    /// <summary>
    /// Represents an Active Sidebar
    /// </summary>
    public partial class CalmenoSidebar : UserControl
    {
        #region Properties
        
        #region Public Properties

        /// <summary>
        /// Registered with Left as the default. The constructor and the animations read the
        /// location from the active object, not from this property.
        /// </summary>
        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register(
                "Location",
                typeof(ActiveObjectSidebarLocation),
                typeof(CalmenoSidebar),
                new PropertyMetadata(ActiveObjectSidebarLocation.Left, LocationPropertyChanged)
            );

        public ActiveObjectSidebarLocation SidebarLocation
        {
            get { return (ActiveObjectSidebarLocation)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        /// <summary>
        /// Canvas attached properties; they position and stack the sidebar only while it sits in a
        /// Canvas.
        /// </summary>
        public double Left
        {
            get { return (double)this.GetValue(Canvas.LeftProperty); }
            set { this.SetValue(Canvas.LeftProperty, value); }
        }

        public double Top
        {
            get { return (double)this.GetValue(Canvas.TopProperty); }
            set { this.SetValue(Canvas.TopProperty, value); }
        }

        public int ZIndex
        {
            get { return (int)this.GetValue(Canvas.ZIndexProperty); }
            set { this.SetValue(Canvas.ZIndexProperty, value); }
        }

        public ActiveObject ActiveObject
        {
            get
            {
                return _activeObject;
            }
        }

        #endregion

        #region Private Properties

        private InteractivePlayer _player;
        private ActiveObject _activeObject;
        /// <summary>
        /// Both are built once by InitializeAnimation. Show and Hide only pause and restart them.
        /// </summary>
        private Storyboard _boardShow;
        private Storyboard _boardHide;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Creates and initialize instance of CalmenoSidebar
        /// </summary>
        public CalmenoSidebar(
                InteractivePlayer player,
                ActiveObject activeObject
            )
        {
            #region Exceptions

            if (player == null)
                throw new ArgumentNullException("player");

            if (activeObject == null)
                throw new ArgumentNullException("activeObject");

            #endregion

            InitializeComponent();

            _player = player;
            _activeObject = activeObject;

            Browser.Player = _player;

            // SidebarTransparency is a percentage: 25 gives opacity 0.75, 0 gives fully opaque and
            // 100 fully transparent. Only GridBackground is faded, not the whole control.
            GridBackground.Opacity = 1.0f - (_activeObject.SidebarTransparency / 100.0f);
            GridBackground.Background = new SolidColorBrush(_activeObject.SidebarColor);

            if (!_activeObject.SidebarСloseButton)
            {
                ButtonClose.Visibility = Visibility.Collapsed;
            }

            if (_activeObject.SidebarSplitter)
            {
                ButtonToggleClose.Visibility = Visibility.Collapsed;
            }

            MouseMove += new MouseEventHandler(CalmenoSidebar_MouseMove);

            // Left keeps the layout from XAML. The other edges move the toggle button to another
            // grid cell and rotate it. The Top case also gives the control a 10×10 starting size,
            // which UpdateSidebar replaces.
            switch (activeObject.SidebarLocation)
            {
                case ActiveObjectSidebarLocation.Right:
                    {
                        LayoutTransformToggleButton.SetValue(Grid.ColumnProperty, 2);
                        RotateTransformButton.Angle = 180;

                        break;
                    }
                case ActiveObjectSidebarLocation.Top:
                    {
                        LayoutTransformToggleButton.SetValue(Grid.ColumnProperty, 1);
                        LayoutTransformToggleButton.SetValue(Grid.RowProperty, 2);
                        RotateTransformButton.Angle = -90;

                        this.Width = 10;
                        this.Height = 10;

                        break;
                    }
                case ActiveObjectSidebarLocation.Bottom:
                    {
                        LayoutTransformToggleButton.SetValue(Grid.ColumnProperty, 1);
                        LayoutTransformToggleButton.SetValue(Grid.RowProperty, 0);
                        RotateTransformButton.Angle = 90;

                        break;
                    }
                case ActiveObjectSidebarLocation.Left:
                    {
                        break;
                    }
            }

            // Runs after the location switch. For non-Static sidebars it collapses the control and
            // zeroes its docking axis, so such a sidebar stays hidden until Show is called.
            InitializeAnimation();

            // Send Sidebar open event
            if (_activeObject.SidebarBehaviour == EnableBehaviour.OnClick)
            {
                // The player's shared builder is cleared first so no fields from an earlier event
                // carry into this one.
                _player._statisticsStringBuilder.Clear();
                _player._statisticsStringBuilder.ObjectType = StatisticsObjectType.Sidebar;
                _player._statisticsStringBuilder.ObjectName = _activeObject.Title;
                _player._statisticsStringBuilder.ObjectID = _activeObject.ID;

                _player.StatisticsManager.Send(_player._statisticsStringBuilder.ToString());
            }
        }
  
        private static void LocationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Callback methods
        
        /// <summary>
        /// Same bring-to-front rule as the pictures: the sidebar takes the next counter value only
        /// if its index is below the counter.
        /// </summary>
        private void CalmenoSidebar_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.ZIndex < _player._currentZIndex)
            {
                _player._currentZIndex++;
                this.ZIndex = _player._currentZIndex;
            }
        }

        #endregion

        /// <summary>
        /// A Static sidebar is collapsed immediately; all other sidebars play the hide
        /// animation, which collapses them when it completes.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            if (_activeObject.SidebarBehaviour != EnableBehaviour.Static)
            {
                Hide();
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Both axes get the same factor, so the content keeps its aspect ratio; for example, 0.5
        /// halves it in both directions.
        /// </summary>
        public void SetContentScale(double scale)
        {
            ScaleContent.ScaleX = scale;
            ScaleContent.ScaleY = scale;

            LayoutTransform.TransformUpdated();
        }

        /// <summary>
        /// The content setters forward to the hosted browser, and the sidebar keeps no copy of the
        /// content.
        /// </summary>
        public void SetContentUrl(string url)
        {
            Browser.SetContentUrl(url);
        }

        public void SetContentHtml(string html)
        {
            Browser.SetContentHtml(html);
        }

        public void SetContentSubtitles(string subtitles)
        {
            Browser.SetContentSubtitles(subtitles);
        }


        private void InitializeAnimation()
        {
            // Show and hide both take 0.2 s.
            TimeSpan transitionDuration = TimeSpan.FromSeconds(0.2);

            _boardShow = new Storyboard();

            // FillBehavior.Stop drops the animated value when a storyboard ends. Each Completed
            // handler therefore writes the final scale into the transform itself; without that,
            // the panel would snap back to its pre-animation scale.
            _boardShow.FillBehavior = FillBehavior.Stop;
            _boardShow.Completed += new EventHandler(_boardShow_Completed);

            // Targets this control, so the property paths below resolve through the control's
            // RenderTransform as a ScaleTransform.
            Storyboard.SetTarget(_boardShow, this);

            // There is a single key frame at the end, so the animation starts from the transform's
            // current scale. A Show that interrupts a Hide therefore grows from the partial scale
            // rather than from zero.
            DoubleAnimationUsingKeyFrames showScaleAnimation = new DoubleAnimationUsingKeyFrames();

            showScaleAnimation.KeyFrames.Add(
                new LinearDoubleKeyFrame()
                {
                    KeyTime = KeyTime.FromTimeSpan(transitionDuration),
                    Value = 1.0
                });


             _boardShow.Children.Add(showScaleAnimation);

            _boardHide = new Storyboard();

            _boardHide.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget(_boardHide, this);
            _boardHide.Completed += new EventHandler(BoardHide_Completed);

            DoubleAnimationUsingKeyFrames hideScaleAnimation = new DoubleAnimationUsingKeyFrames();

            
            hideScaleAnimation.KeyFrames.Add(
                new LinearDoubleKeyFrame()
                {
                    KeyTime = KeyTime.FromTimeSpan(transitionDuration),
                    Value = 0.0
                });

            _boardHide.Children.Add(hideScaleAnimation);

            // Left and Right animate ScaleX, while Top and Bottom animate ScaleY. Left's origin
            // (1,0) scales the panel out from its right edge, and Bottom's (0,1) from its bottom
            // edge. Right and Top keep the default top-left origin.
            switch (this._activeObject.SidebarLocation)
            {
                case ActiveObjectSidebarLocation.Left:
                    {
                        Storyboard.SetTargetProperty(showScaleAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));
                        Storyboard.SetTargetProperty(hideScaleAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));

                        this.RenderTransformOrigin = new Point(1, 0);

                        // Unless the sidebar is Static it starts collapsed and at zero scale,
                        // so Show can animate it open from nothing.
                        if (_activeObject.SidebarBehaviour != EnableBehaviour.Static)
                        {
                            this.ScaleTransformSidebar.ScaleX = 0;
                            this.Visibility = Visibility.Collapsed;
                        }

                    } break;

                case ActiveObjectSidebarLocation.Top:
                    {
                        Storyboard.SetTargetProperty(showScaleAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));
                        Storyboard.SetTargetProperty(hideScaleAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));

                        if (_activeObject.SidebarBehaviour != EnableBehaviour.Static)
                        {
                            this.ScaleTransformSidebar.ScaleY = 0;
                            this.Visibility = Visibility.Collapsed;
                        }

                    } break;

                case ActiveObjectSidebarLocation.Right:
                    {
                        Storyboard.SetTargetProperty(showScaleAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));
                        Storyboard.SetTargetProperty(hideScaleAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));

                        if (_activeObject.SidebarBehaviour != EnableBehaviour.Static)
                        {
                            this.ScaleTransformSidebar.ScaleX = 0;
                            this.Visibility = Visibility.Collapsed;
                        }

                    } break;

                case ActiveObjectSidebarLocation.Bottom:
                    {
                        Storyboard.SetTargetProperty(showScaleAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));
                        Storyboard.SetTargetProperty(hideScaleAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));

                        this.RenderTransformOrigin = new Point(0, 1);

                        if (_activeObject.SidebarBehaviour != EnableBehaviour.Static)
                        {
                            this.ScaleTransformSidebar.ScaleY = 0;
                            this.Visibility = Visibility.Collapsed;
                        }

                    } break;
            }
        }
        /// <summary>
        /// Writes the end value that FillBehavior.Stop would otherwise drop. Both axes are set, so
        /// whichever axis was animated ends at full size.
        /// </summary>
        private void _boardShow_Completed(object sender, EventArgs e)
        {
            this.ScaleTransformSidebar.ScaleX = 1;
            this.ScaleTransformSidebar.ScaleY = 1;
        }

        /// <summary>
        /// Zeroes only the docking axis, matching the start state set in InitializeAnimation. It
        /// then collapses the control so it takes no space and receives no mouse input.
        /// </summary>
        private void BoardHide_Completed(object sender, EventArgs e)
        {
            if (_activeObject.SidebarLocation == ActiveObjectSidebarLocation.Left ||
                _activeObject.SidebarLocation == ActiveObjectSidebarLocation.Right)
            {
                this.ScaleTransformSidebar.ScaleX = 0;
            }
            else
            {
                this.ScaleTransformSidebar.ScaleY = 0;
            }

            this.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Visible is set first because a collapsed control does not render, so the animation would
        /// run unseen. Pausing the hide storyboard keeps it from completing and collapsing the
        /// panel during the show.
        /// </summary>
        public void Show()
        {
            this.Visibility = Visibility.Visible;

            _boardHide.Pause();
            _boardShow.Begin();
        }

        /// <summary>
        /// Pausing the show keeps its Completed handler from resetting the scale to 1 after hiding
        /// begins. The control stays Visible until the hide completes.
        /// </summary>
        public void Hide()
        {
            _boardShow.Pause();
            _boardHide.Begin();
        }

        /// <summary>
        /// Returns without changes until the player has explicit Width and Height. NaN (Auto) sizes
        /// on this control are replaced with 0 before the new size is computed.
        /// </summary>
        public void UpdateSidebar()
        {
            if (double.IsNaN(_player.Width) || double.IsNaN(_player.Height))
            {
                return;
            }

            if (double.IsNaN(this.Width))
            {
                this.Width = 0;
            }

            if (double.IsNaN(this.Height))
            {
                this.Height = 0;
            }

            // SidebarSize is one number used for both axes. Only the axis across the docking edge
            // is applied below: width for Left and Right, height for Top and Bottom.
            double width = _activeObject.SidebarSize;
            double height = _activeObject.SidebarSize;

            // A size of zero is treated as 40 and switches the active object's size type to
            // Percent. The SidebarSize value itself stays 0.
            if (_activeObject.SidebarSize == 0)
            {
                height = width = 40;
                _activeObject.SidebarSizeType = VisualObjectSizeType.Percent;
            }

            // Percent sizes are taken of the player's size. With a 1000×600 player and a size of
            // 40, the width is 400 and the height is 240; otherwise the size is used as absolute
            // units.
            if (_activeObject.SidebarSizeType == VisualObjectSizeType.Percent)
            {
                width = _player.Width / 100 * width;
                height = _player.Height / 100 * height;
            }

            // Left and Bottom also move the control. Left sets its Left to the player width minus
            // its width (600 in the example above), and Bottom sets its Top to the player height
            // minus its height (360). Right and Top keep their current position.
            switch (_activeObject.SidebarLocation)
            {
                case ActiveObjectSidebarLocation.Left:
                    {
                        this.Left = _player.Width - width;

                        this.Width = width;
                        this.Height = _player.Height;
                        
                    } break;
                case ActiveObjectSidebarLocation.Right:
                    {
                        this.Width = width;
                        this.Height = _player.Height;

                    } break;
                case ActiveObjectSidebarLocation.Top:
                    {
                        this.Width = this._player.Width;
                        this.Height = height;

                    } break;
                case ActiveObjectSidebarLocation.Bottom:
                    {
                        this.Top = _player.Height - height;

                        this.Width = _player.Width;
                        this.Height = height;

                    } break;
            }
        }
    }
}
