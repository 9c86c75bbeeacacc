using System;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// What a markup block asks to be done with the markup of its object: the frames concerned
    /// and, for a copy, the frame whose markup is copied.
    /// </summary>
    public class MarkupBlockEventArgs : EventArgs
    {
        public MarkupBlockEventArgs(ActiveObject activeObject, UInt32Range selectedRange, uint position)
        {
            ActiveObject = activeObject;
            SelectedRange = selectedRange;
            Position = position;
        }

        public ActiveObject ActiveObject { get; private set; }

        public UInt32Range SelectedRange { get; private set; }

        public uint Position { get; private set; }
    }
}
