/*
 * Describes an attribute kind by name and inheritability, and creates HtmlAttribute values that
 * refer back to it.
 */
using System.Windows.Controls;

namespace Calmeno.Browser
{
    public class HtmlMetaAttribute
    {
        public string Name { get; private set; }
        public bool IsInheritable { get; private set; }

        public HtmlMetaAttribute(string name, bool isInheritable)
        {
            Name = name;
            IsInheritable = isInheritable;
        }

        /// <summary>
        /// Each call makes a new attribute whose Meta is this instance, which collections compare
        /// by reference.
        /// </summary>
        public HtmlAttribute CreateInstance(string value)
        {
            return new HtmlAttribute(this, value);
        }
    }
}
