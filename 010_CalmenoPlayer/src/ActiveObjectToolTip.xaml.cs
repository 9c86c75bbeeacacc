/*
 * A tooltip body that shows an object's name and up to four icons. Each bool property reads or
 * writes one icon's visibility rather than keeping its own field.
 */
using System.Windows.Controls;
using System.Windows;

namespace Calmeno.Player
{
    public partial class ActiveObjectToolTip : UserControl
    {
        public string Text
        {
            get { return name.Text; }
            set { name.Text = value; }
        }

        public bool IsTransition
        {
            get { return FromVisibility(transitionImage); }
            set { SetVisibility(transitionImage, value); }
        }

        public bool IsPopup
        {
            get { return FromVisibility(popupImage); }
            set { SetVisibility(popupImage, value); }
        }

        public bool IsSidebar
        {
            get { return FromVisibility(sidebarImage); }
            set { SetVisibility(sidebarImage, value); }
        }

        public bool IsLink
        {
            get { return FromVisibility(linkImage); }
            set { SetVisibility(linkImage, value); }
        }

        public ActiveObjectToolTip()
        {
            InitializeComponent();

            #region Default values

            this.IsTransition = false;
            this.IsPopup = false;
            this.IsSidebar = false;
            this.IsLink = false;

            #endregion
        }

        /// <summary>
        /// False collapses the image, so it takes no layout space and the remaining icons close up.
        /// </summary>
        private void SetVisibility(Image image, bool visible)
        {
            image.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool FromVisibility(Image image)
        {
            // Only Visible counts as true, so an image set to Hidden elsewhere reads as false.
            return image.Visibility == Visibility.Visible ? true : false;
        }

    }
}
