/*
 * Renders one table cell as a Border around its content. Row and column spans are parsed from
 * attributes, clamped to fixed limits and cached. When the cell has no border color or width of
 * its own, it takes those values from its parent row. HtmlTable sets Margin and Padding before
 * Render. Render applies them along with the cell's alignment and size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlTableCell : HtmlTableNode
    {
        /// <summary>
        /// Upper limits for parsed spans. Larger values are cut down to these.
        /// </summary>
        private const int MaxRowSpan = 65534;

        private const int MaxColumnSpan = 1000;

        private int? _rowSpan;

        private int? _colSpan;

        private readonly Calmeno.Utilities.Lazy<HorizontalAlignment?> _align;

        private readonly Calmeno.Utilities.Lazy<VerticalAlignment?> _valign;

        public HtmlTableCell()
        {
            this._align = Calmeno.Utilities.Lazy.Create<HorizontalAlignment?>(() => GetAttribute(HtmlMetaAttributes.HorizontalAlign, Parse.HorizontalAlignment));
            // Without a valign the cell content is centred vertically.
            this._valign = Calmeno.Utilities.Lazy.Create<VerticalAlignment?>(() => GetAttribute(HtmlMetaAttributes.VerticalAlign, Parse.VerticalAlignment) ?? VerticalAlignment.Center);
        }

        public HtmlTableRow ParentRow { get; set; }

        public int? Margin { get; set; }

        public int? Padding { get; set; }

        public int RowSpan
        {
            get
            {
                if (this._rowSpan == null)
                {
                    ProcessAttribute(HtmlMetaAttributes.RowSpan, value =>
                    {
                        int result;
                        // Text that is not a number gives 1. Other values are clamped to the range
                        // 1 to 65534, e.g. "0" gives 1 and "70000" gives 65534.
                        this._rowSpan = new int?(int.TryParse(value, out result) ? Math.Max(1, Math.Min(result, MaxRowSpan)) : 1);
                    });
                }
                // If the attribute is missing, the callback never runs and the span is 1.
                return this._rowSpan ?? 1;
            }
        }

        public int ColumnSpan
        {
            get
            {
                // A bad value gives 1, and the result is clamped to the range 1 to 1000. The outer
                // Math.Max keeps the span at least 1 whatever GetAttribute returns.
                if (this._colSpan == null)
                    this._colSpan = new int?(Math.Max(1, GetAttribute(HtmlMetaAttributes.ColumnSpan, value => Math.Max(1, Math.Min(Parse.Int(value, 1), MaxColumnSpan)))));
                return this._colSpan.Value;
            }
        }

        /// <summary>
        /// ParentRow must be set before this is read on a cell that has no border color of its own.
        /// The same holds for BorderWidth below.
        /// </summary>
        public override Color? BorderColor
        {
            get
            {
                Color? borderColor = base.BorderColor;
                if (!borderColor.HasValue)
                    return this.ParentRow.BorderColor;
                else
                    return borderColor.GetValueOrDefault();
            }
        }

        public override int? BorderWidth
        {
            get
            {
                int? borderWidth = base.BorderWidth;
                if (!borderWidth.HasValue)
                    return this.ParentRow.BorderWidth;
                else
                    return borderWidth.GetValueOrDefault();
            }
        }

        public override UIElement Render()
        {
            Border border = new Border();
            if (this.BorderColor.HasValue)
                border.BorderBrush = new SolidColorBrush(this.BorderColor.Value);
            else
                border.BorderBrush = new SolidColorBrush(Colors.Black);
            if (this.BorderWidth.HasValue)
                border.BorderThickness = new Thickness((double)this.BorderWidth.Value);
            // Margin and Padding are null unless HtmlTable sets them from cellspacing and
            // cellpadding.
            if (this.Margin.HasValue)
                border.Margin = new Thickness((double)this.Margin.Value);
            if (this.Padding.HasValue)
                border.Padding = new Thickness((double)this.Padding.Value);
            if (this.BackgroundColor.HasValue)
                border.Background = new SolidColorBrush(this.BackgroundColor.Value);
            UIElement uiElement = base.Render();
            // Alignment and size are applied only when the content is a FrameworkElement.
            // Otherwise only the border settings take effect.
            if (uiElement is FrameworkElement frameworkElement)
            {
                if (this._valign.Value.HasValue)
                    frameworkElement.VerticalAlignment = this._valign.Value.Value;
                if (this._align.Value.HasValue)
                    frameworkElement.HorizontalAlignment = this._align.Value.Value;
                if (this.Height.HasValue)
                    frameworkElement.Height = this.Height.Value.Value;
                if (this.Width.HasValue)
                    frameworkElement.Width = this.Width.Value.Value;
            }
            border.Child = uiElement;
            return border;
        }
    }
}
