/*
 * Generic X, Y pair with public mutable fields, used for start points and shifts.
 */
namespace Calmeno.Markup
{
	public struct PointT<T> where T : struct
	{
		public T X;
		public T Y;
		
		public PointT(T x, T y)
		{
			X = x;
			Y = y;
		}
	}
}
