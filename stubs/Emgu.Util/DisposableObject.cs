// Stand-in for Emgu CV 2.x's Emgu.Util.DisposableObject (the library is not served here): releases
// an object's resources once, on the first Dispose.
using System;

namespace Emgu.Util
{
    public abstract class DisposableObject : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            DisposeObject();
        }

        protected abstract void DisposeObject();
    }
}
