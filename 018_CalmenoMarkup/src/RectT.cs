/*
 * Generic rectangle: position and size stored as four public mutable fields.
 */
namespace Calmeno.Markup
{
	public struct RectT<T>
	{
		public T X;
		public T Y;
		public T Width;
		public T Height;
		
		public RectT(T x, T y, T width, T height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}
}
