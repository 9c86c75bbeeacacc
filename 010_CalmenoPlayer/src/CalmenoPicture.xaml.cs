/*
 * A popup picture placed on the player's canvas. It loads its image from the active object's
 * PictureContent and reports an open event to the player's statistics when the picture opens on
 * click. It brings itself to the front when the mouse moves over it. Position and stacking are
 * Canvas attached properties, so they only take effect while the control sits in a Canvas. The
 * front-most value is a counter held by the player and shared with the sidebars.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Calmeno.Editor.ViewModel;
using Calmeno.Player.Statistics;


namespace Calmeno.Player
{
    /// <summary>
    /// Represent an Active Picture
    /// </summary>
    public partial class CalmenoPicture : UserControl
    {
        #region Properties

        #region Public Properties

        /// <summary>
        /// Refreshed on every mouse move over the picture, not only when it first appears.
        /// </summary>
        public DateTime LastShowTime
        {
            get;
            set;
        }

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

        private ActiveObject _activeObject;
        public InteractivePlayer _player;
        internal Point _anchorPoint;
        
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Creates and initialize instance of CalmenoPicture
        /// </summary>
        public CalmenoPicture(InteractivePlayer player, ActiveObject activeObject)
        {
            if (player == null)
                throw new ArgumentNullException("player");

            if (activeObject == null)
                throw new ArgumentNullException("activeObject");

            InitializeComponent();

            _player = player;
            _activeObject = activeObject;

            // PictureContent must be an absolute URI string, because the Uri constructor throws on
            // a relative one.
            ImageMain.Source = new BitmapImage(new Uri(_activeObject.PictureContent));

            MouseMove += new MouseEventHandler(CalmenoPicture_MouseMove);

            //Send Picture open event
            if (_activeObject.PictureBehaviour == EnableBehaviour.OnClick)
            {
                // The builder belongs to the player and is shared by every popup and sidebar, so
                // it is cleared before this object's fields are filled in.
                _player._statisticsStringBuilder.Clear();
                _player._statisticsStringBuilder.ObjectType = StatisticsObjectType.Popup;
                _player._statisticsStringBuilder.ObjectName = _activeObject.Title;
                _player._statisticsStringBuilder.ObjectID = _activeObject.ID;

                _player.StatisticsManager.Send(_player._statisticsStringBuilder.ToString());
            }
        }

        #endregion
        #region Callback methods

        private void CalmenoPicture_MouseMove(object sender, MouseEventArgs e)
        {
            this.LastShowTime = DateTime.Now;
            // The picture is raised only when the shared counter is higher than its own index. For
            // example, with the counter at 7 and this picture at 3, the counter becomes 8 and the
            // picture takes 8. If the picture already holds 8, nothing changes.
            if (this.ZIndex < _player._currentZIndex)
            {
                _player._currentZIndex++;
                this.ZIndex = _player._currentZIndex;
            }
        }

        #endregion
    }
}
