/*
 * A sealed visual object that adds no behaviour and passes its controller straight to
 * VisualObjectBase.
 */
using Calmeno.Api;
using Calmeno.Browser.Api.Extensions;
using Calmeno.Editor.Controls.VisualObjects.VisualObjectContent;

namespace Calmeno.Editor.Controls.VisualObjects.VisualObject
{
    public sealed class VisualObjectMarkup : VisualObjectBase
    {
        public VisualObjectMarkup(VisualObjectsController controller)
            : base(controller)
        { }
    }
}
