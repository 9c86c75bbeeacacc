/*
 * Pastes copied markup from the clipboard into the selected video's frames as an undoable command.
 * Execute reads and clones a clipboard entry, then hands off to one of two paste paths: one
 * renames a single copied object onto a chosen target object, the other keeps every copied
 * object's ID. Both paths shift each copied frame by the distance between Position and the
 * earliest copied frame. Before a frame that already exists is overwritten, a copy of it goes into
 * _oldFrames. Undo uses those copies to restore overwritten frames and removes frames the paste
 * created, and Redo repeats the paste with the same data and Position.
 */
namespace Calmeno.Editor.Commands
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Calmeno.Markup;
    using Calmeno.Utilities;
    using Resources;
    using ViewModel;

    public class PasteMarkup : AvsProjectUndoableCommandBase
    {
        private VideoFile _video;
        private ActiveObject _selectedActiveObject;
        private MarkupData _data;
        private FrameList _oldFrames;
        

        #region Properties
        /// <summary>
        /// Video frame where the earliest copied frame is placed; every other copied frame keeps
        /// its distance from it.
        /// </summary>
        public ulong Position { get; set; }
        #endregion

        protected override void SetLocalization()
        {
            Extender.HistoryText = Calmeno.Editor.Commands.Resources.LocalizedStrings.Markup_Paste;
        }

        /// <summary>
        /// Returns true when there is nothing to paste (no clipboard data, or no objects in it), or
        /// when the first copied object's popup, picture or sidebar behaviour differs from obj.
        /// Returns false when obj or the first copied object is null.
        /// </summary>
        public static bool CheckPasteNotPossibly(ActiveObject obj)
        {
            var data = ClipboardExt.GetData<MarkupData>();
            if (data == null) return true;
            if (data.ActiveObjects.Count == 0) return true;
            var bufferObject = data.ActiveObjects.First();
            if(obj == null || bufferObject == null) return false;
            if (obj.PopupBehaviour != bufferObject.PopupBehaviour ||
                obj.PictureBehaviour != bufferObject.PictureBehaviour || obj.SidebarBehaviour != bufferObject.SidebarBehaviour)
                return true;
            return false;
        }       

        public override void Execute(object parameter)
        {
            ActiveObject activeObject;
            // With no parameter, the first clipboard entry is pasted and no target object is
            // given. Otherwise the parameter must be a Tuple holding the target object and a
            // clipboard index.
            if (parameter == null)
            {
                _data = ClipboardExt.GetDataByIndex<MarkupData>(0);
                if (_data == null || _data.Frames.Count == 0 || _data.ActiveObjects.Count == 0)
                {
                    return;
                }
                activeObject = null;
            }
            else
            {
                var data = parameter as Tuple<ActiveObject, int>;
                activeObject = data.Item1;
                var index = data.Item2;
                _data = ClipboardExt.GetDataByIndex<MarkupData>(index);

                if (_data == null || _data.Frames.Count == 0 || _data.ActiveObjects.Count == 0)
                {
                    return;
                }
            }
            // Edits below change map ObjectIds, so they work on a clone rather than on the
            // clipboard's own data. Sorting makes Frames[0] the anchor used to compute the offset.
            _data = _data.Clone();
            _data.Frames.Sort();
            
            _video = AvsProject.CurrentProject.Videos.SelectedItem;
            _oldFrames = new FrameList();
            
            // A target object is used only when exactly one object was copied. With several
            // objects, or a null target, each object is pasted under its own ID.
            if (_data.ActiveObjects.Count == 1)
            {
                _selectedActiveObject = activeObject;
            }
            else
            {
                _selectedActiveObject = null;
            }
            base.Execute(parameter);
            ExecuteInternal();
        }

        void ExecuteInternal()
        {
            if (_selectedActiveObject == null)
            {
                PasteMarkupForManyObjects();
            }
            else
            {
                PasteMarkupForOneObject();
            }
            
            // One collection-changed notification is raised after all frames have been edited or
            // added.
            _video.Frames.GenerateCollectionChanged();
        }

        private void PasteMarkupForOneObject()
        {
            // Offset example: Position 120 and earliest copied frame 100 give offset 20, so a
            // copied frame at 105 lands on 125.
            int offset = (int) Position - (int)_data.Frames[0].StartVideoFrame;
            // Cleared so that Redo records fresh copies instead of adding to those from the
            // previous run.
            _oldFrames.Clear();
            for (int i = 0; i < _data.Frames.Count; i++)
            {
                var bufferFrame = _data.Frames[i];
                // Frames are sorted, so once one frame starts past the last video frame every
                // later one does too. With DurationFrames 124, a frame shifted to 125 ends the
                // loop.
                if ((long)_data.Frames[i].StartVideoFrame + offset > (long)(_video.DurationFrames - 1)) break;
                var f = _video.Frames.FirstOrDefault(frame => (long)frame.StartVideoFrame - offset == (long)bufferFrame.StartVideoFrame);
                if (f != null)
                {
                    // A copy of the frame as it was before the paste, which Undo restores.
                    _oldFrames.Add(new Frame(f));

                    if (bufferFrame.ObjectMapList.ContainsKey(_data.ActiveObjects[0].ID))
                    {
                        var map = bufferFrame.ObjectMapList[_data.ActiveObjects[0].ID];
                        // The copied object's map is moved to the target ID, replacing any map the
                        // target already had in this frame.
                        map.ObjectId = _selectedActiveObject.ID;
                        if (f.ObjectMapList.ContainsKey(_selectedActiveObject.ID))
                        {
                            f.ObjectMapList[_selectedActiveObject.ID] = map;
                        }
                        else
                        {
                            f.ObjectMapList.Add(_selectedActiveObject.ID, map);
                        }
                    }
                    // Markers match the copied object by absolute ID, so markers with either sign
                    // are included. Each copy takes the target ID, always as a positive value, and
                    // keeps X and Y.
                    var bufferMarkers = bufferFrame.ObjectMapList.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _data.ActiveObjects[0].ID).Select(marker => new Marker { IdActiveObject = (short)_selectedActiveObject.ID, X = marker.X, Y = marker.Y }).ToList();
                    var markersFrame = f.ObjectMapList.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _selectedActiveObject.ID).ToList();
                    // The target's existing markers in this frame are removed first, so the pasted
                    // markers replace them rather than being merged with them.
                    foreach (var markerFrame in markersFrame)
                    {
                        f.ObjectMapList.Markers.Remove(markerFrame);
                    }
                    f.ObjectMapList.Markers.AddRange(bufferMarkers);
                }
                else
                {
                    var newFrame = new Frame
                    {
                        CountVideoFrames = bufferFrame.CountVideoFrames,
                        StartVideoFrame = bufferFrame.StartVideoFrame + (ulong)offset
                    };
                    if (bufferFrame.ObjectMapList.ContainsKey(_data.ActiveObjects[0].ID))
                    {
                        var map = bufferFrame.ObjectMapList[_data.ActiveObjects[0].ID];
                        map.ObjectId = _selectedActiveObject.ID;
                        newFrame.ObjectMapList.Add(_selectedActiveObject.ID, map);
                    }

                    var frameBufferMarkers = _data.Frames[i].ObjectMapList.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _data.ActiveObjects[0].ID).Select(marker => new Marker { IdActiveObject = (short)_selectedActiveObject.ID, X = marker.X, Y = marker.Y }).ToList();

                    newFrame.ObjectMapList.Markers.AddRange(frameBufferMarkers);
                    // New frames are not added to _oldFrames; Undo finds them because they sit at
                    // a pasted position and have no saved copy.
                    if (!_video.Frames.Contains(newFrame)) _video.Frames.AddSilent(newFrame);
                }
            }
        }

        private void PasteMarkupForManyObjects()
        {
            int offset = (int)Position - (int)_data.Frames[0].StartVideoFrame;
            _oldFrames.Clear();
            for (int i = 0; i < _data.Frames.Count; i++)
            {
                var bufferFrame = _data.Frames[i];
                if ((long)_data.Frames[i].StartVideoFrame + offset > (long)(_video.DurationFrames - 1)) break;
                // SingleOrDefault throws if two frames share this start frame. The one-object path
                // uses FirstOrDefault instead.
                var frame = _video.Frames.SingleOrDefault(f => (long)f.StartVideoFrame - offset == (long)bufferFrame.StartVideoFrame);
                if (frame != null)
                {
                    _oldFrames.Add(new Frame(frame));
                    
                    // The predicate is created once but reads j each time it runs, so each pass
                    // matches the current object's markers.
                    Func<Marker, bool> markersOldPredicate = null;
                    for (int j = 0; j < _data.ActiveObjects.Count; j++)
                    {
                        var currentActiveObject = _data.ActiveObjects[j];
                        if (bufferFrame.ObjectMapList.ContainsKey(currentActiveObject.ID))
                        {
                            var map = bufferFrame.ObjectMapList[currentActiveObject.ID];
                            // Maps keep their original object IDs here, overwriting a frame's map
                            // for the same ID or adding a new one.
                            if (frame.ObjectMapList.ContainsKey(currentActiveObject.ID))
                            {
                                frame.ObjectMapList[currentActiveObject.ID] = map;
                            }
                            else
                            {
                                frame.ObjectMapList.Add(currentActiveObject.ID, map);
                            }
                        }
                        // Unlike the one-object path, marker copies keep their original
                        // IdActiveObject, including its sign.
                        var bufferMarkers = bufferFrame.ObjectMapList.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == currentActiveObject.ID).ToList();
                        var markersFrame = frame.ObjectMapList.Markers.Where(markersOldPredicate??(markersOldPredicate= marker => Math.Abs(marker.IdActiveObject) == _data.ActiveObjects[j].ID)).ToList();
                        foreach (var markerFrame in markersFrame)
                        {
                            frame.ObjectMapList.Markers.Remove(markerFrame);
                        }
                        frame.ObjectMapList.Markers.AddRange(bufferMarkers);
                    }
                }
                else
                {
                    var newFrame = new Frame
                    {
                        CountVideoFrames = bufferFrame.CountVideoFrames,
                        StartVideoFrame = bufferFrame.StartVideoFrame + (ulong)offset
                    };
                    // A new frame gets a copy of the whole copied map list, including maps and
                    // markers for every object in that frame.
                    newFrame.ObjectMapList = new ObjectMapList(_data.Frames[i].ObjectMapList);

                    if (!_video.Frames.Contains(newFrame)) _video.Frames.AddSilent(newFrame);
                }
                
            }
        }
        public override void Undo()
        {
          // Protecting from undo when CountFrames = 0
          if (_data.Frames.Count==0)return;
          ulong minStartFrame = _data.Frames.Min(f=>f.StartVideoFrame);
            // Same offset as the paste, since Frames was sorted and Frames[0] is therefore the
            // minimum.
            int offset = (int)(Position - minStartFrame);
            
            var frameNumbers = _data.Frames.Select(frame => frame.StartVideoFrame + (ulong)offset).ToArray();
            var oldFrameNumbers = _oldFrames.Select(frame => frame.StartVideoFrame).ToArray();
            // Frames at pasted positions that have no saved copy were created by the paste and are
            // removed. Positions cut off at the end of the video match no frame and are ignored.
            var frames = _video.Frames.Where(frame => !oldFrameNumbers.Contains(frame.StartVideoFrame) && frameNumbers.Contains(frame.StartVideoFrame)).ToList();
            for (int j = 0; j < frames.Count; j++)
            {
                _video.Frames.RemoveSilent(frames[j]);
            }
            // Frames that existed before the paste have their maps and markers cleared and
            // refilled from the saved copy.
            var changedFrames = _video.Frames.Where(frame => oldFrameNumbers.Contains(frame.StartVideoFrame));
            foreach (var frame in changedFrames)
            {
                var oldFrame = _oldFrames.Single(f => f.StartVideoFrame == frame.StartVideoFrame);
                frame.ObjectMapList.Clear();
                frame.ObjectMapList.Markers.Clear();
                foreach (var objectMap in oldFrame.ObjectMapList)
                {
                    frame.ObjectMapList.Add(objectMap.Key, objectMap.Value);
                }
                frame.ObjectMapList.Markers.AddRange(oldFrame.ObjectMapList.Markers);
            }
            _video.Frames.GenerateCollectionChanged();
        }

        public override void Redo()
        {
            // Re-runs the paste with the stored data and Position. PasteMarkupForOneObject and
            // PasteMarkupForManyObjects clear _oldFrames and record fresh copies.
            ExecuteInternal();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            // The clone gets the same field values, so it shares the data, the video and the
            // saved-frame list with this command.
            return new PasteMarkup
            {
                _data = _data,
                Position = Position,
                _selectedActiveObject = _selectedActiveObject,
                _video = _video,
                _oldFrames = _oldFrames
            };
        }
    }
}
