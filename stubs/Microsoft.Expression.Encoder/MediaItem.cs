// Stand-in for Expression Encoder 4's media item classes (Microsoft.Expression.Encoder, not served
// here): a media item is its sources in order, each source the clips kept from one file, read with
// ffprobe; Job encodes them.
using System;
using System.Collections.Generic;
using System.Drawing;
using Calmeno.Stubs.FFmpeg;
using Microsoft.Expression.Encoder.Profiles;

namespace Microsoft.Expression.Encoder
{
    public class MediaItem
    {
        public MediaItem(string fileName)
        {
            Sources = new List<Source> {new Source(fileName)};
            OutputFormat = new WindowsMediaOutputFormat();
            AudioGainLevel = 1;
            AudioOverlayGainLevel = 1;
        }

        public List<Source> Sources { get; private set; }

        public WindowsMediaOutputFormat OutputFormat { get; set; }

        public MediaFile MainMediaFile
        {
            get { return Sources[0].MediaFile; }
        }

        public TimeSpan FileDuration
        {
            get { return MainMediaFile.Duration; }
        }

        /// <summary>
        /// The first file's video profile where it is Windows Media, which can be written again as
        /// it is; else null.
        /// </summary>
        public AdvancedVC1VideoProfile SourceVideoProfile
        {
            get
            {
                var file = MainMediaFile;
                if (!file.IsWindowsMedia || file.VideoStreams.Count == 0) return null;
                return new AdvancedVC1VideoProfile
                           {Size = file.VideoStreams[0].VideoSize, Bitrate = new ConstantBitrate(MediaFile.Kilobits(file.Video))};
            }
        }

        /// <summary>
        /// The first file's audio profile where it is Windows Media with sound; else null.
        /// </summary>
        public WmaAudioProfile SourceAudioProfile
        {
            get
            {
                var file = MainMediaFile;
                if (!file.IsWindowsMedia || file.Audio == null) return null;
                return new WmaAudioProfile {Bitrate = new ConstantBitrate(MediaFile.Kilobits(file.Audio))};
            }
        }

        /// <summary>
        /// Multiplies the sources' sound: 0 silences it, 1 keeps it.
        /// </summary>
        public double AudioGainLevel { get; set; }

        /// <summary>
        /// A sound file mixed in from the start of the output.
        /// </summary>
        public string AudioOverlayFileName { get; set; }

        public double AudioOverlayGainLevel { get; set; }

        /// <summary>
        /// Repeats the sound file to the end of the output or to AudioOverlayEndTime.
        /// </summary>
        public bool AudioOverlayLoop { get; set; }

        /// <summary>
        /// Where the sound file stops; zero for its own end.
        /// </summary>
        public TimeSpan AudioOverlayEndTime { get; set; }
    }

    /// <summary>
    /// Windows Media output: ASF with Windows Media Video 8 and Windows Media Audio 2.
    /// </summary>
    public class WindowsMediaOutputFormat
    {
        public AdvancedVC1VideoProfile VideoProfile { get; set; }

        public WmaAudioProfile AudioProfile { get; set; }
    }

    public class Source
    {
        /// <summary>
        /// A source starts with one clip that keeps the whole file.
        /// </summary>
        public Source(string fileName)
        {
            MediaFile = new MediaFile(fileName);
            Clips = new List<Clip> {new Clip {EndTime = MediaFile.Duration}};
        }

        public MediaFile MediaFile { get; private set; }

        public List<Clip> Clips { get; private set; }
    }

    public class Clip
    {
        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }
    }

    public class MediaFile
    {
        internal readonly string FileName;
        internal readonly bool IsWindowsMedia;
        internal readonly Dictionary<string, string> Video;
        internal readonly Dictionary<string, string> Audio;
        /// <summary>
        /// Seconds from the file's start to its first picture.
        /// </summary>
        internal readonly double VideoStart;

        internal MediaFile(string fileName)
        {
            var probe = Probe.Open(fileName);
            if (probe == null)
                throw new InvalidOperationException("Cannot read the media file " + fileName);

            FileName = fileName;
            IsWindowsMedia = Probe.Text(probe.Format, "format_name") == "asf";
            Video = probe.First("video");
            Audio = probe.First("audio");
            Duration = TimeSpan.FromSeconds(probe.Duration(Video ?? Audio));
            if (Video != null)
                VideoStart = probe.Start(Video);
            VideoStreams = new List<VideoStream>();
            if (Video != null)
                VideoStreams.Add(new VideoStream
                                     {
                                         VideoSize = new Size((int) Probe.Number(Video, "width"), (int) Probe.Number(Video, "height")),
                                         FrameRate = Probe.FrameRate(Video)
                                     });
        }

        public TimeSpan Duration { get; private set; }

        public List<VideoStream> VideoStreams { get; private set; }

        internal static int Kilobits(Dictionary<string, string> stream)
        {
            return (int) (Probe.Number(stream, "bit_rate") / 1000);
        }
    }

    public class VideoStream
    {
        public Size VideoSize { get; internal set; }

        public double FrameRate { get; internal set; }
    }
}
