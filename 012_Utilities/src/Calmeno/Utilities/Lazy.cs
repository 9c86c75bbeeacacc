using System;

namespace Calmeno.Utilities
{
    /// <summary>
    /// A value worked out by the factory on first read of Value and kept from then on.
    /// </summary>
    public class Lazy<T> : System.Lazy<T>
    {
        public Lazy(Func<T> valueFactory)
            : base(valueFactory)
        {
        }
    }

    public static class Lazy
    {
        /// <summary>
        /// Lets the compiler infer T from the factory.
        /// </summary>
        public static Lazy<T> Create<T>(Func<T> valueFactory)
        {
            return new Lazy<T>(valueFactory);
        }
    }
}
