/*
 * Wraps one value of any type as event arguments and exposes it read-only through Value.
 */
using System;

namespace Calmeno.Editor.Controls.Wpf
{
    public class EventArgs<T> : EventArgs
    {
        private readonly T _mValue;

        public EventArgs(T value)
        {
            _mValue = value;
        }

        public T Value
        {
            get { return _mValue; }
        }
    }
}
