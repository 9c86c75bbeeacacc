using System.Collections.Generic;

namespace Calmeno.Utilities
{
    /// <summary>
    /// A span from Start to End. Two ranges with the same ends are equal, so a range can be a
    /// dictionary key.
    /// </summary>
    public class Range<T>
    {
        public T Start { get; private set; }
        public T End { get; private set; }

        public Range(T start, T end)
        {
            Start = start;
            End = end;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Range<T>;
            return other != null
                && EqualityComparer<T>.Default.Equals(Start, other.Start)
                && EqualityComparer<T>.Default.Equals(End, other.End);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(Start) * 31 + EqualityComparer<T>.Default.GetHashCode(End);
        }
    }
}
