/*
 * Checks the SDI import and export components against the studio-range values of pure red, in
 * packed and three-plane layouts, from host and from device memory. An import is judged by
 * exporting its buffer as RGB through ToHost and comparing within a tolerance. An export is judged
 * by its exact bytes after a red RGB frame has been imported with Frames.Import. One test sends a
 * two-colour frame out and back through YV12, and the last one checks double Dispose and the
 * refusals that follow it.
 */
using Xunit;
using static ZenreRio.Tests.Frames;

namespace ZenreRio.Tests
{
    public class SdiTests
    {
        // Pure red in studio range is Y 81, Cb 90, Cr 240 in BT.601 and Y 63, Cb 102, Cr 240 in BT.709.
        static readonly byte[] RedRgb = { 255, 0, 0 };

        /// <summary>
        /// Tiles the pixel by taking index modulo pixel length, so Repeat({255, 0, 0}, 2) gives
        /// 255, 0, 0, 255, 0, 0.
        /// </summary>
        static byte[] Repeat(byte[] pixel, int count)
        {
            var frame = new byte[pixel.Length * count];
            for (int i = 0; i < frame.Length; i++)
            {
                frame[i] = pixel[i % pixel.Length];
            }
            return frame;
        }

        /// <summary>
        /// The lengths must match exactly, but each byte only needs to fall within ±tolerance,
        /// because the YCbCr conversions round.
        /// </summary>
        static void AssertNear(byte[] expected, byte[] actual, int tolerance)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.InRange(actual[i], expected[i] - tolerance, expected[i] + tolerance);
            }
        }

        /// <summary>
        /// data holds height rows spaced pitch bytes apart, and the first width bytes of each row
        /// are samples.
        /// </summary>
        static fastChannelDescription_t Plane(byte[] data, uint width, uint pitch, uint height)
        {
            return new fastChannelDescription_t { data = data, width = width, pitch = pitch, height = height };
        }

        [Fact]
        public void SDIImportFromHost_brings_in_a_packed_422_frame()
        {
            // This is one 4:2:2 pair in Cb Y Cr Y order: two pixels share one Cb and one Cr, so 4
            // bytes make a 2 x 1 frame.
            byte[] cbYCr = { 102, 63, 240, 63 };
            using (var import = new fastSDIImportFromHostHandle_t(fastSDIFormat_t.FAST_SDI_422_8_CbYCr_BT709, 4, 4, out var buffer))
            {
                Assert.True(Pinned(cbYCr, p => import.Copy(p, 2, 1)));

                AssertNear(Repeat(RedRgb, 2), ToHost(buffer, 2, 1, 3), 2);
                Assert.Equal(4u * 4 * 3, import.AllocatedGpuMemorySize);
            }
        }

        [Fact]
        public void SDIImportFromHost_brings_in_YV12_as_three_planes_at_their_pitches()
        {
            // Y rows are 4 bytes apart with two samples each, and the trailing zeros are padding
            // that the pitch skips. Each chroma plane is 1 x 1 at pitch 2, giving one sample for
            // the whole 2 x 2 block.
            byte[] y = { 81, 81, 0, 0, 81, 81, 0, 0 };
            using (var import = new fastSDIImportFromHostHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT601, 4, 4, out var buffer))
            {
                Assert.True(import.Copy(Plane(y, 2, 4, 2), Plane(new byte[] { 90, 0 }, 1, 2, 1), Plane(new byte[] { 240, 0 }, 1, 2, 1)));

                AssertNear(Repeat(RedRgb, 4), ToHost(buffer, 2, 2, 3), 2);
            }
        }

        [Fact]
        public void SDIImportFromDevice_brings_in_a_packed_YV12_frame()
        {
            // Four Y bytes for the 2 x 2 frame come first, followed by Cr 240 and then Cb 102.
            byte[] yv12 = { 63, 63, 63, 63, 240, 102 };
            using (var import = new fastSDIImportFromDeviceHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT709, 4, 4, out var buffer))
            {
                Assert.True(Pinned(yv12, p => import.Copy(p, 2, 2)));

                AssertNear(Repeat(RedRgb, 4), ToHost(buffer, 2, 2, 3), 2);
                Assert.Equal(4u * 4 * 3, import.AllocatedGpuMemorySize);
            }
        }

        [Fact]
        public void SDIImportFromDevice_brings_in_422_as_three_planes()
        {
            using (var import = new fastSDIImportFromDeviceHandle_t(fastSDIFormat_t.FAST_SDI_422_8_CrYCb_BT601, 4, 4, out var buffer))
            {
                // 4:2:2 halves chroma only along a row, so for a 2 x 2 frame each chroma plane is
                // 1 wide and 2 tall.
                Assert.True(import.Copy(Plane(new byte[] { 81, 81, 81, 81 }, 2, 2, 2), Plane(new byte[] { 90, 90 }, 1, 1, 2), Plane(new byte[] { 240, 240 }, 1, 1, 2)));

                AssertNear(Repeat(RedRgb, 4), ToHost(buffer, 2, 2, 3), 2);
            }
        }

        [Fact]
        public void SDIImport_refuses_an_odd_width()
        {
            using (var import = new fastSDIImportFromHostHandle_t(fastSDIFormat_t.FAST_SDI_422_8_CbYCr_BT601, 4, 4, out _))
            {
                // A width of 3 cannot be split into 4:2:2 pixel pairs, so the copy is refused.
                Assert.False(Pinned(new byte[8], p => import.Copy(p, 3, 1)));
            }
        }

        [Fact]
        public void SDIExportToHost_sends_out_a_packed_422_frame_and_its_size()
        {
            var sdi = new byte[4];
            using (Frames.Import(fastSurfaceFormat_t.FAST_RGB8, Repeat(RedRgb, 2), 2, 1, out var buffer))
            using (var export = new fastSDIExportToHostHandle_t(fastSDIFormat_t.FAST_SDI_422_8_CbYCr_BT601, out var format, 4, 4, buffer))
            {
                uint width = 0, height = 0;
                Assert.True(Pinned(sdi, p => export.Copy(p, out width, out height)));

                // format reports the surface format of the source buffer, not the SDI format.
                Assert.Equal(fastSurfaceFormat_t.FAST_RGB8, format);
                // This is BT.601 red in Cb Y Cr Y order. The frame size comes back through the out
                // parameters.
                Assert.Equal(new byte[] { 90, 81, 240, 81 }, sdi);
                Assert.Equal(new uint[] { 2, 1 }, new[] { width, height });
            }
        }

        [Fact]
        public void SDIExportToHost_sends_out_YV12_as_three_planes()
        {
            // The Y plane has pitch 3, so the third byte of each 2-sample row stays zero.
            var y = Plane(new byte[6], 2, 3, 2);
            var u = Plane(new byte[1], 1, 1, 1);
            var v = Plane(new byte[1], 1, 1, 1);
            using (Frames.Import(fastSurfaceFormat_t.FAST_RGB8, Repeat(RedRgb, 4), 2, 2, out var buffer))
            using (var export = new fastSDIExportToHostHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT709, out _, 4, 4, buffer))
            {
                Assert.True(export.Copy(ref y, ref u, ref v));

                Assert.Equal(new byte[] { 63, 63, 0, 63, 63, 0 }, y.data);
                Assert.Equal(new byte[] { 102, 240 }, new[] { u.data[0], v.data[0] });
            }
        }

        [Fact]
        public void SDIExportToDevice_sends_out_a_packed_YV12_frame_and_its_size()
        {
            var sdi = new byte[6];
            using (Frames.Import(fastSurfaceFormat_t.FAST_RGB8, Repeat(RedRgb, 4), 2, 2, out var buffer))
            using (var export = new fastSDIExportToDeviceHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT601, out _, 4, 4, buffer))
            {
                uint width = 0, height = 0;
                Assert.True(Pinned(sdi, p => export.Copy(p, out width, out height)));

                // The Y bytes are followed by Cr 240 and then Cb 90, the same order the YV12
                // import above reads.
                Assert.Equal(new byte[] { 81, 81, 81, 81, 240, 90 }, sdi);
                Assert.Equal(new uint[] { 2, 2 }, new[] { width, height });
            }
        }

        [Fact]
        public void A_frame_sent_out_as_SDI_and_brought_back_keeps_its_colours()
        {
            // two 2 x 2 blocks, each of one colour, so that no chroma is shared between colours
            byte[] rgb = { 200, 100, 50,  200, 100, 50,  20, 180, 240,  20, 180, 240,
                           200, 100, 50,  200, 100, 50,  20, 180, 240,  20, 180, 240 };
            var sdi = new byte[12];
            uint width = 0, height = 0;
            using (Frames.Import(fastSurfaceFormat_t.FAST_RGB8, rgb, 4, 2, out var source))
            using (var export = new fastSDIExportToDeviceHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT709, out _, 4, 4, source))
            using (var import = new fastSDIImportFromDeviceHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT709, 4, 4, out var back))
            {
                // The import reads the same pinned bytes the export wrote, using the width and
                // height the export reported. If the export fails, && skips the import.
                Assert.True(Pinned(sdi, p => export.Copy(p, out width, out height) && import.Copy(p, width, height)));

                // The wider tolerance allows for rounding in both the outward and the return
                // conversion.
                AssertNear(rgb, ToHost(back, 4, 2, 3), 3);
            }
        }

        [Fact]
        public void Every_SDI_handle_is_destroyed_once_and_refuses_work_after_Dispose()
        {
            var frame = new byte[16];
            var plane = Plane(new byte[4], 2, 2, 2);
            var rgb = Frames.Import(fastSurfaceFormat_t.FAST_RGB8, Repeat(RedRgb, 4), 2, 2, out var buffer);
            var fromHost = new fastSDIImportFromHostHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT601, 4, 4, out _);
            var fromDevice = new fastSDIImportFromDeviceHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT601, 4, 4, out _);
            var toHost = new fastSDIExportToHostHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT601, out _, 4, 4, buffer);
            var toDevice = new fastSDIExportToDeviceHandle_t(fastSDIFormat_t.FAST_SDI_YV12_BT601, out _, 4, 4, buffer);
            // The RGB import goes last, after the exports that read its buffer.
            foreach (var handle in new Handle_t[] { fromHost, fromDevice, toHost, toDevice, rgb })
            {
                handle.Dispose();
                handle.Dispose();
            }

            // || tries the second handle only when the first returns false, so the assert passes
            // only if both handles refuse.
            Assert.False(Pinned(frame, p => fromHost.Copy(p, 2, 2) || fromDevice.Copy(p, 2, 2)));
            Assert.False(fromHost.Copy(plane, plane, plane) || fromDevice.Copy(plane, plane, plane));
            Assert.False(Pinned(frame, p => toHost.Copy(p, out _, out _) || toDevice.Copy(p, out _, out _)));
            Assert.False(toHost.Copy(ref plane, ref plane, ref plane));
            Assert.Equal(0u, fromHost.AllocatedGpuMemorySize + fromDevice.AllocatedGpuMemorySize + toHost.AllocatedGpuMemorySize + toDevice.AllocatedGpuMemorySize);
        }
    }
}
