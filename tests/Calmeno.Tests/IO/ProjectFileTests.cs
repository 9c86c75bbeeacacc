using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calmeno.Editor.ViewModel;
using Calmeno.IO;
using Calmeno.Markup;
using Xunit;

namespace Calmeno.Tests.IO
{
    /// <summary>
    /// The parts of saving and opening a project that run without WPF: the project block in an
    /// ASF file, and the markup as the writers prepare it. (The readers and writers themselves
    /// reach the model's WPF colours, which Mono can't load.)
    /// </summary>
    public class ProjectFileTests
    {
        [Fact]
        public void ProjectStoredInAsfIsReadBackAndReplacedWhenStoredAgain()
        {
            string asf = Path.Combine(Path.GetTempPath(), "calmeno-io-" + Guid.NewGuid().ToString("N") + ".asf");
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
                "-v error -f lavfi -i testsrc=s=32x24:r=10:d=1 -c:v wmv2 -y " + asf) { UseShellExecute = false }))
                ffmpeg.WaitForExit();
            try
            {
                long videoLength = new FileInfo(asf).Length;
                byte[] second = { 42, 136, 0, 0, 0, 0, 4, 0, 2 };
                using (var file = new FileStream(asf, FileMode.Open, FileAccess.ReadWrite))
                {
                    FileASF.WriteAvs(new MemoryStream(new byte[] { 42, 136, 1, 2, 3 }), file);
                    file.Position = 0;
                    FileASF.WriteAvs(new MemoryStream(second), file);

                    file.Position = 0;
                    Assert.Equal(second, ((MemoryStream)FileASF.ReadAvs(file)).ToArray());
                    Assert.Equal(videoLength + 28 + second.Length, file.Length);
                }
                // The video still plays: all 10 frames are read past the stored project.
                var probe = new ProcessStartInfo("ffprobe", "-v error -count_frames -select_streams v " +
                    "-show_entries stream=nb_read_frames -of csv=p=0 " + asf) { UseShellExecute = false, RedirectStandardOutput = true };
                using (var ffprobe = Process.Start(probe))
                    Assert.Equal("10", ffprobe.StandardOutput.ReadToEnd().Trim());
            }
            finally
            {
                File.Delete(asf);
            }
        }

        [Fact]
        public void MarkupPastTheVideosEndIsLeftOutAndBlocksStoredWithoutEndDecode()
        {
            // Two runs on one row: the block between them is MarkupBlock.EmptyBlock, which the
            // writers store without its End and the readers leave at 0.
            var matrix = new MarkupMatrix(6, 3);
            matrix[0, 1] = matrix[1, 1] = matrix[4, 1] = 1;
            var frames = new FrameList();
            frames.Add(new Frame { StartVideoFrame = 9, ObjectMapList = matrix.Encode() });
            frames.Add(new Frame { StartVideoFrame = 3, CountVideoFrames = 4, ObjectMapList = matrix.Encode() });
            frames.Add(new Frame { StartVideoFrame = 0, ObjectMapList = matrix.Encode() });

            FrameList saved = ClearRemovedObjects.ClearFrames(frames, 5);

            Assert.Equal(new[] { "0+1", "3+2" }, saved.Select(f => f.StartVideoFrame + "+" + f.CountVideoFrames));
            var blocks = saved[0].ObjectMapList[1].Map;
            Assert.Contains(blocks, b => b.Start == MarkupBlock.EmptyBlock);
            Assert.All(blocks.Where(b => b.Start == MarkupBlock.EmptyBlock), b => Assert.Equal(0, b.End));
        }
    }
}
