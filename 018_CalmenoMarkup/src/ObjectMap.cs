/*
 * Run-length description of one object's cells, built row by row from horizontal stretches and
 * replayed to paint a MarkupMatrix or to test a point. AddStretch must be called in non-decreasing
 * row order, and FinishMapping must follow the last call to flush the pending lines. Identical
 * consecutive rows fold into one repeat block. A gap of rows gets a pass block, and extra
 * stretches on one row are separated by continual blocks. ExpandStretch turns that sequence back
 * into row ranges.
 */
using System;

namespace Calmeno.Markup
{
	public class ObjectMap : StretchMap
	{
		private uint _objectId;
		private PointT<ushort> _start;
		private uint _minX;
		private uint _minY;
		private uint _maxX;
		private uint _maxY;
		private ushort _curY;
		/// <summary>
		/// _curLine collects the row being built. _prevLine holds the last finished row until the
		/// next row shows whether it repeats or differs.
		/// </summary>
		private Line _curLine;
		private Line _prevLine;
		private CodingType _type;
		
		public ObjectMap() {
			_type = CodingType.Horizontal;
			_minX = 0;
			_maxX = 0;
			_minY = 0;
			_maxY = 0;
			_objectId = 0;
		}
		
		public ObjectMap(uint objectId, ushort x, ushort y, CodingType type) {
			_objectId = objectId;
			_start.X = x;
			_start.Y = y;
			_type = type;
			// Starts high so that the first stretch with a smaller Start lowers it.
			_minX = (uint)1920;
			_minY = y;
			_curY = y;
		}
		
		public ObjectMap(Calmeno.Markup.ObjectMap om) : base(om) {
			_objectId = om._objectId;
			_start.X = om._start.X;
			_start.Y = om._start.Y;
			_type = om._type;
			_minX = om._minX;
			_maxX = om._maxX;
			_minY = om._minY;
			_maxY = om._maxY;
		}
		
		public uint ObjectId {
			get { return _objectId; }
			set { _objectId = value; }
		}
		
		public ushort StartX {
			get { return _start.X; }
			set { _start.X = value; }
		}
		
		public ushort StartY {
			get { return _start.Y; }
			set { _start.Y = value; }
		}
		
		public uint MinX {
			get { return _minX; }
			set { _minX = value; }
		}
		
		public uint MinY {
			get { return _minY; }
			set { _minY = value; }
		}
		
		public uint MaxX {
			get { return _maxX; }
			set { _maxX = value; }
		}
		
		public uint MaxY {
			get { return _maxY; }
			set { _maxY = value; }
		}
		
		public ushort CurY {
			get { return _curY; }
			set { _curY = value; }
		}
		
