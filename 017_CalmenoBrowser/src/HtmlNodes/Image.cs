/*
 * Renders an image node as a Grid holding a WPF Image. If loading fails, a TextBlock with the alt
 * text is added to the same grid. Spacing attributes go to the grid and the fallback text, while
 * source, size and title go to the image itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;

namespace Calmeno.Browser.HtmlNodes
{

	public class Image : HtmlNode
	{
		private Grid grd = new Grid();

		public override System.Windows.UIElement Render()
		{
			System.Windows.Controls.Image img = new System.Windows.Controls.Image()
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Stretch = Stretch.Fill
			};
			// The fallback is added in the default grid cell, so the text sits over the failed
			// image; the attributes are read again when the failure fires.
			img.ImageFailed += (s, e) =>
				{
					var txtblock = new TextBlock();
					foreach (var attr in this.Attributes)
					{
						ApplyAltAttribute(txtblock, attr);
						ApplyCommonAttribute(txtblock, attr);
					}
                    grd.Children.Add(txtblock);
				};

			foreach (var attr in this.Attributes)
			{
				ApplyImageAttribute(img, attr);
				ApplyCommonAttribute(grd, attr);
			}

            grd.Children.Add(img);
			return grd;
		}

		private void ApplyImageAttribute(System.Windows.Controls.Image element, HtmlAttribute attr)
		{
			if (attr.Meta == HtmlMetaAttributes.Src)
			{
				Uri source;
				// Relative and absolute URIs are both accepted; an unparsable src leaves the image
				// without a source.
				if (Uri.TryCreate(attr.Value, UriKind.RelativeOrAbsolute, out source))
				{
					element.Source = new BitmapImage(source);
				}
			}

			if (attr.Meta == HtmlMetaAttributes.Width)
			{
				int width;
				if (int.TryParse(attr.Value, out width))
				{
					element.Width = width;
				}
			}

			if (attr.Meta == HtmlMetaAttributes.Height)
			{
				int height;
				if (int.TryParse(attr.Value, out height))
				{
					element.Height = height;
				}
			}

			// The title becomes a tooltip placed at the mouse pointer.
			if (attr.Meta == HtmlMetaAttributes.Title)
			{
				ToolTipService.SetToolTip(element, attr.Value);
				ToolTipService.SetPlacement(element, PlacementMode.Mouse);
			}
		}

		private void ApplyCommonAttribute(FrameworkElement element, HtmlAttribute attr)
		{
			// VSpace and HSpace each keep the other axis, so both can apply: vspace=5 on a margin
			// of (3,0,3,0) gives (3,5,3,5).
			if (attr.Meta == HtmlMetaAttributes.VSpace)
			{
				int value;
				if (int.TryParse(attr.Value, out value))
				{
					element.Margin = new Thickness(element.Margin.Left, value, element.Margin.Right, value);
				}
			}

			if (attr.Meta == HtmlMetaAttributes.HSpace)
			{
				int value;
				if (int.TryParse(attr.Value, out value))
				{
					element.Margin = new Thickness(value, element.Margin.Top, value, element.Margin.Bottom);
				}
			}
		}

		private void ApplyAltAttribute(TextBlock element, HtmlAttribute attr)
		{
			if (attr.Meta == HtmlMetaAttributes.Alt)
			{
				element.Text = attr.Value;
			}
		}
	}
}
