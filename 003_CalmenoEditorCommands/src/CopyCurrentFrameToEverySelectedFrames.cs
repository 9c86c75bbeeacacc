/*
 * Copies one active object's markup, meaning its object map and its markers, from the frame that
 * starts at Position onto every frame start in SelectedRange, as an undoable command. Execute
 * records whether a frame exists at Position, hands off to the base command, then runs
 * ExecuteInternal, which snapshots the range's frames into _oldFrames before writing. Undo
 * restores the snapshotted object maps and removes frames the copy created. Redo reruns
 * ExecuteInternal, which takes a fresh snapshot, and clones share the snapshot list and video with
 * the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeno.Editor.Commands.Resources;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;
using Calmeno.Log;

namespace Calmeno.Editor.Commands
{
    public class CopyCurrentFrameToEverySelectedFrames : AvsProjectUndoableCommandBase
    {
        private ActiveObject _activeObject;
        protected VideoFile _video;
        /// <summary>
        /// Copies of the range's frames taken before the write; ExecuteInternal appends to it, Undo
        /// empties it, and clones share the same list.
        /// </summary>
        private List<Frame> _oldFrames;
        /// <summary>
        /// False when no frame started at Position at Execute time; Undo then does nothing.
        /// </summary>
        private bool _frameCopied;

        /// <summary>
        /// Virtual so a subclass can forward both values to child commands.
        /// </summary>
        public virtual UInt32Range SelectedRange { get; set; }
        public virtual UInt32 Position { get; set; }

        protected override void SetLocalization()
        {
            // Sets the text shown for this command in the undo history.
            Extender.HistoryText = LocalizedStrings.Markup_CopyCurrentFrame;
        }

        public override void Execute(object parameter)
        {
            _activeObject = (ActiveObject)parameter;

            _video = AvsProject.Videos.SelectedItem;
            _oldFrames = new List<Frame>();
            // Set before base.Execute, so the history's clone knows whether Execute copied.
            _frameCopied = _video != null && _video.Frames.Any(f => f.StartVideoFrame == Position);

            base.Execute(parameter);
            ExecuteInternal();
        }

        private Frame FindStartFrame()
        {
            var framesWithMap = _video.Frames.Where(f => f.ObjectMapList.ContainsKey(_activeObject.ID)).ToList();
            var startFrames = framesWithMap.Where(f => (f.StartVideoFrame == Position));
            if (!startFrames.Any())
            {
                startFrames = framesWithMap.Where(f => (f.StartVideoFrame >= SelectedRange.Start));
            }
            return startFrames.FirstOrDefault();
        }

        private void ExecuteInternal()
        {
            Frame frame = null;
            try
            {
                // If _video is null this throws; the exception is logged and frame stays null, so
                // the method returns without changes.
                frame = _video.Frames.FirstOrDefault(f => f.StartVideoFrame == Position);
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
            }

            if (frame == null) return;

            // Markers are matched by absolute value, so a negated object ID counts as this object
            // too. ToList fixes the set before the loop, which matters when the loop reaches the
            // source frame itself: its markers are removed and then re-added from this list.
            var sourceMarkers = frame.ObjectMapList.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _activeObject.ID).ToList();
            ObjectMap sourceObjectMap = null;
            // The source frame may have markers but no object map for this object; then maps
            // already in the range are left as they are and only markers are replaced.
            if (frame.ObjectMapList.ContainsKey(_activeObject.ID))
            {
                sourceObjectMap = frame.ObjectMapList[_activeObject.ID];
            }

            // The snapshot includes End, and each entry is a new Frame with a new ObjectMapList
            // built from the original's.
            var oldlist =
                _video.Frames
                    .Where(frame1 => frame1.StartVideoFrame >= SelectedRange.Start &&
                        frame1.StartVideoFrame <= SelectedRange.End)
                    .Select(frame1 =>
                            new Frame() { CountVideoFrames = frame1.CountVideoFrames, StartVideoFrame = frame1.StartVideoFrame, ObjectMapList = new ObjectMapList(frame1.ObjectMapList) })
                    .ToList();
            foreach (var oldframe in oldlist)
            {
                _oldFrames.Add(oldframe);
            }
            // End is exclusive here: for SelectedRange 10..13 and Position 11, starts 10, 11 and
            // 12 are written, and 11 is the source frame.
            for (var i = SelectedRange.Start; i < SelectedRange.End; i++)
            {
                var frameTmp = _video.Frames.FirstOrDefault(f => f.StartVideoFrame == i);
                if (frameTmp == null)
                {
                    // A start with no frame gets a new one-frame-long Frame, added without a
                    // change notification.
                    frameTmp = new Frame { CountVideoFrames = 1, StartVideoFrame = i };
                    if (sourceObjectMap != null)
                    {
                        frameTmp.ObjectMapList.Add(_activeObject.ID, sourceObjectMap);
                    }
                    frameTmp.ObjectMapList.Markers.AddRange(sourceMarkers);

                    if (!_video.Frames.Contains(frameTmp))
                        _video.Frames.AddSilent(frameTmp);
                }
                else
                {
                    if (sourceObjectMap != null)
                    {
                        if (frameTmp.ObjectMapList.ContainsKey(_activeObject.ID))
                        {
                            frameTmp.ObjectMapList[_activeObject.ID] = sourceObjectMap;
                        }
                        else
                        {
                            frameTmp.ObjectMapList.Add(_activeObject.ID, sourceObjectMap);
                        }
                    }

                    // Replace rather than merge: this object's old markers go, other objects'
                    // markers stay.
                    var markers = frameTmp.ObjectMapList.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _activeObject.ID).ToList();
                    foreach (var marker in markers)
                    {
                        frameTmp.ObjectMapList.Markers.Remove(marker);
                    }
                    frameTmp.ObjectMapList.Markers.AddRange(sourceMarkers);
                }
            }

            // One notification covers all the silent additions.
            _video.Frames.GenerateCollectionChanged();
        }

        public override void Undo()
        {
            if (!_frameCopied) return;

            var e = SelectedRange.End;
            for (var i = SelectedRange.Start; i < e; i++)
            {
                // The source frame is skipped and keeps the markup it has.
                if (i == Position) continue;

                var frameDest = _video.Frames.FirstOrDefault(f => f.StartVideoFrame == i);
                var frameSource = _oldFrames.FirstOrDefault(f => f.StartVideoFrame == i);

                // No snapshot for this start means ExecuteInternal created the frame, so it is
                // removed.
                if (frameSource == null)
                {
                    _video.Frames.RemoveSilent(frameDest);
                    continue;
                }

                // The markup goes back into the same frame, which earlier commands in the history
                // still hold.
                frameDest.ObjectMapList = frameSource.ObjectMapList;
            }
            // Emptied so the next Redo, whose ExecuteInternal appends here, leaves only its own
            // snapshot.
            _oldFrames.Clear();
            _video.Frames.GenerateCollectionChanged();
        }

        public override void Redo()
        {
            ExecuteInternal();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            // The clone reads and clears the same _oldFrames list as this instance.
            return new CopyCurrentFrameToEverySelectedFrames { _activeObject = _activeObject, _oldFrames = _oldFrames, Position = Position, SelectedRange = SelectedRange, _video = _video, _frameCopied = _frameCopied };
        }
    }
}
