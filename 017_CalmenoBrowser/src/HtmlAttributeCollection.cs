/*
 * Holds a list of HtmlAttribute values and builds new collections from it without changing the
 * original. Combine merges in another collection, and on a clash this collection's attribute wins.
 * Inherite keeps only the attributes whose meta is inheritable. Metas are told apart by reference,
 * since HtmlMetaAttribute does not override equality.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calmeno.Browser
{
    public class HtmlAttributeCollection : IEnumerable<HtmlAttribute>
    {
        public static readonly HtmlAttributeCollection Empty = new HtmlAttributeCollection();

        private readonly List<HtmlAttribute> _attributes;

        private HtmlAttributeCollection()
        {
            _attributes = new List<HtmlAttribute>();
        }

        public HtmlAttributeCollection(IEnumerable<HtmlAttribute> attributes)
        {
            // ToList copies the sequence, so later changes to the source do not reach this
            // collection.
            _attributes = attributes.ToList();
        }

        public HtmlAttributeCollection Combine(HtmlAttributeCollection attrs)
        {
            // Keyed by Meta, so this collection must not hold two attributes with the same meta,
            // or ToDictionary throws.
            var attrDic = _attributes.ToDictionary(a => a.Meta);
            // The other collection only fills in metas that are missing here: own color=red
            // combined with color=blue and size=2 gives color=red and size=2.
            foreach (var attr in attrs._attributes)
                if (!attrDic.ContainsKey(attr.Meta))
                    attrDic[attr.Meta] = attr;

            return new HtmlAttributeCollection(attrDic.Select(pair => pair.Value));
        }

        public HtmlAttributeCollection Inherite()
        {
            return new HtmlAttributeCollection(_attributes.Where(attr => attr.Meta.IsInheritable));
        }

        public IEnumerator<HtmlAttribute> GetEnumerator()
        {
            return _attributes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
