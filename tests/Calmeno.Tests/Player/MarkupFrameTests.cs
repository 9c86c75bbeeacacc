using Calmeno.Editor.ViewModel;
using Calmeno.Markup;
using Calmeno.Player.Extensions;
using Xunit;

namespace Calmeno.Tests.Player
{
    public class MarkupFrameTests
    {
        /// <summary>
        /// The player decodes the markup that covers the current frame into its matrix and reads
        /// the object id at the pointer's cell; a markup holds CountVideoFrames frames from its start.
        /// </summary>
        [Fact]
        public void MarkupCoveringTheFrameGivesTheObjectAtTheCell()
        {
            var source = new MarkupMatrix(8, 6);
            for (int x = 2; x <= 4; x++)
                source[x, 1] = 3;
            var frames = new FrameList();
            frames.Add(new Frame { StartVideoFrame = 0, CountVideoFrames = 10 });
            frames.Add(new Frame { StartVideoFrame = 10, CountVideoFrames = 5, ObjectMapList = source.Encode() });

            Assert.Null(frames.GetMarkupFrame(15));
            var matrix = new MarkupMatrix(8, 6);
            matrix.Decode(frames.GetMarkupFrame(14).ObjectMapList);
            Assert.Equal(3u, matrix[3, 1]);
            Assert.Equal(0u, matrix[3, 2]);
            Assert.Empty(frames.GetMarkupFrame(9).ObjectMapList);
        }
    }
}
