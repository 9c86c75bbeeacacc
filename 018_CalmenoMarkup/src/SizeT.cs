/*
 * Generic width and height pair; the one-argument constructor gives equal sides.
 */
namespace Calmeno.Markup
{
	public struct SizeT<T> where T : struct
	{
		public T Width;
		public T Height;
		
		public SizeT(T width, T height)	{
			Width = width;
			Height = height;
	    }
		
		public SizeT(T length) : this() {
			Height = Width = length;
		}
	}
}
