/*
 * Copies or cuts the markup of the selected video within a frame range and pushes it to the
 * clipboard as MarkupData. With no parameter, whole frames are taken along with every project
 * active object. With an ActiveObject, only that object's cells and markers are taken, into new
 * frames. Execute fills the fields, ExecuteInternal scans the sorted frame list, and for a cut
 * Undo puts the saved markup back while Redo repeats the scan. A plain copy never changes the
 * video, so its Undo and Redo return at once.
 */
using System;
using System.Collections.Generic;
using Calmeno.Markup;
using Calmeno.Editor.ViewModel;
using System.Linq;

namespace Calmeno.Editor.Commands
{
    public class CopyMarking : AvsProjectUndoableCommandBase
    {
        List<ActiveObject> _activeObjects;
        ActiveObject _selectedObject;
        FrameList _frames;
        VideoFile _video;

        /// <summary>
        /// When false, Execute skips base.Execute and the video is only read.
        /// </summary>
        public bool IsCut { get; set; }
        /// <summary>
        /// Used as a half-open range: a frame is taken when its StartVideoFrame is at least Start
        /// and below End.
        /// </summary>
        public UInt32Range SelectedRange { get; set; }

        protected override void SetLocalization()
        {
            Extender.HistoryText = Resources.LocalizedStrings.Markup_Cut;
        }

        public override void Execute(object parameter)
        {
            _activeObjects = new List<ActiveObject>();
            _frames = new FrameList();
            _video = AvsProject.CurrentProject.Videos.SelectedItem;

            if (parameter != null)
            {
                _selectedObject = (ActiveObject)parameter;

                _activeObjects.Add(_selectedObject);
            }
            else
            {
                for (int i = 0; i < AvsProject.CurrentProject.ActiveObjects.Count; i++)
                {
                    _activeObjects.Add(AvsProject.CurrentProject.ActiveObjects[i]);
                }
                _selectedObject = null;
            }

            if (IsCut)
            {
                base.Execute(parameter);
            }

            ExecuteInternal();
        }

        private void ExecuteInternal()
        {
            // Make sure videos are sorted
            _video.Frames.Sort();

            // Find all video frames within selected range, copy their markings into _frames
            for (int i = 0; i < _video.Frames.Count; )
            {
                Frame videoFrame = _video.Frames[i];
                // Example with Start 10 and End 20: a frame starting at 5 is skipped, frames at 10
                // and 19 are taken, and the first frame at 20 or later ends the scan, since the
                // list was sorted.
                if (videoFrame.StartVideoFrame < SelectedRange.Start)
                {
                    i++;
                    continue;
                }

                if (videoFrame.StartVideoFrame >= SelectedRange.End)
                {
                    break;
                }

                if (_selectedObject == null)
                {
                    // The frame object itself is stored rather than a new one, so Undo can put
                    // that same instance back.
                    _frames.Add(videoFrame);
                    if (IsCut)
                    {
                        // Without launching Frames.CollectionChanged for each frame                         
                        _video.Frames.RemoveAtSilent(i);
                    }
                    else
                    {
                        // i advances only when nothing was removed, because after RemoveAtSilent
                        // the next frame has already shifted into index i.
                        i++;
                    }
                    continue;
                }

                Frame markupFrame = null;
                // Copy primary marking (squares)
                if (videoFrame.ObjectMapList.ContainsKey(_selectedObject.ID))
                {
                    markupFrame = new Frame();
                    markupFrame.StartVideoFrame = videoFrame.StartVideoFrame;
                    markupFrame.CountVideoFrames = videoFrame.CountVideoFrames;
                    markupFrame.ObjectMapList.Add(_selectedObject.ID, videoFrame.ObjectMapList[_selectedObject.ID]);

                    if (IsCut)
                    {
                        videoFrame.ObjectMapList.Remove(_selectedObject.ID);
                    }
                }

                // Copy secondary marking (black dots)
                List<Marker> selectedMarkers = videoFrame.ObjectMapList.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _selectedObject.ID).ToList();
                // Markers match by the absolute value of IdActiveObject, so a marker holding the
                // negated ID also belongs to the object.
                if (selectedMarkers.Count > 0)
                {
                    // A frame that holds only markers for the object, with no cell map entry,
                    // still gets a new markup frame with the same start and length.
                    if (markupFrame == null)
                    {
                        markupFrame = new Frame();
                        markupFrame.StartVideoFrame = videoFrame.StartVideoFrame;
                        markupFrame.CountVideoFrames = videoFrame.CountVideoFrames;
                    }

                    // Backup and amend
                    markupFrame.ObjectMapList.Markers.AddRange(selectedMarkers);

                    if (IsCut)
                    {
                        foreach (var marker in selectedMarkers)
                        {
                            videoFrame.ObjectMapList.Markers.Remove(marker);
                        }
                    }
                }

                // Frames where the object has neither a map entry nor a marker add nothing to the
                // clipboard data.
                if (markupFrame != null)
                {
                    _frames.Add(markupFrame);
                }
                i++;
            }

            MarkupData markupData = new MarkupData()
            {
                ActiveObjects = _activeObjects,
                Frames = _frames,
            };

            ClipboardExt.PushData(markupData);

            // generate CollectionChanged notification
            if (IsCut)
            {
                // The removals above used silent calls, so this single notification stands for the
                // whole cut.
                _video.Frames.GenerateCollectionChanged();
            }
        }

        public override void Undo()
        {
            if (!IsCut)
            {
                return;
            }

            // For a whole-frame cut, frames are re-added silently unless already present. Their
            // place in the list is left to the Sort at the start of the next scan.
            if (_selectedObject == null)
            {
                foreach (var frame in _frames)
                {
                    if (!_video.Frames.Contains(frame)) _video.Frames.AddSilent(frame);
                }
            }
            else
            {
                for (int i = 0; i < _frames.Count; i++)
                {
                    // Single needs exactly one video frame with the saved start; none or several
                    // make it throw.
                    var f = _video.Frames.Single(x => x.StartVideoFrame == _frames[i].StartVideoFrame);
                    //Restore primary marking
                    if (_frames[i].ObjectMapList.ContainsKey(_selectedObject.ID))
                    {
                        f.ObjectMapList.Add(_selectedObject.ID, _frames[i].ObjectMapList[_selectedObject.ID]);
                    }

                    // Restore secondary marking
                    f.ObjectMapList.Markers.AddRange(_frames[i].ObjectMapList.Markers);
                }
            }

            // A new list lets Redo refill it from a fresh pass over the range.
            _frames = new FrameList();

            // generate CollectionChanged notification
            _video.Frames.GenerateCollectionChanged();
        }

        public override void Redo()
        {
            if (!IsCut)
            {
                return;
            }

            ExecuteInternal();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            // The clone receives the same list and video references, not new collections.
            return new CopyMarking
            {
                _video=_video,
                _activeObjects=_activeObjects,
                _frames=_frames,
                IsCut=IsCut,
                _selectedObject=_selectedObject,
                SelectedRange=SelectedRange,
            };
        }
    }
}
