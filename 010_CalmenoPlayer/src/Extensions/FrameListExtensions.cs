using System.Linq;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Player.Extensions
{
    public static class FrameListExtensions
    {
        /// <summary>
        /// The markup that holds for the video frame: the one whose CountVideoFrames frames from
        /// StartVideoFrame include it; null where no markup covers the frame.
        /// </summary>
        public static Frame GetMarkupFrame(this FrameList frames, uint videoFrame)
        {
            return frames.FirstOrDefault(frame => frame.StartVideoFrame <= videoFrame && videoFrame < frame.StartVideoFrame + frame.CountVideoFrames);
        }
    }
}
