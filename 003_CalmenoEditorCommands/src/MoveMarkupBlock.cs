/*
 * Moves marked-up frames from SelectedRange to Position by cutting them with CopyMarking and
 * pasting them with PasteMarkup, both flagged with _isNotVisibleToHistory so only this command
 * appears in the history. The clipboard is cleared before and after the pair runs. Undo runs the
 * paste's Undo before the cut's, and Redo the reverse, so each step is reversed in the state it
 * left.
 */
using System;
using Calmeno.Editor.Commands.Resources;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
    public class MoveMarkupBlock : AvsProjectUndoableCommandBase
    {
        private CopyMarking _cutCommand;
        private PasteMarkup _pasteCommand;
        public UInt32Range SelectedRange { get; set; }
        public UInt64 Position { get; set; }

        protected override void SetLocalization()
        {
            Extender.HistoryText = LocalizedStrings.Markup_MoveBlock;
        }

        public override void Execute(object parameter)
        {
            ClipboardExt.Clear();

            _cutCommand = new CopyMarking();
            _cutCommand._isNotVisibleToHistory = true;

            _cutCommand.IsCut = true;
            _cutCommand.SelectedRange = SelectedRange;

            _pasteCommand = new PasteMarkup();
            _pasteCommand._isNotVisibleToHistory = true;

            _pasteCommand.Position = Position;

            base.Execute(parameter);

            _cutCommand.Execute(parameter);
            // PasteMarkup takes the active object paired with 0 rather than the bare object.
            _pasteCommand.Execute(new Tuple<ActiveObject, int>((ActiveObject)parameter, 0));

            ClipboardExt.Clear();
        }

        public override void Undo()
        {
            _pasteCommand.Undo();
            _cutCommand.Undo();
        }

        public override void Redo()
        {
            _cutCommand.Redo();
            _pasteCommand.Redo();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            // The clone shares both child commands with this instance.
            return new MoveMarkupBlock
            {
                Position = Position,
                SelectedRange = SelectedRange,
                _cutCommand = _cutCommand,
                _pasteCommand = _pasteCommand
            };
        }

        public override string ToString()
        {
            return string.Format("Position={0};\nSelectedRange={1}\n-----------------------", Position, SelectedRange);
        }
    }
}
