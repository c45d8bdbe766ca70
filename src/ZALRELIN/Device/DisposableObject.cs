using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Base of objects that hold resources: <see cref="Dispose()"/> calls <see cref="Dispose(bool)"/>
    /// once, and the finalizer calls it with false if the object was not disposed.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        private bool disposed;

        ~DisposableObject()
        {
            Dispose(false);
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources; managed ones only when <paramref name="disposing"/> is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
