using System;

namespace ZenreRio
{
    /// <summary>
    /// A surface buffer in device memory. The component that made it owns and destroys it, so this
    /// class only carries its pointer from one component to the next.
    /// </summary>
    public class fastDeviceSurfaceBufferHandle_t
    {
        public fastDeviceSurfaceBufferHandle_t(IntPtr pointer)
        {
            Pointer = pointer;
        }

        public IntPtr Pointer { get; }
    }
}