		/// <summary>
		/// Returns -1 when the block counts differ, 1 at the first block that differs, and 0 when
		/// all blocks match. End is not compared for continual blocks.
		/// </summary>
		public int CompareMap(Calmeno.Markup.ObjectMap objectMap) {
			if (_map.Count != objectMap._map.Count) {
				return -1;
			}
			for (int i = 0; i < _map.Count; ++i) {
				if (_map[i].Start != objectMap._map[i].Start) {
					return 1;
				}
				if ((_map[i].Start != Modifier.MOD_CONTINUAL) && (_map[i].End != objectMap._map[i].End))
				{
					return 1;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// A row lower than the current one, or a Start past End, throws ArgumentException. The
		/// first call only records the row. A call on a new row closes the current line, and a call
		/// on the same row adds a continual block before the new stretch.
		/// </summary>
		public virtual void AddStretch(MarkupBlock stretch, ushort newY) {
			if (newY < _curY) {
				throw new ArgumentException("newY < curY", "newY");
			}
			if (stretch.Start > stretch.End) {
				throw new ArgumentException("stretch.start > stretch.end", "stretch");
			} else {
				if ((_map.Count == 0) && (_curLine == null)) {
					_curY = newY;
				} else {
					if (_curY != newY) {
						CloseLine(newY);
					} else {
						_curLine.AddContinueModifier();
					}
				}
				if (_curLine == null) _curLine = AddNewLine(newY);
		        _curLine.AddStretch(stretch.Start, stretch.End);
		        if (stretch.Start < _minX) _minX = stretch.Start;
		        if (stretch.End > _maxX) _maxX = stretch.End;
	        }
		}
		
		private Calmeno.Markup.Line AddNewLine(ushort y) {
	    	return new Line(y);
	    }
	    
	    /// <summary>
	    /// On the first call the finished line is just stored. If it equals _prevLine, the repeat
	    /// count rises and the line is dropped; otherwise _prevLine is flushed to the map and
	    /// replaced. A new line is then opened, beginning with a pass block to newY when newY is
	    /// not the next row (rows 2 then 5 give a pass block to 5).
	    /// </summary>
	    private void CloseLine(ushort newY) {
	    	if (_prevLine == null) {
        	    _prevLine = _curLine;
                    _curLine = null;
	        } else {
	        	if (_curLine == _prevLine) {
	        		++_prevLine;
		            _curLine = null;
                    } else {
                    	CopyLineToMap(_prevLine);
    		        	_prevLine = null;
    		        	_prevLine = _curLine;
                    }
                }
                _curLine = AddNewLine(newY);
		        if (newY - _curY != 1) {
		            _curLine.AddPassModifier(newY);
		        }
		        _curY = newY;
	    }
	    
	    /// <summary>
	    /// When the line stands for several rows, a repeat block is inserted into the line's own
	    /// list first, which changes the passed line.
	    /// </summary>
	    private void CopyLineToMap(Calmeno.Markup.Line line) {
	        if (line == null) throw new ArgumentNullException("line");
	        ushort repeat = line.LineRepeat;
	        if (repeat > 1) {
				line.AddRepeatModifier(repeat);
	        }
	        for (ushort index = 0; index < line.Length; ++index) {
	            _map.Add(line[index]);
	        }
	    }
	    
	    /// <summary>
	    /// Records the last row as MaxY, then closes the line using the following row so the
	    /// pending line is merged or moved into _prevLine, and flushes it. With no prior
	    /// AddStretch, _prevLine stays null and CopyLineToMap throws ArgumentNullException.
	    /// </summary>
	    public void FinishMapping() {
	    	_maxY = _curY;
	        CloseLine((ushort)(_curY + 1));
	        CopyLineToMap(_prevLine);
	        _prevLine = null;
	        _curLine = null;
	    }
	    
	    /// <summary>
	    /// Rejects points outside the bounding box, then replays the blocks the same way decoding
	    /// does.
	    /// </summary>
	    public bool CheckPointBelong(int x, int y) {
	    	if ((x < _minX) || (x > _maxX) || (y < _minY) || (y > _maxY)) {
		        return false;
		    }
	        bool lineEnd = false;
	        ushort start = _start.Y;
	        ushort end = _start.Y;
	        for (ushort index = 0; index < _map.Count; ++index) {
	            if (!(ExpandStretch(ref lineEnd, _map[index], ref start, ref end))) {
	                continue;
	            }
	            if ((y >= start) && (y <= end) && (x >= _map[index].Start) && (x <= _map[index].End)) {
	                return true;
	            }
	            lineEnd = true;
	        }
	        return false;
	    }
	    
	    public void DecodeToMarkupMatrix(MarkupMatrix matrix) {
	    	if (matrix == null) {
	            throw new ArgumentNullException("matrix");
	        }
	        bool lineEnd = false;
	        ushort x;
	        ushort y;
	        ushort start = _start.Y;
	        ushort end = _start.Y;
	        // A map that extends beyond the matrix is skipped entirely.
	        if ((_maxX > matrix.Width) || (_maxY > matrix.Height)) {
	            return;
	        }
	        for (int index = 0; index < _map.Count; ++index) {
	            bool isObject = ExpandStretch(ref lineEnd, _map[index], ref start, ref end);
				if(!isObject) {
					continue;
				}
                for (y = start; y <= end; ++y) {
                    for (x = _map[index].Start; x <= _map[index].End; ++x) {
                        matrix[x, y] = _objectId;
                    }
                }
                lineEnd = true;
            }
	    }
	    
	    /// <summary>
	    /// Interprets one block against the current row range start..end. Pass jumps to row End.
	    /// Continual keeps the next stretch on the same rows. Repeat spans End rows, starting after
	    /// the last drawn row. A plain stretch moves down one row if a stretch was already drawn,
	    /// and only plain stretches return true. Example: start = end = 2 followed by blocks repeat
	    /// 3 and 3..5 gives end = 2 + 3 - 1 = 4, so 3..5 covers rows 2 to 4.
	    /// </summary>
	    public static bool ExpandStretch(ref bool lineEnd, Calmeno.Markup.MarkupBlock block, ref ushort start, ref ushort end) {
	    	if (block.Start == Modifier.MOD_PASS) {
	            lineEnd = false;
                start = block.End;
                end = start;
                return false;
	        } else if (block.Start == Modifier.MOD_CONTINUAL) {
	        	lineEnd = false;
                return false;
            } else if (block.Start == Modifier.MOD_REPEAT) {
            	if(lineEnd) start = (ushort)(end + 1);
            	end = (ushort)(start + block.End - 1);
                lineEnd = false;
                return false;
            } else {
            	if (lineEnd) {
                    start = end = (ushort)(end + 1);
                } else {
                    lineEnd = false;
                }
	            return true;
	        }
	    }
	    
	    /// <summary>
	    /// Checks whether lhs is rhs moved by a fixed offset. Id and type must match, the shift is
	    /// lhs start minus rhs start, and every bound and stretch must differ by that shift.
	    /// Modifier blocks must be identical, including pass blocks, whose End is an absolute row.
	    /// </summary>
	    public static ObjectMapCompareStatus ObjectMapCompare(Calmeno.Markup.ObjectMap lhs, Calmeno.Markup.ObjectMap rhs, out PointT<int> shift) {
	    	ObjectMapCompareStatus status = ObjectMapCompareStatus.Different;
	    	shift = new PointT<int>(0, 0);
	        if ((lhs._objectId != rhs._objectId) || (lhs._type != rhs._type))
	            return status;
	        shift = new PointT<int>(lhs._start.X - rhs._start.X, lhs._start.Y - rhs._start.Y);
	        if (lhs._map.Count != rhs._map.Count) return status;
	        if ((((long)lhs._minX - rhs._minX) != shift.X) || (((long)lhs._maxX - rhs._maxX) != shift.X)
	                || (((long)lhs._minY - rhs._minY) != shift.Y) || (((long)lhs._maxY - rhs._maxY) != shift.Y))
	            return status;
	        if (!CompareMaps(lhs, rhs, ref shift))
	            return status;
	        status = ObjectMapCompareStatus.Equal;
	        if (shift.X != 0) status = ObjectMapCompareStatus.ShiftX;
	        if (shift.Y != 0) status |= ObjectMapCompareStatus.ShiftY;
	        return status;
	    }
	    
	    private static bool CompareMaps(Calmeno.Markup.ObjectMap lhs, Calmeno.Markup.ObjectMap rhs, ref PointT<int> shift) {
	    	for (int i = 0; i < lhs._map.Count; ++i) {
	            if ((lhs._map[i].Start == Modifier.MOD_CONTINUAL) || (lhs._map[i].Start == Modifier.MOD_PASS) || (lhs._map[i].Start == Modifier.MOD_REPEAT)) {
	                if ((lhs._map[i].Start != rhs._map[i].Start) || (lhs._map[i].End != rhs._map[i].End))
	                    return false;
	            } else {
	                int value = lhs._map[i].Start - rhs._map[i].Start;
	                if (value != shift.X) return false;
	                value = lhs._map[i].End - rhs._map[i].End;
	                if (value != shift.X) return false;
	            }
	        }
	        return true;
	    }
	}
}
