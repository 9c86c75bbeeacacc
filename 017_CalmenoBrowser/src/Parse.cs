/*
 * Converts HTML attribute strings into WPF values: named or hex colors, integers with a fallback,
 * alignments and grid lengths. Parsers return null, or the given default, for text they cannot
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System;
using System.Reflection;
using System.Globalization;
using System.Windows;
using Calmeno.Utilities;

namespace Calmeno.Browser
{
	public static class Parse
	{
		/// <summary>
		/// Built once by reflection over every public static property of Colors, so names like
		/// "Red" resolve; keys are compared through DelegateComparer on the lowercased name.
		/// </summary>
		private static readonly Dictionary<string, Color> _predefinedColors =
			typeof(Colors).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
				.ToDictionary(prop => prop.Name, prop => (Color)prop.GetValue(null, null), DelegateComparer<string>.Create<string>(v => v.ToLower()));

		public static Color? Color(string colorString)
		{
			Color color;
			// Named colors are tried first, then #RRGGBB with full opacity, then #AARRGGBB.
			if (_predefinedColors.TryGetValue(colorString, out color))
			{
				return color;
			}

			var numberInfo = CultureInfo.InvariantCulture.NumberFormat;
			int r, g, b;
			if (colorString.Length == 7 &&
				colorString[0] == '#' &&
				int.TryParse(colorString.Substring(1, 2), NumberStyles.HexNumber, numberInfo, out r) &&
				int.TryParse(colorString.Substring(3, 2), NumberStyles.HexNumber, numberInfo, out g) &&
				int.TryParse(colorString.Substring(5, 2), NumberStyles.HexNumber, numberInfo, out b))
			{
				// For "#FF8000" this gives r=255, g=128, b=0 and alpha 255. Any other length, or a
				// missing '#', falls through to the next check.
				return System.Windows.Media.Color.FromArgb(255, (byte)r, (byte)g, (byte)b);
			}

			int a;
			if (colorString.Length == 9 &&
				colorString[0] == '#' &&
				int.TryParse(colorString.Substring(1, 2), NumberStyles.HexNumber, numberInfo, out a) &&
				int.TryParse(colorString.Substring(3, 2), NumberStyles.HexNumber, numberInfo, out r) &&
				int.TryParse(colorString.Substring(5, 2), NumberStyles.HexNumber, numberInfo, out g) &&
				int.TryParse(colorString.Substring(7, 2), NumberStyles.HexNumber, numberInfo, out b))
			{
				return System.Windows.Media.Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b);
			}

			return null;
		}

		public static int Int(string value, int defaultValue)
		{
			int result;
			// Non-numeric text such as "12px" yields defaultValue.
			if (!int.TryParse(value, out result))
			{
				return defaultValue;
			}
			return result;
		}

		public static System.Windows.HorizontalAlignment? HorizontalAlignment(string value)
		{
			// Matching ignores case; unknown words give null, and a null value throws on ToLower.
			switch (value.ToLower())
			{
				case "left":
					return System.Windows.HorizontalAlignment.Left;
				case "center":
					return System.Windows.HorizontalAlignment.Center;
				case "right":
					return System.Windows.HorizontalAlignment.Right;
			}
			return null;
		}

		public static System.Windows.VerticalAlignment? VerticalAlignment(string value)
		{
			switch (value.ToLower())
			{
				case "top":
					return System.Windows.VerticalAlignment.Top;
				// HTML's "middle" maps to WPF Center.
				case "middle":
					return System.Windows.VerticalAlignment.Center;
				case "bottom":
					return System.Windows.VerticalAlignment.Bottom;
			}
			return null;
		}

		public static GridLength? Length(string value)
		{
			// Surrounding whitespace is trimmed and the last character selects the unit; empty
			// text gives null.
			var text = value.Trim();
			if (text.Length == 0)
			{
				return null;
			}
			char c = text[text.Length - 1];
			if (c == '%')
			{
				string numText = text.Substring(0, text.Length - 1);
				decimal num;
				if (decimal.TryParse(numText, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out num))
				{
					// Percentages become star weights: "50%" gives 0.5*, so columns sized by
					// percent share space in proportion.
					return new GridLength((double)num / 100, GridUnitType.Star);
				}
			}
			else if (c == '*')
			{
				string numText = text.Substring(0, text.Length - 1);
				decimal num;
				if (decimal.TryParse(numText, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out num))
				{
					// "2*" gives a star weight of 2; a bare "*" has no number and returns null.
					return new GridLength((double)num, GridUnitType.Star);
				}
			}
			else
			{
				decimal num;
				if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out num))
				{
					// Plain numbers are pixels: "120" gives 120 px, and text like "abc" falls
					// through to null.
					return new GridLength((double)num, GridUnitType.Pixel);
				}
			}
			return null;
		}
	}
}
