// Stand-in for Emgu CV 2.x's Emgu.CV.CvEnum and Emgu.CV.Structure (the library is not served
// here): the capture property and the colour type that the video player names.
namespace Emgu.CV.CvEnum
{
    public enum CAP_PROP
    {
        CV_CAP_PROP_POS_MSEC = 0
    }
}

namespace Emgu.CV.Structure
{
    /// <summary>
    /// Blue, green, red colour order: the only one Capture gives.
    /// </summary>
    public struct Bgr
    {
    }
}
