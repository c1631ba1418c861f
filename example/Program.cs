/*
 * Chains four SDK components so that each one's output buffer is the next one's input. The import
 * fills frame, the affine writes turned, the mux passes one of the two on as picked, and the
 * export copies picked into the pinned bgr array.
 */
using System;
using System.Runtime.InteropServices;
using ZenreRio;

// Imports a 3 x 2 RGB frame from "device" memory, turns it a quarter to the left, picks the turned
// frame through a mux, and exports it to host memory as BGR.
class Program
{
    static void Main()
    {
        byte[] rgb = { 255, 0, 0,   0, 255, 0,   0, 0, 255,
                       10, 20, 30,  40, 50, 60,  70, 80, 90 };
        // Both arrays stay pinned until after the using blocks have disposed every handle, so the
        // addresses given to Copy stay valid throughout.
        var source = GCHandle.Alloc(rgb, GCHandleType.Pinned);
        var bgr = new byte[rgb.Length];
        var output = GCHandle.Alloc(bgr, GCHandleType.Pinned);

        using (var import = new fastImportFromDeviceHandle_t(fastSurfaceFormat_t.FAST_RGB8, 3, 3, out var frame))
        using (var affine = new fastAffineHandle_t(fastAffineType_t.FAST_ROTATION90LEFT, 3, 3, frame, out var turned))
        using (var mux = new fastMuxHandle_t(new[] { frame, turned }, out var picked))
        using (var export = new fastExportToHostHandle_t(out var format, picked))
        {
            var parameters = new fastExportParameters_t { convert = fastConvertType_t.FAST_CONVERT_BGR };
            // The && chain runs the steps in pipeline order and stops at the first refusal, which
            // leaves done false. The import takes 3 pixels at pitch 9 (3 × 3 bytes) over 2 rows;
            // the turned frame is 2 wide and 3 tall, so the export uses pitch 6.
            bool done = import.Copy(source.AddrOfPinnedObject(), 3, 9, 2)
                && affine.Transform(3, 2)
                && mux.Select(1)
                && export.Copy(output.AddrOfPinnedObject(), 2, 6, 3, parameters);
            Console.WriteLine(done ? $"{format} frame turned left, as BGR (2 x 3):" : "the SDK refused a step");
            for (int row = 0; done && row < 3; row++)
            {
                for (int pixel = 0; pixel < 2; pixel++)
                {
                    // The offset row*6 + pixel*3 walks the packed 2 x 3 output. Row 0, pixel 0 is
                    // the blue source pixel, which prints as (255, 0, 0) in BGR.
                    Console.Write($"  ({bgr[row * 6 + pixel * 3]}, {bgr[row * 6 + pixel * 3 + 1]}, {bgr[row * 6 + pixel * 3 + 2]})");
                }
                Console.WriteLine();
            }
        }
        source.Free();
        output.Free();
    }
}
