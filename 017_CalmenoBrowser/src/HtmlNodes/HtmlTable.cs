/*
 * Lays out an HTML table as a WPF Grid. Rows are found by searching down the child tree, and each
 * cell is placed in a matrix that accounts for rowspan and colspan. The cells are rendered into
 * the grid and measured. Row and column sizes are then set as star shares of the largest measured
 * content. Render wraps the grid in a Border that carries the table's border, background, cell
 * spacing and size. The Border is then placed inside the InnerControls panel of a UIBreaker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calmeno.Utilities;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlTable : HtmlTableNode
    {
        private IEnumerable<HtmlTableRow> _rows;
        /// <summary>
        /// The attributes are read once, on first use. Null means the attribute is absent.
        /// </summary>
        private readonly Calmeno.Utilities.Lazy<int?> _cellSpacing;
        private readonly Calmeno.Utilities.Lazy<int?> _cellPadding;

        public HtmlTable()
        {
            _cellSpacing = Calmeno.Utilities.Lazy.Create(() => GetIntAttribute(HtmlMetaAttributes.CellSpacing));
            _cellPadding = Calmeno.Utilities.Lazy.Create(() => GetIntAttribute(HtmlMetaAttributes.CellPadding));
        }

        public IEnumerable<HtmlTableRow> Rows
        {
            get
            {
                // Rows are found once and cached. Each row gets this table as ParentTable, so the
                // rows can refer back to it.
                if (_rows == null)
                {
                    _rows = GetRowsFromHierarchy();
                    foreach (var htmlTableRow in _rows)
                    {
                        htmlTableRow.ParentTable = this;
                    }
                }

                return _rows;
            }
        }

        /// <summary>
        /// Descends one level at a time until a level contains a row or the tree ends. For table
        /// &gt; tbody &gt; tr, the first level [tbody] has no rows, so the next level of tr nodes
        /// is returned. Only rows at that first matching level are used.
        /// </summary>
        private IEnumerable<HtmlTableRow> GetRowsFromHierarchy()
        {
            var list = Children;
            while (list.Any() && !list.Any(node => node is HtmlTableRow))
            {
                list = list.SelectMany(node => node.Children).ToList();
            }
            return list.OfType<HtmlTableRow>();
        }

        public override UIElement Render()
        {
            var border = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left
                };

            if (BorderColor != null)
            {
                border.BorderBrush = new SolidColorBrush(BorderColor.Value);
            }
            else
            {
                border.BorderBrush = new SolidColorBrush(Colors.Black);
            }

            if (BorderWidth != null)
            {
                border.BorderThickness = new Thickness(BorderWidth.Value);
            }

            if (BackgroundColor != null)
            {
                border.Background = new SolidColorBrush(BackgroundColor.Value);
            }

            // Half the spacing goes to the outer padding and half to each cell's margin, e.g. 5
            // gives 2 with integer division.
            if (_cellSpacing.Value != null)
            {
                var spacing = _cellSpacing.Value.Value / 2;
                border.Padding = new Thickness(spacing);
            }
            border.Child = CreateGrid();

            var breaker = new UIBreaker
            {
                InnerControls = new StackPanel()
            };

            // A fixed height becomes a minimum height. A star height is ignored here.
            if (Height != null && !Height.Value.IsStar)
                border.MinHeight = Height.Value.Value;

            Grid result = null;
            // A star width is treated as a fraction of the available width. For example, 0.6 makes
            // columns of 0.6* and 0.4*, and the table stretches across the first of them.
            if (Width != null && Width.Value.IsStar)
            {
                result = new Grid { HorizontalAlignment = HorizontalAlignment.Stretch };
                result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Width.Value.Value, GridUnitType.Star) });
                result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - Width.Value.Value, GridUnitType.Star) });

                border.HorizontalAlignment = HorizontalAlignment.Stretch;
                result.Children.Add(border);
            }
            else if (Width != null)
            {
                border.MinWidth = Width.Value.Value;
            }

            breaker.InnerControls.Children.Add((UIElement)result ?? border);
            return breaker;
        }

        /// <summary>
        /// Auto sizes and explicit cell sizes are set first. Each start cell is rendered and
        /// measured, and all row and column sizes are then replaced with star shares.
        /// </summary>
        private Grid CreateGrid()
        {
            var grid = new Grid { HorizontalAlignment = HorizontalAlignment.Stretch };
            var matrix = CalculateCellsLayout();
            for (int i = 0; i < matrix.Width; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            for (var i = 0; i < matrix.Height; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            ApplyCellsSize(grid, matrix);

            for (var w = 0; w < matrix.Width; w++)
            {
                for (var h = 0; h < matrix.Height; h++)
                {
                    var matrixCell = matrix[w, h];
                    if (matrixCell == null || !matrixCell.IsStartCell)
                        continue;

                    // Padding and Margin must be set before Render, because the cell's Render
                    // reads them.
                    matrixCell.Cell.Padding = _cellPadding.Value;
                    matrixCell.Cell.Margin = _cellSpacing.Value / 2;
                    var wpfFrameworkElement = (FrameworkElement)matrixCell.Cell.Render();
                    grid.Children.Add(wpfFrameworkElement);
                    // Measuring with a very large size gives the content's unconstrained size,
                    // which is used for the star shares below.
                    wpfFrameworkElement.Measure(new Size(short.MaxValue, short.MaxValue));
                    matrixCell.ContentDesiredSize = wpfFrameworkElement.DesiredSize;
                    Grid.SetColumn(wpfFrameworkElement, w);
                    Grid.SetRow(wpfFrameworkElement, h);
                    Grid.SetColumnSpan(wpfFrameworkElement, matrixCell.Cell.ColumnSpan);
                    Grid.SetRowSpan(wpfFrameworkElement, matrixCell.Cell.RowSpan);
                }
            }

            // Only start cells are measured. A spanning cell therefore counts toward its first row
            // only, and its other slots add 0.
            var maxHeights = new double[matrix.Height];
            for (var h = 0; h < matrix.Height; h++)
            {
                maxHeights[h] = matrix.Row(h).Where(x => x != null).Select(x => x.ContentDesiredSize.Height).DefaultIfEmpty(0).Max();
            }

            // Each row gets a star share relative to the tallest row: heights 20 and 40 become
            // 0.5* and 1*; rows that are all empty get 0*.
            var totalMaxHeight = maxHeights.Where(x => x > 0).DefaultIfEmpty(1).Max();
            for (var h = 0; h < matrix.Height; h++)
            {
                grid.RowDefinitions[h].Height = new GridLength(maxHeights[h] / totalMaxHeight, GridUnitType.Star);
            }

            // Columns follow the same scheme as rows, e.g. widths 50 and 100 become 0.5* and 1*.
            var maxWidths = new double[matrix.Width];
            for (int w = 0; w < matrix.Width; w++)
            {
                maxWidths[w] = matrix.Column(w).Where(x => x != null).Max(x => x.ContentDesiredSize.Width);
            }

            var totalMaxWidth = maxWidths.DefaultIfEmpty(0).Max();
            for (int w = 0; w < matrix.Width; w++)
            {
                grid.ColumnDefinitions[w].Width = new GridLength(maxWidths[w] / totalMaxWidth, GridUnitType.Star);
            }

            return grid;
        }

        /// <summary>
        /// In each column and row, the first start cell that declares a width or height sets that
        /// size. Later declarations in the same line are ignored.
        /// </summary>
        private void ApplyCellsSize(Grid grid, ExpandableMatrix<MatrixCell> matrix)
        {
            for (int w = 0; w < matrix.Width; w++)
            {
                var collumn = matrix.Column(w);
                var startCell = collumn.FirstOrDefault(cell => cell != null && cell.IsStartCell && cell.Cell.Width != null);
                if (startCell != null)
                {
                    grid.ColumnDefinitions[w].Width = startCell.Cell.Width.Value;
                }
            }

            for (int h = 0; h < matrix.Height; h++)
            {
                var row = matrix.Row(h);
                var startCell = row.FirstOrDefault(cell => cell != null && cell.IsStartCell && cell.Cell.Height != null);
                if (startCell != null)
                {
                    grid.RowDefinitions[h].Height = startCell.Cell.Height.Value;
                }
            }
        }

        /// <summary>
        /// Rows are processed in order, and cells left to right.
        /// </summary>
        private ExpandableMatrix<MatrixCell> CalculateCellsLayout()
        {
            var rowNumber = 0;
            var rowCount = Rows.Count();
            var matrix = new ExpandableMatrix<MatrixCell>();
            foreach (var row in Rows)
            {
                foreach (var cell in row.Cells)
                {
                    var startColl = 0;
                    // The cell starts at the first slot in this row that is still free. If row 0
                    // holds A with rowspan 2 and then B, row 1's first cell C lands in column 1,
                    // because column 0 is taken by A.
                    while (matrix[startColl, rowNumber] != null)
                    {
                        startColl++;
                    }

                    FillMatrixForCell(cell, matrix, rowNumber, startColl, rowCount);
                }
                rowNumber++;
            }
            return matrix;
        }

        /// <summary>
        /// A rowspan is cut to the rows that remain, but stays at least 1. With 3 rows, a cell in
        /// row 2 with rowspan 5 spans 1 row. The column span is used as given.
        /// </summary>
        private static void FillMatrixForCell(HtmlTableCell cell, ExpandableMatrix<MatrixCell> matrix, int startRow, int startColl, int rowCount)
        {
            var rowSpan = Math.Min(cell.RowSpan, Math.Max(1, rowCount - startRow));
            var collSpan = cell.ColumnSpan;
            for (var r = 0; r < rowSpan; r++)
            {
                for (var c = 0; c < collSpan; c++)
                {
                    matrix[startColl + c, startRow + r] = new MatrixCell
                        {
                            Cell = cell,
                            IsStartCell = false
                        };
                }
            }

            // The top-left slot is written last, so it is the only slot marked as the start.
            matrix[startColl, startRow] = new MatrixCell
                {
                    Cell = cell,
                    IsStartCell = true
                };
        }

        /// <summary>
        /// Holds one slot of the layout matrix. All slots of a spanned cell point to the same
        /// HtmlTableCell.
        /// </summary>
        private class MatrixCell
        {
            public HtmlTableCell Cell { get; set; }
            public bool IsStartCell { get; set; }
            public Size ContentDesiredSize { get; set; }
        }
    }
}
