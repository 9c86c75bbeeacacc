/*
 * Object maps keyed by object id, plus markers. The copy constructor copies each map and marker,
 * and GetObjectMap returns null for an unknown id.
 */
using System.Collections.Generic;

namespace Calmeno.Markup
{
	public class ObjectMapList : Dictionary<uint, ObjectMap>
	{
		public List<Marker> Markers { get; set; }
		
		public ObjectMapList()
		{
			Markers = new List<Marker>();
		}
		
		public ObjectMapList(Calmeno.Markup.ObjectMapList oml) {
			Markers = new List<Marker>();
			foreach (Marker mark in oml.Markers) {
				Markers.Add(new Marker(mark));
			}
			foreach (uint key in oml.Keys) {
				Add(key, new ObjectMap(oml[key]));
			}
		}
		
		public ObjectMap GetObjectMap(uint objectId) {
	        if (!ContainsKey(objectId)) return null;
	        return this[objectId];
	    }
	}
}
