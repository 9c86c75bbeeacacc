/*
 * Marks a cell by X and Y and carries the id of an active object. The copy constructor copies all
 * three values, so copied marker lists share no Marker instances.
 */
namespace Calmeno.Markup
{
	public class Marker
	{
		private ushort _x;
		private ushort _y;
		private short _idActiveObject;
		
		public Marker()	{
			_x = 0;
			_y = 0;
			_idActiveObject = 0;
		}
		
		public Marker(ushort newX, ushort newY)	{
			_x = newX;
			_y = newY;
			_idActiveObject = 0;
		}
		
		public Marker(Calmeno.Markup.Marker mark) {
			_x = mark._x;
			_y = mark._y;
			_idActiveObject = mark.IdActiveObject;
		}
		
		public ushort X {
			get { return _x; }
			set { _x = value; }
		}
		
		public ushort Y {
			get { return _y; }
			set { _y = value; }
		}
		
		public short IdActiveObject {
			get { return _idActiveObject; }
			set { _idActiveObject = value; }
		}
	}
}
