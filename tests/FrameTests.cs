/*
 * Exercises the frame components on tiny grey and RGB frames: device import, host and device
 * export, affine turns and the mux. Each test makes a source buffer with Frames.Import, runs one
 * component on it, and reads the result back with ToHost. Most components are built for at most 4
 * x 4 pixels, and the size checks and refusal tests depend on that limit. The last test disposes
 * every handle twice, then checks that each later call reports failure and zero memory.
 */
using Xunit;
using static ZenreRio.Tests.Frames;

namespace ZenreRio.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// These export parameters leave the byte order unchanged, for tests that compare raw
        /// bytes.
        /// </summary>
        static readonly fastExportParameters_t AsIs = new fastExportParameters_t { convert = fastConvertType_t.FAST_CONVERT_NONE };

        // 3 x 2 grey frame:  1 2 3 / 4 5 6
        static readonly byte[] Grey = { 1, 2, 3, 4, 5, 6 };

        [Fact]
        public void ImportFromDevice_copies_frame_at_its_pitch_and_reports_its_buffer()
        {
            // Each 8-byte row holds two RGB pixels (6 bytes) followed by two padding bytes.
            // Importing at pitch 8 skips the 99s, so the exported frame is the 12 pixel bytes,
            // packed.
            byte[] padded = { 1, 2, 3, 4, 5, 6, 99, 99, 7, 8, 9, 10, 11, 12, 99, 99 };
            using (var import = new fastImportFromDeviceHandle_t(fastSurfaceFormat_t.FAST_RGB8, 4, 4, out var buffer))
            {
                Assert.True(Pinned(padded, p => import.Copy(p, 2, 8, 2)));

                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, ToHost(buffer, 2, 2, 3));
                // The allocation follows the constructor's 4 x 4 maximum at 3 bytes per pixel,
                // which is 48 bytes, not the size of the 2 x 2 frame copied.
                Assert.Equal(4u * 4 * 3, import.AllocatedGpuMemorySize);
            }
        }

        [Fact]
        public void ExportToHost_writes_frame_as_BGR_and_reports_format()
        {
            using (Import(fastSurfaceFormat_t.FAST_RGB8, new byte[] { 1, 2, 3, 4, 5, 6 }, 2, 1, out var buffer))
            using (var export = new fastExportToHostHandle_t(out var format, buffer))
            {
                var frame = new byte[6];
                var bgr = new fastExportParameters_t { convert = fastConvertType_t.FAST_CONVERT_BGR };
                Assert.True(Pinned(frame, p => export.Copy(p, 2, 6, 1, bgr)));

                Assert.Equal(fastSurfaceFormat_t.FAST_RGB8, format);
                // The BGR conversion swaps the first and third byte of each pixel, so (1, 2, 3)
                // becomes (3, 2, 1).
                Assert.Equal(new byte[] { 3, 2, 1, 6, 5, 4 }, frame);
                Assert.Equal(0u, export.AllocatedGpuMemorySize);
            }
        }

        [Fact]
        public void ExportToDevice_writes_frame_at_its_pitch_and_reports_format()
        {
            using (Import(fastSurfaceFormat_t.FAST_I8, Grey, 3, 2, out var buffer))
            using (var export = new fastExportToDeviceHandle_t(out var format, buffer))
            {
                var frame = new byte[10];
                Assert.True(Pinned(frame, p => export.Copy(p, 3, 5, 2, AsIs)));

                Assert.Equal(fastSurfaceFormat_t.FAST_I8, format);
                // At pitch 5, each 3-byte grey row is followed by two bytes that the export leaves
                // at zero.
                Assert.Equal(new byte[] { 1, 2, 3, 0, 0, 4, 5, 6, 0, 0 }, frame);
            }
        }

        /// <summary>
        /// width and height are the size of the turned frame: quarter turns make the 3 x 2 frame 2
        /// x 3. For ROTATION90LEFT the right column, 3 and 6, becomes the top row.
        /// </summary>
        [Theory]
        [InlineData(fastAffineType_t.FAST_FLIP, 3, 2, new byte[] { 4, 5, 6, 1, 2, 3 })]
        [InlineData(fastAffineType_t.FAST_FLOP, 3, 2, new byte[] { 3, 2, 1, 6, 5, 4 })]
        [InlineData(fastAffineType_t.FAST_ROTATION180, 3, 2, new byte[] { 6, 5, 4, 3, 2, 1 })]
        [InlineData(fastAffineType_t.FAST_ROTATION90LEFT, 2, 3, new byte[] { 3, 6, 2, 5, 1, 4 })]
        [InlineData(fastAffineType_t.FAST_ROTATION90RIGHT, 2, 3, new byte[] { 4, 1, 5, 2, 6, 3 })]
        public void Affine_turns_frame(fastAffineType_t type, uint width, uint height, byte[] turned)
        {
            using (Import(fastSurfaceFormat_t.FAST_I8, Grey, 3, 2, out var source))
            using (var affine = new fastAffineHandle_t(type, 4, 4, source, out var output))
            {
                Assert.True(affine.Transform(3, 2));

                Assert.Equal(turned, ToHost(output, width, height, 1));
                // The affine allocates its 4 x 4 one-byte maximum whatever size the frame is.
                Assert.Equal(4u * 4, affine.AllocatedGpuMemorySize);
            }
        }

        [Fact]
        public void Mux_shows_input_0_first_then_the_selected_one()
        {
            using (Import(fastSurfaceFormat_t.FAST_I8, new byte[] { 10 }, 1, 1, out var first))
            using (Import(fastSurfaceFormat_t.FAST_I8, new byte[] { 20 }, 1, 1, out var second))
            using (var mux = new fastMuxHandle_t(new[] { first, second }, out var output))
            {
                // Even before any Select, the output already shows input 0.
                Assert.Equal(new byte[] { 10 }, ToHost(output, 1, 1, 1));

                Assert.True(mux.Select(1));
                Assert.Equal(new byte[] { 20 }, ToHost(output, 1, 1, 1));

                // Index 2 is past the two inputs, so Select fails and the output keeps showing
                // input 1.
                Assert.False(mux.Select(2));
                Assert.Equal(new byte[] { 20 }, ToHost(output, 1, 1, 1));
            }
        }

        [Fact]
        public void Copy_refuses_a_pitch_too_small()
        {
            var frame = new byte[16];
            using (var import = Import(fastSurfaceFormat_t.FAST_RGB8, new byte[6], 2, 1, out var buffer))
            using (var export = new fastExportToHostHandle_t(out _, buffer))
            {
                // Pitch 5 is smaller than the 6 bytes one row of two RGB pixels needs, so both the
                // import and the export refuse.
                Assert.False(Pinned(frame, p => import.Copy(p, 2, 5, 1)));
                Assert.False(Pinned(frame, p => export.Copy(p, 2, 5, 1, AsIs)));
            }
        }

        [Fact]
        public void A_frame_over_the_maximum_is_refused()
        {
            var frame = new byte[8];
            using (var import = Import(fastSurfaceFormat_t.FAST_I8, new byte[] { 1, 2, 3, 4 }, 4, 1, out var source))
            using (var affine = new fastAffineHandle_t(fastAffineType_t.FAST_ROTATION90LEFT, 4, 2, source, out _))
            {
                // Width 5 is wider than the 4 pixels this import was built for.
                Assert.False(Pinned(frame, p => import.Copy(p, 5, 5, 1)));
                Assert.False(affine.Transform(4, 1));
            }
        }

        [Fact]
        public void Every_frame_handle_is_destroyed_once_and_refuses_work_after_Dispose()
        {
            var frame = new byte[8];
            // The import goes last in the dispose loop, after every component that reads its
            // buffer.
            var import = Import(fastSurfaceFormat_t.FAST_I8, new byte[] { 1 }, 1, 1, out var buffer);
            var toHost = new fastExportToHostHandle_t(out _, buffer);
            var toDevice = new fastExportToDeviceHandle_t(out _, buffer);
            var affine = new fastAffineHandle_t(fastAffineType_t.FAST_FLIP, 4, 4, buffer, out _);
            // The mux receives the same buffer as both of its inputs.
            var mux = new fastMuxHandle_t(new[] { buffer, buffer }, out _);
            foreach (var handle in new Handle_t[] { toHost, toDevice, affine, mux, import })
            {
                handle.Dispose();
                // The second Dispose on each handle must do nothing.
                handle.Dispose();
            }

            Assert.False(Pinned(frame, p => import.Copy(p, 1, 1, 1)));
            Assert.False(Pinned(frame, p => toHost.Copy(p, 1, 1, 1, AsIs)));
            Assert.False(Pinned(frame, p => toDevice.Copy(p, 1, 1, 1, AsIs)));
            Assert.False(affine.Transform(1, 1));
            Assert.False(mux.Select(1));
            Assert.Equal(0u, import.AllocatedGpuMemorySize + toHost.AllocatedGpuMemorySize + toDevice.AllocatedGpuMemorySize + affine.AllocatedGpuMemorySize);
        }
    }
}
