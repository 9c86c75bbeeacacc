/*
 * Swaps the selected video's frame markup for a resized FrameList and keeps what it needs to
 * switch both the frames and the Uri back and forth. Execute changes only Frames. The Uri it
 * stores as the new one is whatever the video holds when Execute runs, while the previous Uri
 * comes from the caller.
 */
using System;
using Calmeno.Markup;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
    public class ChangeUrlVideoMarkupResize : AvsProjectUndoableCommandBase
    {
        FrameList _frameList;
        FrameList _frameListLast;
        VideoFile _videoFile;
        Uri _newUrl;
        Uri _lastUrl;

        public override void Execute(object parameter)
        {
            // The parameter must be an object array: element 0 is the previous Uri and element 1
            // the new FrameList. Any other shape fails the casts.
            object[] paramArray = (object[])parameter;
            _lastUrl = (Uri)paramArray[0];
            _frameList = (FrameList)paramArray[1];
            _videoFile = AvsProject.Videos.SelectedItem;
            _newUrl = _videoFile.Uri;
            _frameListLast = _videoFile.Frames;

            base.Execute(parameter);
            _videoFile.Frames = _frameList;
        }

        public override void Undo()
        {
            _videoFile.Frames = _frameListLast;
            _videoFile.Uri = _lastUrl;
        }

        public override void Redo()
        {
            _videoFile.Frames = _frameList;
            _videoFile.Uri = _newUrl;
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            return new ChangeUrlVideoMarkupResize
            {
                _frameList=_frameList,
                _frameListLast=_frameListLast,
                _videoFile=_videoFile,
                _newUrl=_newUrl,
                _lastUrl=_lastUrl
            };
        }
    }
}
