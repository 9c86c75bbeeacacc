using System;

namespace Calmeno.Editor.Controls.VisualObjects.VisualObject
{
    /// <summary>
    /// Picture visual object
    /// </summary>
    public sealed class VisualObjectPicture  : VisualObjectBase 
    {
        /// <summary>
        /// Public ctor
        /// </summary>
        public VisualObjectPicture( VisualObjectsController controller) : base ( controller )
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
