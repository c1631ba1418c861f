/*
 * Provides the tests with three helpers. Pinned runs a callback on a pinned array's address and
 * then unpins it. Import builds a 4 x 4 device import and fills its buffer from a host array, and
 * ToHost copies a buffer into a new packed array without colour conversion. Both Import and ToHost
 * assert success, so a refused copy fails the calling test at once.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace ZenreRio.Tests
{
    /// <summary>
    /// Moves test frames in and out of surface buffers through the wrapper's import and export.
    /// </summary>
    internal static class Frames
    {
        public static bool Pinned(byte[] data, Func<IntPtr, bool> use)
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return use(handle.AddrOfPinnedObject());
            }
            finally
            {
                // The pin is released in finally even if use throws, so the address is valid only
                // inside use.
                handle.Free();
            }
        }

        public static fastImportFromDeviceHandle_t Import(fastSurfaceFormat_t format, byte[] frame, uint width, uint height, out fastDeviceSurfaceBufferHandle_t buffer)
        {
            var import = new fastImportFromDeviceHandle_t(format, 4, 4, out buffer);
            // Pitch is the array length divided by height, so rows are taken as packed: a 6-byte
            // frame 2 rows high gives pitch 3.
            Assert.True(Pinned(frame, p => import.Copy(p, width, (uint)frame.Length / height, height)));
            // The caller must dispose the returned import, which owns the buffer handed out.
            return import;
        }

        public static byte[] ToHost(fastDeviceSurfaceBufferHandle_t buffer, uint width, uint height, uint bytesPerPixel)
        {
            using (var export = new fastExportToHostHandle_t(out _, buffer))
            {
                // Size and pitch both come from width × bytesPerPixel, so there is no padding: 2 x
                // 2 RGB gives 12 bytes at pitch 6.
                var frame = new byte[width * height * bytesPerPixel];
                var parameters = new fastExportParameters_t { convert = fastConvertType_t.FAST_CONVERT_NONE };
                Assert.True(Pinned(frame, p => export.Copy(p, width, width * bytesPerPixel, height, parameters)));
                return frame;
            }
        }
    }
}
