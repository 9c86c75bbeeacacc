/*
 * Checks VideoServiceHelper's conversion decision by making one-second 64x48 gray FLV clips with
 * the ffmpeg command-line tool, one per H.264 profile, and passing their file URIs to
 * IsVideoConversionRequired. xUnit builds a new instance of the class for each test, so every test
 * gets its own temporary folder, created in the constructor and deleted in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using Calmeno.Editor;
using Xunit;

namespace Calmeno.Tests.VideoControl
{
    /// <summary>
    /// VideoServiceHelper's decision whether a video must be converted before marking: only an FLV
    /// holding H.264 Baseline is taken as it is.
    /// </summary>
    public class VideoConversionTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps test instances that run at the same time from writing into the
        /// same folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "calmeno-conversion-" + Guid.NewGuid().ToString("N"));

        public VideoConversionTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the generated clips along with the folder.
            Directory.Delete(_folder, true);
        }

        private Uri MakeFlv(string profile)
        {
            var fileName = Path.Combine(_folder, profile + ".flv");
            var arguments = "-v error -f lavfi -i color=gray:s=64x48:r=25:d=1 -pix_fmt yuv420p -c:v libx264 -profile:v " +
                            profile + " -f flv -y " + fileName;
            // ffmpeg must be found on the PATH, and WaitForExit makes sure the clip is fully
            // written before the helper reads it.
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", arguments) {UseShellExecute = false}))
                ffmpeg.WaitForExit();
            return new Uri(fileName);
        }

        [Fact]
        public void BaselineFlvNeedsNoConversion()
        {
            Assert.False(new VideoServiceHelper().IsVideoConversionRequired(MakeFlv("baseline")));
        }

        [Fact]
        public void FlvOfAnotherProfileNeedsConversion()
        {
            Assert.True(new VideoServiceHelper().IsVideoConversionRequired(MakeFlv("high")));
        }
    }
}
