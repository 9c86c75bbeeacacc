/*
 * Rebuilds the selected video's frame markup for a new cell size as an undoable step. Execute is
 * called after the video's CellSize already holds the new size, with the previous size as its int
 * parameter. It starts a MarkupResize that fills an empty FrameList, and the end-of-progress
 * handler swaps that list into the video. Undo and Redo then swap the cell size and frame list
 * between the two kept states.
 */
using System;
using System.Windows.Threading;
using Calmeno.Editor.ViewModel;
namespace Calmeno.Editor.Commands
{
    public class ResizeMarkupCell : AvsProjectUndoableCommandBase
    {
        private MarkupResize _markupResize;
        private int _lastCellSize;
        private int _newCellSize;
        private FrameList _lastFrameList;
        private FrameList _newFrameList;

        /// <summary>
        /// Must be set before Execute whenever a resize runs, because the completion handler posts
        /// its work through it.
        /// </summary>
        public Dispatcher CurrentDispather { get; set; }


        public override void Execute(object parameter)
        {
            var curVideo = AvsProject.Videos.SelectedItem;
            if (curVideo != null)
            {
                _lastFrameList = curVideo.Frames;
                _newFrameList = new FrameList();
                _lastCellSize = (int)parameter;
                _newCellSize = curVideo.CellSize;
                // No resize runs when the video has no frames or the size did not change. In that
                // case _newFrameList stays empty.
                if (curVideo.Frames.Count > 0 && _lastCellSize != _newCellSize)
                {
                    _markupResize = new MarkupResize(_newFrameList,
                                                     curVideo.VideoWidth, curVideo.VideoHeight, _lastCellSize,
                                                     curVideo.VideoWidth, curVideo.VideoHeight, _newCellSize);
                    _markupResize.EndProgressEvent +=
                        _markupResize_EndProgressEvent;
                    _markupResize.Start();
                }
            }
            base.Execute(parameter);

        }

        void _markupResize_EndProgressEvent(object sender, EventArgs e)
        {
            // The swap is posted to the dispatcher's thread. It is skipped if the video's cell
            // size has changed again by then, so a stale result never replaces newer markup.
            CurrentDispather.BeginInvoke((Action) (() =>
                {
                    var curVideo = AvsProject.Videos.SelectedItem;
                    if (curVideo != null && curVideo.CellSize == _newCellSize)
                    {
                        curVideo.Frames = _newFrameList;
                    }
                }));
            _markupResize.EndProgressEvent -=
                _markupResize_EndProgressEvent;
        }


        public override void Undo()
        {
            var curVideo = AvsProject.Videos.SelectedItem;
            if (curVideo != null)
            {
                curVideo.CellSize = _lastCellSize;
                curVideo.Frames = _lastFrameList;
            }
        }

        public override void Redo()
        {
            var curVideo = AvsProject.Videos.SelectedItem;
            if (curVideo != null)
            {
                curVideo.CellSize = _newCellSize;
                curVideo.Frames = _newFrameList;
            }
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            return new ResizeMarkupCell
                       {
                           _lastCellSize = _lastCellSize,
                           _newCellSize = _newCellSize,
                           _lastFrameList = _lastFrameList,
                           _newFrameList = _newFrameList
                       };
        }
    }
}
