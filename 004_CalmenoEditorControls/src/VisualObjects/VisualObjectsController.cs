/*
 * Holds the cursor bitmaps used for selection, keyed by SelectionCursorType, together with the
 * owning MarkingControl and a private list of visual objects. The constructor loads seven cursor
 * images from the Assets/Cursors folder of the Calmeno.Editor.Controls assembly. Any exception
 * during loading is caught and ignored, so the controller is always constructed, but its
 * dictionary may hold fewer than seven entries. MarkingControl has a protected setter, so only
 * this class or a subclass can assign it.
 */
using System;
using System.Collections.Generic;
using Calmeno.Editor.ViewModel.VisualObjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.Controls.VisualObjects.VisualObject;
using System.Windows.Documents;
using Calmeno.Api;
using System.Windows.Input;
using Calmeno.Editor.Controls.MarkingControl;

namespace Calmeno.Editor.Controls.VisualObjects
{
    /// <summary>
    /// Controller for all visual objects on canvas
    /// </summary>
    public class VisualObjectsController
    {
        /// <summary>
        /// Cursor bitmaps
        /// </summary>
        internal Dictionary<SelectionCursorType, BitmapImage> Cursors;

        /// <summary>
        /// Marking control
        /// </summary>
        public MarkingControl.MarkingControl MarkingControl { get; protected set; }

        /// <summary>
        /// All visual objects
        /// </summary>
        private List<VisualObjectBase> _visualObjects = new List<VisualObjectBase>();

        /// <summary>
        /// Public ctor
        /// </summary>
        public VisualObjectsController()
        {
            // The dictionary is created before the try block, so Cursors is never null even when
            // every image fails to load.
            Cursors = new Dictionary<SelectionCursorType, BitmapImage>();

            try
            {
                // Paths are relative to Assets/Cursors in the Calmeno.Editor.Controls assembly,
                // and a file that fails to load here stops the cursors after it.
                Cursors.Add(SelectionCursorType.Inside, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/SizeAll.png", "Calmeno.Editor.Controls")));
                // Each SelectionCursorType key is added once; Dictionary.Add would throw on a
                // repeated key, and the catch below would then skip the remaining cursors.
                Cursors.Add(SelectionCursorType.EW, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/EW.png", "Calmeno.Editor.Controls")));
                Cursors.Add(SelectionCursorType.NS, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NS.png", "Calmeno.Editor.Controls")));
                Cursors.Add(SelectionCursorType.NESW, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NESW.png", "Calmeno.Editor.Controls")));
                Cursors.Add(SelectionCursorType.NWSE, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/NWSE.png", "Calmeno.Editor.Controls")));
                // The two hand cursors use the HandArrow and HandMove images, not files named
                // after their keys.
                Cursors.Add(SelectionCursorType.HandFree, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/HandArrow.png", "Calmeno.Editor.Controls")));
                // Because loading can stop early, reading a key that was never added through the
                // indexer throws KeyNotFoundException.
                Cursors.Add(SelectionCursorType.HandDrag, new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/HandMove.png", "Calmeno.Editor.Controls")));
            }
            catch (Exception e)
            { }
        }
    }
}
