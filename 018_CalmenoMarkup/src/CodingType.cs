/*
 * Scan direction for MarkupBlock.GetStretchLen: Horizontal steps along X, Vertical along Y.
 */
namespace Calmeno.Markup
{
	public enum CodingType
	{
		Vertical,
		Horizontal,
	}
}
