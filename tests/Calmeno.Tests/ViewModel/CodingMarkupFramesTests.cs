/*
 * Checks that CodingMarkupFrames.Coding joins frames that have equal markup and consecutive start
 * frames into one run with a count, whatever order they come in. It also checks that DeCoding
 * expands a run back into single frames, each with its own object map. Frames with different
 * markup, or with a gap between their start frames, must stay as separate entries.
 */
using System.Linq;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;
using Xunit;

namespace Calmeno.Tests.ViewModel
{
    public class CodingMarkupFramesTests
    {
        /// <summary>
        /// Builds a frame whose 6x4 matrix marks cells (x,1) and (x+1,1) with the object id and
        /// puts a marker at (x,1), so frames built with the same x and id compare equal.
        /// </summary>
        static Frame Marked(ulong start, int x, uint id)
        {
            var matrix = new MarkupMatrix(6, 4);
            matrix[x, 1] = id;
            matrix[x + 1, 1] = id;
            matrix.Markers.Add(new Marker((ushort)x, 1) { IdActiveObject = (short)id });
            return new Frame { StartVideoFrame = start, ObjectMapList = matrix.Encode() };
        }

        static FrameList List(params Frame[] frames)
        {
            var list = new FrameList();
            foreach (var frame in frames)
                list.Add(frame);
            return list;
        }

        [Fact]
        public void RepeatedFramesAreJoinedAndComeBackOneByOne()
        {
            // The start frames 2, 0, 1, 3 arrive out of order, yet together they still make one
            // run that starts at 0 with a count of 4.
            var frames = List(Marked(2, 1, 1), Marked(0, 1, 1), Marked(1, 1, 1), Marked(3, 1, 1));

            var coded = CodingMarkupFrames.Coding(frames);

            Assert.Single(coded);
            Assert.Equal(0ul, coded[0].StartVideoFrame);
            Assert.Equal(4u, coded[0].CountVideoFrames);
            var decoded = CodingMarkupFrames.DeCoding(coded);
            Assert.Equal(new ulong[] { 0, 1, 2, 3 }, decoded.Select(f => f.StartVideoFrame).ToArray());
            Assert.All(decoded, f => Assert.True(f.CountVideoFrames == 1 && CodingMarkupFrames.CompareFrames(f, frames[0])));
            // Each decoded frame must get its own copy of the map, not a reference shared with its
            // neighbours.
            Assert.NotSame(decoded[0].ObjectMapList, decoded[1].ObjectMapList);
        }

        [Fact]
        public void DifferentOrSeparatedFramesStayApart()
        {
            // Frames 0 and 1 differ in x, and frames 1 and 2 differ in id. Frames 2 and 4 match,
            // but frame 3 is missing between them, so no pair may join.
            var frames = List(Marked(0, 1, 1), Marked(1, 2, 1), Marked(2, 2, 2), Marked(4, 2, 2));

            var coded = CodingMarkupFrames.Coding(frames);

            Assert.Equal(new ulong[] { 0, 1, 2, 4 }, coded.Select(f => f.StartVideoFrame).ToArray());
            Assert.All(coded, f => Assert.Equal(1u, f.CountVideoFrames));
        }
    }
}
