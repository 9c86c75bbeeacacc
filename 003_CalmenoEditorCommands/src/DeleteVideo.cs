/*
 * Removes a VideoFile from the project's video list, first clearing any selection that points at
 * it, and reinserts it on Undo. Redo repeats the same removal without calling base.Execute.
 */
using System;
using System.Collections.Generic;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
    public class DeleteVideo : AvsProjectUndoableCommandBase
    {
        private VideoFile _video;
        /// <summary>
        /// Set only in Clone, from the video's position in AvsProject.Videos when Clone runs; Undo
        /// inserts the video back at this index.
        /// </summary>
        private int _index;

        public override void Execute(object parameter)
        {
            _video = (VideoFile)parameter;
            base.Execute(parameter);
            ExecuteInternal();
        }

        private void ExecuteInternal()
        {
            // проверяется, совпадет ли удаляемый видео файл с выбранным. 
            // Если да, то выбранный файл не будет после удаления отображаться.
            if (AvsProject.Videos.SelectedItem == _video)
            {
                AvsProject.Videos.SelectedItem = null;
            }
            // The project-level selection is checked separately from the video list's own
            // selection.
            if (AvsProject.SelectedItem == _video)
            {
                AvsProject.SelectedItem = null;
            }
            AvsProject.Videos.Remove(_video);
        }

        public override void Undo()
        {
            AvsProject.Videos.Insert(_index, _video);
        }

        public override void Redo()
        {
            ExecuteInternal();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            return new DeleteVideo
            {
                _index=AvsProject.Videos.IndexOf(_video),
                _video=_video
            };
        }
    }

}
