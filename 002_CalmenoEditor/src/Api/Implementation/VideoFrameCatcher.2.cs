/*
 * Forwards frame-capture requests to a VideoViewControl, which must be assigned to the property
 * before either GetImage overload is called.
 */
using Calmeno.Api;
using System.Windows.Media.Imaging;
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
