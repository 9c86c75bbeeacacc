/*
 * Gets frame images by passing each call to the assigned VideoViewControl. That property must be
 * set before either GetImage overload is called.
 */
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Editor.Controls.Wpf.VideoControl;

namespace Calmeno.Editor.Api.Implementation
{
    public class VideoFrameCatcher : IVideoFrameCatcher
    {
        public VideoViewControl VideoViewControl { get; set; }
        public WriteableBitmap GetImage(int width, int height)
        {
            return VideoViewControl.GetImage(width, height);
        }

        public WriteableBitmap GetImage()
        {
            return VideoViewControl.GetImage();
        }
    }
}
