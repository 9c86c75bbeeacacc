using System;

namespace Calmeno.Editor.Controls.VisualObjects.VisualObject
{
    /// <summary>
    /// Popup
    /// </summary>
    public sealed class VisualObjectPopup : VisualObjectBase
    {
        /// <summary>
        /// Public ctor
        /// </summary>
        public VisualObjectPopup(VisualObjectsController controller) : base(controller)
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
