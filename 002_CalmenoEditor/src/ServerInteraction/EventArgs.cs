/*
 * An EventArgs subclass that carries one read-only value set in the constructor. MultiPartForm
 * uses it to report byte counts.
 */
using System;

namespace Calmeno.Editor.ServerInteraction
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
