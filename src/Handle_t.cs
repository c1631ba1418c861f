using System;

namespace ZenreRio
{
    /// <summary>
    /// Base of every handle class. Ptr holds the native handle; each handle overrides
    /// Dispose(bool) to destroy it once.
    /// </summary>
    public abstract class Handle_t : IDisposable
    {
        protected IntPtr Ptr;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
