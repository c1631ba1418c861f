/*
 * Holds four per-channel float values and a Bayer pattern for native interop, using sequential
 * layout in declared field order.
 */
using System.Runtime.InteropServices;

namespace ZenreRio {
  public struct fastWhiteBalance_t {
    [MarshalAs(UnmanagedType.R4)]
    public float R;
    /// <summary>
    /// Separate G1 and G2 match the two green sites of a 2x2 Bayer cell.
    /// </summary>
    [MarshalAs(UnmanagedType.R4)]
    public float G1;
    [MarshalAs(UnmanagedType.R4)]
    public float G2;
    [MarshalAs(UnmanagedType.R4)]
    public float B;
    public fastBayerPattern_t bayerPattern;
  };
}
