/*
 * One entry of an encoded map. For a plain stretch, Start..End is an inclusive column range. When
 * Start holds a Modifier constant, the block is an instruction and End is its argument. Blocks
 * compare by value on both fields.
 */
using System;

namespace Calmeno.Markup
{
	public struct MarkupBlock
	{
		public ushort Start;
		public ushort End;

		/// <summary>
		/// Start of a block that has no End: the files store it as Start alone.
		/// </summary>
		public const ushort EmptyBlock = Modifier.MOD_CONTINUAL;
	 	
	 	public MarkupBlock(ushort start, ushort end) {
            Start = start;
            End = end;
        }
        
        public static bool operator==(MarkupBlock lhs, MarkupBlock rhs) {
            return (lhs.Start == rhs.Start) && (lhs.End == rhs.End);
        }
	
        public static bool operator!=(MarkupBlock lhs, MarkupBlock rhs) {
            return !(lhs == rhs);
        }
        
        public override bool Equals(Object obj) {
            if (!(obj is MarkupBlock))
                return false;
            return (this == (MarkupBlock)obj);
        }
	        
        public override int GetHashCode()
        {
            return Start.GetHashCode() + End.GetHashCode();
        }
			
        /// <summary>
        /// Counts the cells from (x, y) onward in the given direction that hold the same id, the
        /// start cell included, and stops at the matrix edge. For a row 5,5,5,0 and x = 0, the loop
        /// breaks at index 3 and returns 3. The result is at least 1 even when the loop never runs.
        /// </summary>
        public static ushort GetStretchLen(Calmeno.Markup.MarkupMatrix matrix, ushort x, ushort y, CodingType direction) {
            if (matrix == null) throw new ArgumentNullException("matrix");
            uint cell = matrix[x, y];
            var offsetPoint = new PointT<ushort>(x, y);
            ushort maxOffset = (ushort)(direction == CodingType.Horizontal ? matrix.Width - x : matrix.Height - y);
            ushort index = 1;
            for (; index < maxOffset; ++index) {
                if (direction == CodingType.Horizontal) {
                    ++offsetPoint.X;
                } else {
                    ++offsetPoint.Y;
                }
                if (matrix[offsetPoint.X, offsetPoint.Y] != cell) {
                    break;
                }
            }
            return index;
        }
	}
}
