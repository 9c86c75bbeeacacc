/*
 * Holds the blocks of one encoded row and a count of how many consecutive rows it stands for.
 * ObjectMap builds one Line per row, folds an identical next row into it by raising the count, and
 * puts a repeat block in front when it flushes the line.
 */
namespace Calmeno.Markup
{
	public class Line : StretchMap
	{
		private ushort _lineRepeat;
		private ushort _y;			
		
		public ushort LineRepeat { 
			get {
				return _lineRepeat;
			}
		}
		
		public ushort Y 
		{
		    get { return _y; }	 
		    set { _y = value; }
		}
		
		public Line(ushort startFrom) 
		{
		    _lineRepeat = 1;
		    _y = startFrom;
		}
		
		public void AddRepeatModifier(ushort count) {
			_map.Insert(0, new MarkupBlock(Modifier.MOD_REPEAT, count));
		}
		
		/// <summary>
		/// Raises the count on the same instance and returns that instance, so `++_prevLine` keeps
		/// the same object.
		/// </summary>
		public static Line operator++(Line lhs) {
		    lhs._lineRepeat += 1;
		    return lhs;
		}
	
		public static bool operator==(Line lhs, Line rhs) {
			return object.Equals(lhs, rhs);
		}
		
        public static bool operator!=(Line lhs, Line rhs) {
            return !object.Equals(lhs, rhs);
        }
	    
        /// <summary>
        /// Only the block lists are compared; Y and LineRepeat are ignored, so rows at different
        /// heights with the same stretches are equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is Line)) return false;
            Line line = (obj as Line);
            if (_map.Count != line._map.Count) return false;
            for (int i = 0; i < _map.Count; ++i) {
                if ((_map[i].Start != line._map[i].Start) || (_map[i].End != line._map[i].End))
                    return false;
            }
            return true;
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
	}
}
