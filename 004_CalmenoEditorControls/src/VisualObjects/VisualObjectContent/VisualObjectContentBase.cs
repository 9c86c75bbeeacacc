/*
 * Abstract base for a visual object's content: it keeps the owning object and its string data, and
 * subclasses render that content to a bitmap, either at its own size or at a requested width and
 * height.
 */
using Calmeno.Editor.Controls.VisualObjects.VisualObject;
using System.Windows.Media.Imaging;
using Calmeno.Api.Contracts;
using Calmeno.Markup;

namespace Calmeno.Editor.Controls.VisualObjects.VisualObjectContent {
    public abstract class VisualObjectContentBase 
    {
        protected VisualObjectBase ObjectBase;
        protected string Data;

        public abstract BitmapSource ToBitmap();

        public abstract BitmapSource ToBitmap(int width, int height);
        protected VisualObjectContentBase(VisualObjectBase objectBase, string data)
        {
            // If the object is null, or the data is null or empty, both fields stay null.
            if (objectBase == null || string.IsNullOrEmpty(data)) return;
            Data = data;
            ObjectBase = objectBase;
        }
    }
}
