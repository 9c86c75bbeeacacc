/*
 * Table row whose border color and width fall back to the parent table's values when the row sets
 * none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Calmeno.Browser.HtmlNodes
{
	public class HtmlTableRow : HtmlTableNode
	{
		private IEnumerable<HtmlTableCell> _cells;

		public IEnumerable<HtmlTableCell> Cells
		{
			get {
				// On first access this links each cell back to this row; the stored sequence is a
				// deferred query, so later reads filter Children again.
				if (_cells == null)
				{
					_cells = Children.OfType<HtmlTableCell>();
					foreach (var cell in _cells)
					{
						cell.ParentRow = this;
					}
				}
				return _cells;
			}
		}

		public HtmlTable ParentTable { get; set; }

		public override Color? BorderColor
		{
			get
			{
				var borderColor = base.BorderColor;
				if (!borderColor.HasValue)
				{
					// ParentTable must be set by this point, or this throws.
					return ParentTable.BorderColor;
				}
				return borderColor;
			}
		}

		public override int? BorderWidth
		{
			get
			{
				var borderWidth = base.BorderWidth;
				if (!borderWidth.HasValue)
				{
					return ParentTable.BorderWidth;
				}
				return borderWidth;
			}
		}
	}
}
