using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using MediaInfoLib;
using Microsoft.Expression.Encoder;
using Microsoft.Expression.Encoder.Profiles;
using Xunit;

namespace Calmeno.Tests.Stubs
{
    /// <summary>
    /// The stand-ins for Emgu CV, MediaInfoLib and Expression Encoder, called as 005's video view and
    /// VideoServiceHelper call them, on a video made here: 50 frames at 25 fps, each a shade lighter
    /// than the one before, with a tone.
    /// </summary>
    public class FFmpegStubsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "calmeno-stubs-" + Guid.NewGuid().ToString("N"));
        private readonly string _video;

        public FFmpegStubsTests()
        {
            Directory.CreateDirectory(_folder);
            _video = Path.Combine(_folder, "shades.mp4");
            var arguments = "-v error -f lavfi -i color=black:s=64x48:r=25:d=2,format=gray,geq=lum=N*5 -f lavfi -i sine=d=2 " +
                            "-pix_fmt yuv420p -c:v libx264 -c:a aac -y " + _video;
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", arguments) {UseShellExecute = false}))
                ffmpeg.WaitForExit();
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static double Shade(Image<Bgr, byte> frame)
        {
            using (frame)
                return frame.Bytes.Average(b => (double) b);
        }

        private static List<double> Shades(string fileName)
        {
            var shades = new List<double>();
            using (var capture = new Capture(fileName))
            {
                Image<Bgr, byte> frame;
                while ((frame = capture.QueryFrame()) != null)
                    shades.Add(Shade(frame));
            }
            return shades;
        }

        [Fact]
        public void CaptureGivesEveryFrameInOrder()
        {
            var shades = Shades(_video);

            Assert.Equal(50, shades.Count);
            for (var i = 1; i < shades.Count; i++)
                Assert.True(shades[i] > shades[i - 1], "frame " + i);
        }

        [Fact]
        public void SeekBackLandsOnTheAskedFrame()
        {
            var shades = Shades(_video);
            using (var capture = new Capture(_video))
            {
                for (var i = 0; i < 30; i++)
                    capture.QueryFrame().Dispose();

                // Frame 12 at 25 fps, as MediaElementEmguWrapper.UpdatePosition asks for it.
                capture.SetCaptureProperty(CAP_PROP.CV_CAP_PROP_POS_MSEC, 12 * 1000 / 25.0);

                Assert.Equal(480, capture.GetCaptureProperty(CAP_PROP.CV_CAP_PROP_POS_MSEC), 6);
                Assert.Equal(shades[12], Shade(capture.QueryFrame()), 6);
                Assert.Equal(shades[13], Shade(capture.QueryFrame()), 6);
            }
        }

        [Fact]
        public void MediaInfoAnswersSizeRateAndDuration()
        {
            var mediaInfo = new MediaInfo();
            Assert.True(mediaInfo.Open(_video) > 0);

            mediaInfo.Option("Inform", "Video;%Width%");
            Assert.Equal(64u, UInt32.Parse(mediaInfo.Inform()));
            mediaInfo.Option("Inform", "Video;%Height%");
            Assert.Equal(48u, UInt32.Parse(mediaInfo.Inform()));
            mediaInfo.Option("Inform", "Video;%FrameRate%");
            Assert.Equal(25.0, Double.Parse(mediaInfo.Inform(), CultureInfo.CreateSpecificCulture("en-US")));
            mediaInfo.Option("Inform", "Video;%Duration%");
            Assert.Equal(2000.0, Double.Parse(mediaInfo.Inform()));
            mediaInfo.Close();
        }

        [Fact]
        public void JobWithANarrowedClipKeepsTheAskedFragment()
        {
            // As VideoServiceHelper.ClipVideoFragment sets it up: frames 10 to 29 are kept.
            var job = new Job();
            var mediaItem = new MediaItem(_video);
            mediaItem.OutputFormat = new WindowsMediaOutputFormat();
            mediaItem.OutputFormat.VideoProfile = new AdvancedVC1VideoProfile
                                                      {
                                                          Size = mediaItem.MainMediaFile.VideoStreams[0].VideoSize,
                                                          Bitrate = new ConstantBitrate(500)
                                                      };
            mediaItem.OutputFormat.AudioProfile = new WmaAudioProfile();
            mediaItem.Sources[0].Clips[0].StartTime = TimeSpan.FromMilliseconds(400);
            mediaItem.Sources[0].Clips[0].EndTime = TimeSpan.FromMilliseconds(1200);
            job.MediaItems.Add(mediaItem);
            job.CreateSubfolder = false;
            job.OutputDirectory = _folder;
            job.DefaultMediaOutputFileName = "clip.wmv";

            job.Encode();

            var source = Shades(_video);
            var clip = Shades(Path.Combine(_folder, "clip.wmv"));
            Assert.Equal(20, clip.Count);
            // Lossy encoding moves a shade by less than half the step between frames.
            Assert.InRange(clip[0], source[10] - 2.5, source[10] + 2.5);
            Assert.InRange(clip[19], source[29] - 2.5, source[29] + 2.5);
        }
    }
}
