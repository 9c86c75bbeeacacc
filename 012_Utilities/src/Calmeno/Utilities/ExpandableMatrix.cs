/*
 * Stores a two-dimensional grid of T that grows on write: the setter enlarges the backing array
 * through Expand, which copies the old cells, while reads past the edge give default(T). Row and
 * Column walk the current width or height through the indexer.
 */
using System;
using System.Collections.Generic;

namespace Calmeno.Utilities
{
    /// <summary>
    /// A matrix indexed [column, row] that grows to take any cell written to it; a cell outside it,
    /// or never written, reads as default(T).
    /// </summary>
    public class ExpandableMatrix<T>
    {
        private T[,] _cells = new T[0, 0];

        public int Width
        {
            get { return _cells.GetLength(0); }
        }

        public int Height
        {
            get { return _cells.GetLength(1); }
        }

        public T this[int column, int row]
        {
            get
            {
                if (column >= Width || row >= Height)
                {
                    return default(T);
                }
                return _cells[column, row];
            }
            set
            {
                if (column >= Width || row >= Height)
                {
                    // Each side grows only as far as needed and never shrinks: writing [4, 1] into
                    // a 2×3 matrix makes it 5×3.
                    Expand(Math.Max(Width, column + 1), Math.Max(Height, row + 1));
                }
                _cells[column, row] = value;
            }
        }

        public IEnumerable<T> Row(int row)
        {
            // A row past Height yields default(T) for each column, as the getter does.
            for (int column = 0; column < Width; column++)
            {
                yield return this[column, row];
            }
        }

        public IEnumerable<T> Column(int column)
        {
            for (int row = 0; row < Height; row++)
            {
                yield return this[column, row];
            }
        }

        private void Expand(int width, int height)
        {
            var cells = new T[width, height];
            // Width and Height still give the old bounds here, since _cells is replaced only
            // afterwards.
            for (int column = 0; column < Width; column++)
            {
                for (int row = 0; row < Height; row++)
                {
                    cells[column, row] = _cells[column, row];
                }
            }
            _cells = cells;
        }
    }
}
