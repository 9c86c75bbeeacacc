// Stand-in for Expression Encoder 4's output profiles (Microsoft.Expression.Encoder.Profiles, not
// served here): the size, bitrates and key frame distance that Job hands on to ffmpeg. ffmpeg has
// no VC-1 encoder, so the VC-1 profile is written as Windows Media Video 8.
using System;
using System.Drawing;

namespace Microsoft.Expression.Encoder.Profiles
{
    public class AdvancedVC1VideoProfile
    {
        public AdvancedVC1VideoProfile()
        {
            // Expression Encoder's default.
            KeyFrameDistance = TimeSpan.FromSeconds(5);
        }

        public Size Size { get; set; }

        public ConstantBitrate Bitrate { get; set; }

        public TimeSpan KeyFrameDistance { get; set; }
    }

    public class WmaAudioProfile
    {
        public WmaAudioProfile()
        {
            Bitrate = new ConstantBitrate(128);
        }

        public ConstantBitrate Bitrate { get; set; }
    }

    public class ConstantBitrate
    {
        /// <param name="bitrate">Kilobits per second.</param>
        public ConstantBitrate(int bitrate)
        {
            BitrateValue = bitrate;
        }

        public int BitrateValue { get; private set; }
    }
}
