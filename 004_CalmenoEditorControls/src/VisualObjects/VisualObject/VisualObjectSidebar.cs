using System;

namespace Calmeno.Editor.Controls.VisualObjects.VisualObject
{
    /// <summary>
    /// Sidebar
    /// </summary>
    public sealed class VisualObjectSidebar : VisualObjectBase
    {
        /// <summary>
        /// Public ctor
        /// </summary>
        public VisualObjectSidebar(VisualObjectsController controller) : base(controller)
        {
        }

        /// <summary>
        /// Draw visual
        /// </summary>
        public override void Draw()
        {
            throw new NotImplementedException();
        }
    }
}
