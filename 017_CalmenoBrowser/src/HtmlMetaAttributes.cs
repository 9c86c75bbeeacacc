/*
 * Holds one shared HtmlMetaAttribute instance per supported HTML attribute name, plus a
 * case-insensitive name lookup over them. Nodes test attr.Meta against these fields with ==, so a
 * parsed attribute must resolve to exactly one of these instances to be recognised. The lookup
 * dictionary is built from the fields once, when the class is first used.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calmeno.Browser
{
	public static class HtmlMetaAttributes
	{
		/// <summary>
		/// The first five instances pass true as the second constructor argument; every instance
		/// from Src onward passes false.
		/// </summary>
		public static readonly HtmlMetaAttribute Italic = new HtmlMetaAttribute("italic", true);
		public static readonly HtmlMetaAttribute Bold = new HtmlMetaAttribute("bold", true);
		public static readonly HtmlMetaAttribute Underline = new HtmlMetaAttribute("unerline", true);
		public static readonly HtmlMetaAttribute Color = new HtmlMetaAttribute("color", true);
		public static readonly HtmlMetaAttribute Size = new HtmlMetaAttribute("size", true);

		public static readonly HtmlMetaAttribute Src = new HtmlMetaAttribute("src", false);
		public static readonly HtmlMetaAttribute Width = new HtmlMetaAttribute("width", false);
		public static readonly HtmlMetaAttribute Height = new HtmlMetaAttribute("height", false);
		public static readonly HtmlMetaAttribute Href = new HtmlMetaAttribute("href", false);
		public static readonly HtmlMetaAttribute Target = new HtmlMetaAttribute("target", false);
		public static readonly HtmlMetaAttribute Value = new HtmlMetaAttribute("value", false);
		public static readonly HtmlMetaAttribute Type = new HtmlMetaAttribute("type", false);
		public static readonly HtmlMetaAttribute Name = new HtmlMetaAttribute("name", false);

		public static readonly HtmlMetaAttribute Action = new HtmlMetaAttribute("action", false);
		public static readonly HtmlMetaAttribute Method = new HtmlMetaAttribute("method", false);

		public static readonly HtmlMetaAttribute ColumnSpan = new HtmlMetaAttribute("colspan", false);
		public static readonly HtmlMetaAttribute RowSpan = new HtmlMetaAttribute("rowspan", false);
		public static readonly HtmlMetaAttribute BorderWidth = new HtmlMetaAttribute("border", false);
		public static readonly HtmlMetaAttribute BorderColor = new HtmlMetaAttribute("bordercolor", false);
		public static readonly HtmlMetaAttribute CellSpacing = new HtmlMetaAttribute("cellspacing", false);
		public static readonly HtmlMetaAttribute CellPadding = new HtmlMetaAttribute("cellpadding", false);
		public static readonly HtmlMetaAttribute HorizontalAlign = new HtmlMetaAttribute("align", false);
		public static readonly HtmlMetaAttribute VerticalAlign = new HtmlMetaAttribute("valign", false);
		public static readonly HtmlMetaAttribute BackgroundColor = new HtmlMetaAttribute("bgcolor", false);

		public static readonly HtmlMetaAttribute Alt = new HtmlMetaAttribute("alt", false);
		public static readonly HtmlMetaAttribute Title = new HtmlMetaAttribute("title", false);

		public static readonly HtmlMetaAttribute HSpace = new HtmlMetaAttribute("hspace", false);
		public static readonly HtmlMetaAttribute VSpace = new HtmlMetaAttribute("vspace", false);

		public static readonly HtmlMetaAttribute Rows = new HtmlMetaAttribute("rows", false);
		public static readonly HtmlMetaAttribute Cols = new HtmlMetaAttribute("cols", false);

		public static readonly HtmlMetaAttribute Min = new HtmlMetaAttribute("min", false);
		public static readonly HtmlMetaAttribute Max = new HtmlMetaAttribute("max", false);
		public static readonly HtmlMetaAttribute MaxLength = new HtmlMetaAttribute("maxlength", false);

		/// <summary>
		/// Declared after every field it lists: static initializers run in textual order, so moving
		/// this above them would fill the array with nulls. A field added above must also be added
		/// here, or GetByName will not find it. ToDictionary throws on names that collide under the
		/// ignore-case comparer, and that would fail type initialization.
		/// </summary>
		private static readonly Dictionary<string, HtmlMetaAttribute> _attributes = new[]
			{
				Italic,
				Bold,
				Underline,
				Color,
				Size,
				Src,
				Width,
				Height,
				Href,
				Target,
				Value,
				Type,
				Name,
				Action,
				Method,
				ColumnSpan,
				RowSpan,
				BorderWidth,
				BorderColor,
				CellPadding,
				CellSpacing,
				HorizontalAlign,
				VerticalAlign,
				BackgroundColor,
				Alt,
				Title,
				HSpace,
				VSpace,
				Rows,
				Cols,
				Min,
				Max,
				MaxLength
			}.ToDictionary(attr => attr.Name, System.StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Case-insensitive lookup, so "HREF" and "href" both return Href. Unknown names return
		/// null instead of throwing, so callers must null-check, while a null name makes the
		/// dictionary throw ArgumentNullException.
		/// </summary>
		public static HtmlMetaAttribute GetByName(string name)
		{
			HtmlMetaAttribute attr;
			if (!_attributes.TryGetValue(name, out attr))
			{
				return null;
			}
			return attr;
		}
	}
}
