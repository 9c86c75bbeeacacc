/*
 * Ordered list of MarkupBlock entries shared by Line and ObjectMap; order matters because decoding
 * reads the list front to back. Map exposes the live list, so changes made through it alter this
 * object. A pass block stores its target row in End, and a continual block stores 0.
 */
using System.Collections.Generic;


namespace Calmeno.Markup
{
	public class StretchMap
	{
		protected List<MarkupBlock> _map;
		public StretchMap() {
			_map = new List<MarkupBlock>();
		}
		
		public StretchMap(Calmeno.Markup.StretchMap stretchMap) : this() {
			foreach (MarkupBlock block in stretchMap._map) {
				_map.Add(new MarkupBlock(block.Start, block.End));
			}
		}
		
		public int Length {
			get { return _map.Count; }
		}
		
		public List<Calmeno.Markup.MarkupBlock> Map {
			get { return _map; }
		}
		
		public void AddStretch(ushort start, ushort end) {
			_map.Add(new MarkupBlock(start, end));
		}
		
		public void AddPassModifier(ushort newY) {
			_map.Add(new MarkupBlock(Modifier.MOD_PASS, newY));
		}
		
		public void AddContinueModifier() {
			_map.Add(new MarkupBlock(Modifier.MOD_CONTINUAL, 0));
		}
		
		public Calmeno.Markup.MarkupBlock this[ushort index] {
			get { return _map[index]; }
		}
	}
}
