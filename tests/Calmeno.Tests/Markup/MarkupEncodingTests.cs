/*
 * Tests the run-length markup encoding. Fill builds a MarkupMatrix from text rows. Encode turns it
 * into one map per object id, and Decode writes those maps back into a matrix. Most tests
 * round-trip the matrix through a fresh matrix of the same size and compare every cell. They also
 * check which kinds of block the encoder picks, membership tests on the encoded map, objects too
 * large for the target matrix, and the shift comparison between two maps.
 */
using System.Linq;
using Calmeno.Markup;
using Xunit;

namespace Calmeno.Tests.Markup
{
    public class MarkupEncodingTests
    {
        /// <summary>
        /// Each character is one cell: '.' gives 0 and a digit gives its value, so '3' gives 3u.
        /// Rows shorter than the width leave the remaining cells as the new matrix has them.
        /// </summary>
        static MarkupMatrix Fill(int width, int height, params string[] rows)
        {
            var matrix = new MarkupMatrix(width, height);
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    matrix[x, y] = rows[y][x] == '.' ? 0u : (uint)(rows[y][x] - '0');
            return matrix;
        }

        static void AssertSameCells(MarkupMatrix expected, MarkupMatrix actual)
        {
            // The loop runs over the expected matrix's size, and the failure message names the
            // first cell that differs.
            for (int y = 0; y < expected.Height; y++)
                for (int x = 0; x < expected.Width; x++)
                    Assert.True(expected[x, y] == actual[x, y], string.Format("cell {0},{1}: {2} != {3}", x, y, expected[x, y], actual[x, y]));
        }

        static MarkupMatrix RoundTrip(MarkupMatrix matrix)
        {
            // The target has the source's exact width and height, so no object is skipped for
            // size, unlike in ObjectLargerThanTheTargetMatrixIsSkipped.
            var decoded = new MarkupMatrix(matrix.Width, matrix.Height);
            decoded.Decode(matrix.Encode());
            return decoded;
        }

        [Fact]
        public void TwoObjectsWithMarkersSurviveEncodeAndDecode()
        {
            var matrix = Fill(8, 6,
                ".111....",
                ".111.22.",
                ".111.22.",
                "........",
                "22..2222",
                "........");
            matrix.Markers.Add(new Marker(3, 4) { IdActiveObject = 2 });
            matrix.Markers.Add(new Marker(0, 5) { IdActiveObject = 1 });

            var list = matrix.Encode();
            // The keys are sorted because only the set of ids, 1 and 2, is checked, not the order
            // Encode gives them in.
            Assert.Equal(new uint[] { 1, 2 }, list.Keys.OrderBy(k => k).ToArray());

            var decoded = RoundTrip(matrix);
            AssertSameCells(matrix, decoded);
            // Markers are compared in order by position and object id.
            Assert.Equal(matrix.Markers.Select(m => m.X + "," + m.Y + "," + m.IdActiveObject),
                         decoded.Markers.Select(m => m.X + "," + m.Y + "," + m.IdActiveObject));
        }

        [Fact]
        public void RepeatedRowsCollapseIntoOneRepeatBlock()
        {
            var matrix = Fill(5, 4,
                ".33..",
                ".33..",
                ".33..",
                "3....");
            var map = matrix.Encode()[3];
            // The three identical top rows of object 3 collapse into its first block.
            Assert.Equal(new MarkupBlock(Modifier.MOD_REPEAT, 3), map.Map[0]);
            AssertSameCells(matrix, RoundTrip(matrix));
        }

        [Fact]
        public void RunsOnOneRowAndSkippedRowsKeepTheirPlaces()
        {
            // Two runs on one row (continual modifier), a gap of rows (pass modifier), a run that
            // touches the right edge, and a repeat after a gap.
            var matrix = Fill(7, 8,
                "4.4..44",
                ".......",
                ".......",
                "..4444.",
                "..4444.",
                ".......",
                "......4",
                "4......");
            var map = matrix.Encode()[4];
            // Row 0 holds three separate runs of object 4, which requires a continual block, and
            // the empty rows before row 3 give a pass block.
            Assert.Contains(map.Map, b => b.Start == Modifier.MOD_CONTINUAL);
            Assert.Contains(map.Map, b => b.Start == Modifier.MOD_PASS && b.End == 3);
            AssertSameCells(matrix, RoundTrip(matrix));

            // Every cell's membership must match the matrix, including the runs at the left and
            // right edges.
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    Assert.Equal(matrix[x, y] == 4, map.CheckPointBelong(x, y));
        }

        [Fact]
        public void ObjectLargerThanTheTargetMatrixIsSkipped()
        {
            var matrix = Fill(6, 3,
                "......",
                "....55",
                "......");
            var small = new MarkupMatrix(3, 3);
            small.Decode(matrix.Encode());
            // Object 5 lies in columns 4 and 5, outside a matrix 3 wide, so nothing of it is
            // written.
            Assert.Equal(0u, small[2, 1]);
        }

        [Fact]
        public void ShiftedCopyOfAnObjectComparesAsShift()
        {
            var a = Fill(6, 4, "......", ".66...", ".666..", "......").Encode()[6];
            var b = Fill(6, 4, "......", "...66.", "...666", "......").Encode()[6];
            var c = Fill(6, 4, "......", ".66...", ".66...", "......").Encode()[6];
            PointT<int> shift;
            // b is a moved two columns to the right, so the comparison reports ShiftX with X equal
            // to 2.
            Assert.Equal(ObjectMapCompareStatus.ShiftX, ObjectMap.ObjectMapCompare(b, a, out shift));
            Assert.Equal(2, shift.X);
            // c lacks a's third cell on row 2, so the shapes differ.
            Assert.Equal(ObjectMapCompareStatus.Different, ObjectMap.ObjectMapCompare(c, a, out shift));
        }
    }
}
