/*
 * Keeps the timeline blocks of one active object in step with the video selected in the current
 * project. The constructor subscribes to the project's video list and runs the selection handler
 * once. That handler moves the video subscriptions from the old video to the new one, then moves
 * the frame list subscription the same way. Any change to the frame list, a replaced Frames
 * property or the end of a silent virtual markup batch rebuilds every block from scratch. A block
 * turning selected is passed outward through SelectedItemChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Полоса шкалы времени одного активного объекта: its markup blocks in the selected video,
    /// ordered by start frame and rebuilt whenever that video's frames or the selected video
    /// change.
    /// </summary>
    public class MarkupStripVm : ModelBase
    {
        private readonly ActiveObject _activeObject;

        private readonly ObservableCollection<MarkupBlockVm> _markupBlockVmCollection = new ObservableCollection<MarkupBlockVm>();

        private ItemList<VideoFile> _videos;

        private VideoFile _video;

        private FrameList _frames;

        public MarkupStripVm(ActiveObject activeObject)
        {
            _activeObject = activeObject;
            // With no current project, _videos stays null and the strip stays empty, because this
            // class never looks at the project again.
            if (AvsProject.CurrentProject != null)
            {
                _videos = AvsProject.CurrentProject.Videos;
                _videos.SelectedItemChanged += Videos_SelectedItemChanged;
            }
            // Called directly so the already selected video and its frames are shown at once, not
            // only after the next selection change.
            Videos_SelectedItemChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when a block of the strip gets selected.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        public ActiveObject ActiveObject
        {
            get { return _activeObject; }
        }

        public ObservableCollection<MarkupBlockVm> MarkupBlockVmCollection
        {
            get { return _markupBlockVmCollection; }
        }

        private void Videos_SelectedItemChanged(object sender, EventArgs e)
        {
            // Handlers are taken off the old video first, so a video that is no longer selected
            // can't rebuild this strip.
            if (_video != null)
            {
                _video.PropertyChanged -= Video_PropertyChanged;
                _video.EndChangeVirtualMarkup -= Video_EndChangeVirtualMarkup;
            }
            _video = _videos != null ? _videos.SelectedItem : null;
            if (_video != null)
            {
                _video.PropertyChanged += Video_PropertyChanged;
                _video.EndChangeVirtualMarkup += Video_EndChangeVirtualMarkup;
            }
            SetFrames();
        }

        /// <summary>
        /// Tracking adds its frames silently and ends with EndChangeVirtualMarkup.
        /// </summary>
        private void Video_EndChangeVirtualMarkup(object sender, EventArgs e)
        {
            UpdateBlocks();
        }

        private void Video_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new Frames list needs its own CollectionChanged subscription, so SetFrames moves
            // the handler and then rebuilds.
            if (e.PropertyName == "Frames")
                SetFrames();
        }

        private void SetFrames()
        {
            if (_frames != null)
                _frames.CollectionChanged -= Frames_CollectionChanged;
            _frames = _video != null ? _video.Frames : null;
            if (_frames != null)
                _frames.CollectionChanged += Frames_CollectionChanged;
            UpdateBlocks();
        }

        private void Frames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateBlocks();
        }

        /// <summary>
        /// Joins the frames holding markup of the object into blocks: a frame that starts where
        /// the previous block ends extends it.
        /// </summary>
        private void UpdateBlocks()
        {
            // Old blocks are dropped on every rebuild, so any block selection is lost.
            _markupBlockVmCollection.Clear();
            if (_frames == null)
                return;

            uint id = _activeObject.ID;
            // A frame counts when it has a map under the object's ID or a marker whose
            // IdActiveObject equals that ID in absolute value, so negative marker IDs match too.
            var frames = _frames.Where(frame => frame.ObjectMapList.ContainsKey(id)
                                                || frame.ObjectMapList.Markers.Any(marker => Math.Abs(marker.IdActiveObject) == id))
                                .OrderBy(frame => frame.StartVideoFrame);

            bool isBlock = false;
            ulong start = 0, end = 0;
            foreach (Frame frame in frames)
            {
                // Touching or overlapping frames merge. For example, frames 10 with count 5 and 15
                // with count 3 give one block from 10 to 18, and a frame at 19 starts a new block.
                if (isBlock && frame.StartVideoFrame <= end)
                {
                    end = Math.Max(end, frame.StartVideoFrame + frame.CountVideoFrames);
                    continue;
                }
                if (isBlock)
                    AddBlock(start, end);
                isBlock = true;
                start = frame.StartVideoFrame;
                end = frame.StartVideoFrame + frame.CountVideoFrames;
            }
            if (isBlock)
                AddBlock(start, end);
        }

        private void AddBlock(ulong start, ulong end)
        {
            var block = new MarkupBlockVm(_activeObject, (uint)start, (uint)end);
            block.PropertyChanged += Block_PropertyChanged;
            _markupBlockVmCollection.Add(block);
        }

        private void Block_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to selected raises the event; deselecting doesn't, and the sender
            // passed on is the strip, not the block.
            if (e.PropertyName == "IsSelected" && ((MarkupBlockVm)sender).IsSelected && SelectedItemChanged != null)
                SelectedItemChanged(this, EventArgs.Empty);
        }
    }
}
