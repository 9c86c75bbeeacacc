/*
 * Removes an active object from the project, moves the selection to a neighbour, and strips the
 * object's map entries from the selected video's frames. Each removed entry is kept with its frame
 * and key in _removedMaps, so Undo can write it back before it reinserts the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeno.Editor.ViewModel;
using Calmeno.Log;

namespace Calmeno.Editor.Commands
{
    public class DeleteActiveObject : AvsProjectUndoableCommandBase
    {
        private ActiveObject _activeObject;
        private int _index;
        /// <summary>
        /// Each tuple holds the frame, the key in that frame's ObjectMapList, and the map that was
        /// stored under that key.
        /// </summary>
        private List<Tuple<Frame, uint, Calmeno.Markup.ObjectMap>> _removedMaps;

        protected override void SetLocalization()
        {
            Extender.HistoryText = Resources.LocalizedStrings.ActiveObject_Delete;
        }

        public override void Execute(object parameter)
        {

            _activeObject = (ActiveObject)parameter;
            _removedMaps = new List<Tuple<Frame, uint, Calmeno.Markup.ObjectMap>>();

            base.Execute(parameter);
            ExecuteInternal();
        }


        private void ExecuteInternal()
        {
            // The selection moves to the item just before the deleted one. Deleting at 3 selects
            // the item now at 2; deleting at 0 gives -1, which is clamped to 0 and so selects the
            // former second item.
            int index = AvsProject.ActiveObjects.IndexOf(_activeObject) - 1;
            bool isRemove = AvsProject.ActiveObjects.Remove(_activeObject);
            if (isRemove) AvsProject.OnSelectActiveObject(null);

            if (AvsProject.ActiveObjects.Count != 0)
            {
                if (index < 0) index = 0;
                AvsProject.ActiveObjects.SelectedItem = AvsProject.ActiveObjects[index];
            
            }
            try
            {
                var video = AvsProject.Videos.SelectedItem;
                // Only frames that have a key equal to the object's ID are searched. Within them,
                // every entry whose map points at the object is removed.
                var selectAll = video.Frames.Where(f => f.ObjectMapList.ContainsKey(_activeObject.ID));

                var forRemove = new List<uint>();
                foreach (Frame frame in selectAll)
                {
                    var objectMaps =
                        frame.ObjectMapList.Where(f => f.Value.ObjectId == _activeObject.ID);
                    foreach (var objectMap in objectMaps)
                    {
                        if (objectMap.Value.ObjectId == _activeObject.ID)
                            forRemove.Add(objectMap.Key);
                    }
                    // Keys are gathered first and removed in a second loop, so the map is not
                    // changed while the Where over it is still being enumerated.
                    foreach (uint key in forRemove)
                    {
                        _removedMaps.Add(Tuple.Create(frame, key, frame.ObjectMapList[key]));
                        frame.ObjectMapList.Remove(key);
                    }
                    forRemove.Clear();
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as having no selected video, is only logged. The object
                // stays deleted, and any entries removed before the failure stay in _removedMaps.
                BugReporter.Log(ex);
            }
        }


        public override void Undo()
        {
            // Undo puts back the map entries removed from its frames, then the object, so its
            // markup strip is built with them.
            foreach (var removed in _removedMaps)
                removed.Item1.ObjectMapList[removed.Item2] = removed.Item3;
            _removedMaps.Clear();
            AvsProject.ActiveObjects.Insert(_index, _activeObject);
        }

        public override void Redo()
        {
            ExecuteInternal();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            return new DeleteActiveObject
                       {
                           _activeObject = _activeObject,
                           _removedMaps = _removedMaps,
                           _index = AvsProject.ActiveObjects.IndexOf(_activeObject)
                       }; 
        }

       
    }
}
