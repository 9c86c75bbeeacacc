using System;
using System.Windows;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Блок разметки на шкале времени: a run of consecutive video frames that hold markup of one
    /// active object. Resizing a side copies the edge frame's markup onto the frames the block
    /// grows over, or deletes the markup of the frames it shrinks from; moving asks for the whole
    /// run to be moved.
    /// </summary>
    public class MarkupBlockVm : ModelBase
    {
        private readonly ActiveObject _activeObject;

        private readonly uint _start;

        private readonly uint _end;

        private uint _newStart;

        private uint _newEnd;

        private bool _isSelected;

        public MarkupBlockVm(ActiveObject activeObject, uint start, uint end)
        {
            _activeObject = activeObject;
            _start = start;
            _end = end;
        }

        public event EventHandler<MarkupBlockEventArgs> CopyMarkup;

        public event EventHandler<MarkupBlockEventArgs> DeleteMarkup;

        public event EventHandler<MarkupBlockEventArgs> MoveMarkup;

        public ActiveObject ActiveObject
        {
            get { return _activeObject; }
        }

        /// <summary>
        /// Кадры блока; End is the first frame after the block.
        /// </summary>
        public UInt32Range SelectedRange
        {
            get { return new UInt32Range(_start, _end); }
        }

        /// <summary>
        /// X is the first frame of the block and Y its length in frames.
        /// </summary>
        public Point BlockPoint
        {
            get { return new Point(_start, _end - _start); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public void BeginRightSideResize()
        {
            _newEnd = _end;
        }

        /// <param name="newEnd">The first frame after the block as it is dragged.</param>
        public void ContinueRightSideResize(uint newEnd)
        {
            _newEnd = newEnd;
        }

        public void EndRightSideResize()
        {
            if (_newEnd > _end)
                Raise(CopyMarkup, _end, _newEnd, _end - 1);
            else if (_newEnd < _end)
                Raise(DeleteMarkup, _newEnd, _end, _newEnd);
        }

        public void BeginLeftSideResize()
        {
            _newStart = _start;
        }

        /// <param name="newStart">The first frame of the block as it is dragged.</param>
        public void ContinueLeftSideResize(uint newStart)
        {
            _newStart = newStart;
        }

        public void EndLeftSideResize()
        {
            if (_newStart < _start)
                Raise(CopyMarkup, _newStart, _start, _start);
            else if (_newStart > _start)
                Raise(DeleteMarkup, _start, _newStart, _start);
        }

        /// <summary>
        /// Asks for the block's markup to be moved; the new place is held by the caller's move
        /// command.
        /// </summary>
        public void EndMove()
        {
            Raise(MoveMarkup, _start, _end, _start);
        }

        private void Raise(EventHandler<MarkupBlockEventArgs> handler, uint start, uint end, uint position)
        {
            if (handler != null)
                handler(this, new MarkupBlockEventArgs(_activeObject, new UInt32Range(start, end), position));
        }
    }
}
