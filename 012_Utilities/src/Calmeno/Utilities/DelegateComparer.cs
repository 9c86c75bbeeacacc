using System;
using System.Collections.Generic;

namespace Calmeno.Utilities
{
    /// <summary>
    /// Compares values through delegates, for example by a projection of each value.
    /// </summary>
    public class DelegateComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _getHashCode;

        public DelegateComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            _equals = equals;
            _getHashCode = getHashCode;
        }

        /// <summary>
        /// Two values are equal when their projections are: Create&lt;string&gt;(v => v.ToLower())
        /// compares strings without regard to case.
        /// </summary>
        public static DelegateComparer<T> Create<TKey>(Func<T, TKey> projection)
        {
            var keyComparer = EqualityComparer<TKey>.Default;
            return new DelegateComparer<T>(
                (x, y) => keyComparer.Equals(projection(x), projection(y)),
                x => keyComparer.GetHashCode(projection(x)));
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _getHashCode(obj);
        }
    }
}
