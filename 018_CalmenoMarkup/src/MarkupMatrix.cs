/*
 * A grid of uint object ids, where 0 means no object, plus a list of markers. Encode scans the
 * rows top to bottom and cuts each row into horizontal runs, producing one ObjectMap per id.
 * Decode paints an ObjectMapList back into the grid. Decode does not clear the grid first, so
 * cells that no map covers keep their old ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calmeno.Markup
{
	public class MarkupMatrix
	{
		private int _width;
		private int _height;
		/// <summary>
		/// Indexed [column, row].
		/// </summary>
		private uint[,] _cells;
		private List<Marker> _markers;
		
		/// <summary>
		/// Setting either dimension allocates a new zeroed array, so every stored cell value is
		/// lost.
		/// </summary>
		public int Width
		{
		    get { return _width; }
		    set {
		        _width = value;
		        SetNewSize();
		    }
		}
		
		public int Height
		{
		    get { return _height; }
		    set {
		        _height = value;
		        SetNewSize();
		    }
		}
        
		/// <summary>
		/// Coordinates at or past the array bounds read as 0, and writes to them are ignored.
		/// </summary>
		public uint this[int x, int y] {
		    get
	        {
		        if ((x >= _cells.GetLength(0)) || (y >= _cells.GetLength(1))) {
		            return 0;
		        }
	            return _cells[x, y];
	        }
	        set {
		        if ((x >= _cells.GetLength(0)) || (y >= _cells.GetLength(1))) {
		            return;
		        }
	            _cells[x, y] = value;
	        }
        }
        
		public List<Calmeno.Markup.Marker> Markers {
			get { return _markers; }
		}
		
		public int CellSize { get; set; }
		
		public MarkupMatrix()
		{
			_cells = new uint[0, 0];
			_markers = new List<Marker>();
		}
		
		public MarkupMatrix(int width, int height)
		{
			_width = width;
		    _height = height;
		    _cells = new uint[_width, _height];
		    _markers = new List<Marker>();
		}
		
		public List<Marker> GetMarkers(int x, int y) {
		    return _markers.Where(marker => ((marker.X == x) && (marker.Y == y))).ToList();
		}
		
		private void SetNewSize() {
	    	_cells = new uint[_width, _height];
	    }
	    
	    public void Clear()
	    {
	        for (int rowIndex = 0; rowIndex < _height; rowIndex++)
	        {
	            for (int columnIndex = 0; columnIndex < _width; columnIndex++)
	            {
	                _cells[columnIndex, rowIndex] = uint.MinValue;
	            }
	        }
	        _markers.Clear();
	    }
	    
	    public void Decode(Calmeno.Markup.ObjectMapList objectMapList) {
	    	foreach (ObjectMap obj in objectMapList.Values) {
	            obj.DecodeToMarkupMatrix(this);
	        }
	        // Appends the same Marker instances, not copies.
	        Markers.AddRange(objectMapList.Markers);
	    }
	    
	    public ObjectMapList Encode() {
	    	ObjectMapList objectMapList = new ObjectMapList();
	        uint prevObjectId = 0;
	        uint objectId;
	        ObjectMap objectMap;
	        // Each nonzero cell begins a run. The first time an id appears, its map records that
	        // cell, the top-most and then left-most one, as its start.
	        for (ushort rowIndex = 0; rowIndex < _height; ++rowIndex) {
	            for (ushort columnIndex = 0; columnIndex < _width; ++columnIndex) {
	                objectId = _cells[columnIndex, rowIndex];
	                if (objectId == 0) {
	                    continue;
	                }
	                if (objectId != prevObjectId) {
	                    if (!(objectMapList.ContainsKey(objectId))) {
	                        objectMap = new ObjectMap(objectId, columnIndex, rowIndex, CodingType.Horizontal);
	                        objectMapList.Add(objectId, objectMap);
	                    } else {
	                    	objectMap = objectMapList[objectId];
	                    }
	                } else {
	                    objectMap = objectMapList[objectId];
	                }
	                // For a row 0,7,7,9, the run at column 1 has length 2 and gives block 1..2.
	                // columnIndex then jumps to 2, and the loop increment moves it to 3.
	                var stretch = new MarkupBlock(columnIndex,
	                                              (ushort)(columnIndex + MarkupBlock.GetStretchLen(this, columnIndex, rowIndex, CodingType.Horizontal) - 1));
	                objectMap.AddStretch(stretch, rowIndex);
	                columnIndex = stretch.End;
	                prevObjectId = objectId;
	            }
	        }
	        // Flushes each map's pending lines; without this step the last rows never reach the
	        // map.
	        foreach (ObjectMap om in objectMapList.Values) {
	            om.FinishMapping();
	        }
	        // Shares the Marker instances with this matrix.
	        objectMapList.Markers.AddRange(Markers);
	        return objectMapList;
	    }
	}
}
