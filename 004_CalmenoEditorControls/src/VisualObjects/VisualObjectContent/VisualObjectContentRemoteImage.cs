/*
 * Content type that keeps the base construction, passing the owning visual object and data string
 * unchanged.
 */
using Calmeno.Editor.Controls.VisualObjects.VisualObject;

namespace Calmeno.Editor.Controls.VisualObjects.VisualObjectContent
{
    public class VisualObjectContentRemoteImage : VisualObjectContentBase
    {
        public VisualObjectContentRemoteImage(VisualObjectBase objectBase, string data) : base(objectBase, data) { }
    }
}
