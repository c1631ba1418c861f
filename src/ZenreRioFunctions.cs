/*
 * Declares the native interface of zenrerio_sdk32.dll: enums whose numbers cross the native
 * boundary, sequential structs for parameters, and handle classes that each wrap one native object
 * held in the inherited Ptr. Each handle class creates its native object in its constructor and
 * releases it in Dispose. Each call's fastStatus_t becomes a bool, or a zero in the
 * AllocatedGpuMemorySize properties. Stages are chained through device surface buffers. Import
 * stages, affine and mux hand out a new buffer as dstBuffer, and mux, affine and the export stages
 * read an existing one. A buffer must exist before any stage that reads it, because the reading
 * stage takes its Pointer once, in the constructor.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenreRio
{
    /// <summary>
    /// Every native entry point below returns this value. Like all enums here it crosses to native
    /// code as a 32-bit integer, so the explicit numbers, not the names, are what the library sees.
    /// The wrappers test only for FAST_OK, so all 23 failure codes reach the caller as the same
    /// false or zero.
    /// </summary>
    public enum fastStatus_t
    {
        /// <summary>
        /// The only member the wrappers treat as success; any comparison in the handle classes is
        /// against this value alone.
        /// </summary>
        FAST_OK = 0,
        FAST_TRIAL_PERIOD_EXPIRED = 1,  // the trial period has expired;
        FAST_INVALID_DEVICE = 2,     // the device is not valid
        FAST_INCOMPATIBLE_DEVICE = 3,     // the device is not compatible (probably CC is too low);
        FAST_INSUFFICIENT_DEVICE_MEMORY = 4, // there is not enough memory on the device
        FAST_INSUFFICIENT_HOST_MEMORY = 5, // there is not enough memory on the host
        FAST_INVALID_HANDLE = 6,     // the handle passed to the function is not valid
        FAST_INVALID_VALUE = 7,     // the value passed to the function is not valid
        FAST_UNAPPLICABLE_OPERATION = 8,     // the operation is not applicable for the specified object(s)
        FAST_INVALID_SIZE = 9,     // the size of the buffer is not valid
        FAST_UNALIGNED_DATA = 10, // data must be aligned 
        FAST_INVALID_TABLE = 11, // the image is not valid
        FAST_BITSTREAM_CORRUPT = 12,
        FAST_EXECUTION_FAILURE = 13, // the processing failed probably the input data is not valid
        FAST_INTERNAL_ERROR = 14,
        FAST_UNSUPPORTED_SURFACE = 15,
        FAST_IO_ERROR = 16,
        FAST_INVALID_FORMAT = 17,
        FAST_UNSUPPORTED_FORMAT = 18,
        FAST_END_OF_STREAM = 19,
        FAST_MJPEG_THREAD_ERROR = 20,    // Cannot run thread for Mjpeg codec
        FAST_TIMEOUT = 21,
        FAST_MJPEG_OPEN_FILE_ERROR = 22,    // Cannot open file for Mjpeg codec
        FAST_UNKNOWN_ERROR = 23
    }

    /// <summary>
    /// Passed in by import constructors and handed back through out parameters by the export
    /// constructors, so both sides must agree on these numbers.
    /// </summary>
    public enum fastSurfaceFormat_t
    {
        FAST_I8 = 0,    // 8 bit grayscale image [0..255]
        FAST_I10 = 1,    // 10 bit integer grayscale image [0..1023]
        FAST_I12 = 2,    // 12 bit integer grayscale image [0..4095]
        FAST_I14 = 3,    // 14 bit integer grayscale image [0..16383]
        FAST_I16 = 4,    // 16 bit integer grayscale image [0..65535]
        /// <summary>
        /// At three bytes per pixel, a row 1920 pixels wide takes 1920 × 3 = 5760 bytes.
        /// </summary>
        FAST_RGB8 = 5,    // 24 bit interleaved 8 bit channels (8.8.8) RGB image
        FAST_BGR8 = 6,    // 24 bit interleaved 8 bit channels (8.8.8) BGR image
        /// <summary>
        /// Each pixel takes six bytes, so a row 1920 pixels wide takes 1920 × 6 = 11520 bytes.
        /// </summary>
        FAST_RGB12 = 7,    // 48 bit interleaved 12 bit channels (12.12.12) RGB image
        FAST_RGB16 = 8,    // 48 bit interleaved 16 bit channels (16.16.16) RGB image
        /// <summary>
        /// 4:2:2 at 8 bits averages two bytes per pixel, so a row 1920 pixels wide takes 3840
        /// bytes.
        /// </summary>
        FAST_CrCbY8 = 9,    // interleaved 4:2:2 8 bit YCrCb image
        FAST_YCbCr8 = 10    // interleaved 4:2:2 8 bit YCbCr image
    }

    public enum fastDebayerType_t
    {
        FAST_DFPD = 0,    // directional error and directional interpolation
        FAST_HQLI = 1    // high quality linear interpolation
    }

    public enum fastRawFormat_t
    {
        FAST_RAW_XIMEA12 = 0,    // XIMEA 12 bit CR2 packed format
        FAST_RAW_PTG12 = 1     // Point Gray 12 bit PackedRaw format
    }

    /// <summary>
    /// Zero is FAST_BAYER_NONE, so a default-initialised value describes a grayscale image rather
    /// than any mosaic.
    /// </summary>
    public enum fastBayerPattern_t
    {
        FAST_BAYER_NONE = 0,    // Grayscale image
        FAST_BAYER_RGGB = 1,    // Bayer pattern for color cameras
        FAST_BAYER_BGGR = 2,    // Bayer pattern for color cameras
        FAST_BAYER_GBRG = 3,    // Bayer pattern for color cameras
        FAST_BAYER_GRBG = 4     // Bayer pattern for color cameras
    }

    /// <summary>
    /// Zero is JPEG_Y, so a value left at its default means grayscale.
    /// </summary>
    public enum fastJpegFormat_t
    {
        JPEG_Y          = 0,  // we have grayscale image. No chroma subsampling
        JPEG_444        = 1,  //4:4:4
        JPEG_422        = 2,  //4:2:2
        /// <summary>
        /// With 4:2:0 both chroma planes are halved on each axis: a 1920×1080 image has 960×540
        /// chroma planes.
        /// </summary>
        JPEG_420        = 3   //4:2:0
    }

    /// <summary>
    /// A default-initialised value is 0, JPEG_SEQUENTIAL_DCT.
    /// </summary>
    public enum fastJpegMode_t
    {
        JPEG_SEQUENTIAL_DCT = 0,
        JPEG_LOSSLESS       = 1
    }

    /// <summary>
    /// Numbering starts at 1, so default(fastResizeType_t) is 0, which names no member; set such a
    /// value explicitly.
    /// </summary>
    public enum fastResizeType_t
    {
        FAST_LANCZOS = 1 
    }

    /// <summary>
    /// Read through fastExportParameters_t.convert; a new parameters struct carries 0,
    /// FAST_CONVERT_NONE.
    /// </summary>
    public enum fastConvertType_t
    {
        FAST_CONVERT_NONE = 0,
        FAST_CONVERT_BGR = 1 
    }

    /// <summary>
    /// Taken by the four SDI handle constructors. Each layout appears once with BT601 and once with
    /// BT709.
    /// </summary>
    public enum fastSDIFormat_t
    {
        FAST_SDI_YV12_BT601 = 0, 
        FAST_SDI_YV12_BT709 = 1, 
        FAST_SDI_422_8_CbYCr_BT709 = 2, 
        FAST_SDI_422_8_CbYCr_BT601 = 3, 
        FAST_SDI_422_8_CrYCb_BT709 = 4, 
        FAST_SDI_422_8_CrYCb_BT601 = 5
    }

    /// <summary>
    /// Chosen once when a fastAffineHandle_t is built. Transform takes no type, so another
    /// operation needs another handle.
    /// </summary>
    public enum fastAffineType_t
    {
        FAST_FLIP = 0,
        FAST_FLOP = 1,
        FAST_ROTATION180 = 2,
        FAST_ROTATION90LEFT = 3,
        FAST_ROTATION90RIGHT = 4
    }

    /// <summary>
    /// Numbering starts at 1, so a default-initialised value of 0 matches no member.
    /// </summary>
    public enum fastImageFilterType_t
    {
        FAST_GAUSSIAN_SHARPEN = 1,
        FAST_LUT_8_8 = 2,
        FAST_LUT_8_8_C = 3,
        FAST_LUT_8_12 = 4,
        FAST_LUT_8_12_C = 5,
        FAST_LUT_8_16 = 6,
        FAST_LUT_8_16_C = 7,
        FAST_LUT_10_16 = 8,
        FAST_LUT_12_8 = 9,
        FAST_LUT_12_8_C = 10,
        FAST_LUT_12_12 = 11,
        FAST_LUT_12_12_C = 12,
        FAST_LUT_12_16 = 13,
        FAST_LUT_12_16_C = 14,
        FAST_LUT_14_16 = 15,
        FAST_LUT_16_16 = 16,
        FAST_LUT_16_16_C = 17,
        FAST_LUT_16_8 = 18,
        FAST_LUT_16_8_C = 19,
        FAST_TONE_CURVE = 20,
        FAST_MAD = 21,
        FAST_BASE_COLOR_CORRECTION = 22,
        FAST_WHITE_BALANCE = 23,
        FAST_COLUMN_FILTER = 24,
        FAST_COLOR_SATURATION = 25
    }

    /// <summary>
    /// Zero is FAST_TRIAL, so a default-initialised value reads as the trial licence.
    /// </summary>
    public enum fastLicenseType_t
    {
        FAST_TRIAL      = 0,
        FAST_STANDART   = 1,
        FAST_ENTERPRISE = 2
    }

    /// <summary>
    /// Reads a device surface buffer and copies it into host memory. The constructor binds the
    /// source buffer's pointer and hands back its surface format; Copy then only names the host
    /// destination.
    /// </summary>
    public class fastExportToHostHandle_t : Handle_t
    {
        /// <summary>
        /// Writes both the new handle, straight into the inherited Ptr, and the format of srcBuffer
        /// into the caller's out parameter.
        /// </summary>
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastExportToHostCreate(out IntPtr handle, out fastSurfaceFormat_t surfaceFmt, IntPtr srcBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastExportToHostCopy(IntPtr handle, IntPtr h_dst, uint width, uint pitch, uint height, [In, Out, MarshalAs(UnmanagedType.LPStruct)] fastExportParameters_t parameters);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastExportToHostGetAllocatedGpuMemorySize(IntPtr handle, out uint requestedGpuSizeInBytes);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastExportToHostDestroy(IntPtr handle);

        //Constructor
        public fastExportToHostHandle_t(out fastSurfaceFormat_t surfaceFmt, fastDeviceSurfaceBufferHandle_t srcBuffer)
        {
            // Only srcBuffer's pointer at this moment is passed, so the buffer must already have
            // been created by an earlier stage.
            fastExportToHostCreate(out this.Ptr, out surfaceFmt, srcBuffer.Pointer);
        }

        /// <summary>
        /// Each read asks the native handle again; nothing is cached on the managed side.
        /// </summary>
        public uint AllocatedGpuMemorySize
        {
            get
            {
                uint allocatedGpuMemorySize;
                var returnedStatus = fastExportToHostGetAllocatedGpuMemorySize(Ptr, out allocatedGpuMemorySize);
                if (returnedStatus != fastStatus_t.FAST_OK)
                {
                    // Any non-OK status is reported as 0 bytes, so 0 covers both a failed query
                    // and an empty allocation.
                    allocatedGpuMemorySize = 0;
                }
                return allocatedGpuMemorySize;
            }
        }

        /// <summary>
        /// Zeroing Ptr after the native destroy makes a second Dispose skip the call rather than
        /// destroy the same handle twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastExportToHostDestroy(Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// h_dst is raw host memory passed as is. With FAST_RGB8, a 1920×1080 frame at pitch 5760
        /// spans 5760 × 1080 = 6,220,800 bytes.
        /// </summary>
        public bool Copy(IntPtr h_dst, uint width, uint pitch, uint height, fastExportParameters_t parameters)
        {
            // The status code is discarded after this comparison; only FAST_OK yields true.
            var returnedStatus = fastExportToHostCopy(Ptr, h_dst, width, pitch, height, parameters);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }


    /// <summary>
    /// Copies from a device pointer d_src into a buffer this handle creates. The constructor hands
    /// that buffer out as dstBuffer for later stages, sized by maxWidth and maxHeight.
    /// </summary>
    public class fastImportFromDeviceHandle_t : Handle_t
    {
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastImportFromDeviceCreate(out IntPtr handle, fastSurfaceFormat_t surfaceFmt, uint maxWidth, uint maxHeight, out IntPtr dstBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastImportFromDeviceCopy(IntPtr handle, IntPtr d_src, uint width, uint pitch, uint height);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastImportFromDeviceGetAllocatedGpuMemorySize(IntPtr handle, out uint requestedGpuSizeInBytes);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastImportFromDeviceDestroy(IntPtr handle);

        //Constructor
        public fastImportFromDeviceHandle_t(fastSurfaceFormat_t surfaceFmt, uint maxWidth, uint maxHeight, out fastDeviceSurfaceBufferHandle_t dstBuffer)
        {
            // Starts at zero; if the native call does not write it, dstBuffer wraps IntPtr.Zero.
            IntPtr pDstBuffer = IntPtr.Zero;

            fastImportFromDeviceCreate(out Ptr, surfaceFmt, maxWidth, maxHeight, out pDstBuffer);
            // A new wrapper object is built around the native pointer; later stages receive it as
            // their srcBuffer.
            dstBuffer = new fastDeviceSurfaceBufferHandle_t(pDstBuffer);
        }

        public uint AllocatedGpuMemorySize
        {
            get
            {
                uint allocatedGpuMemorySize;
                var returnedStatus = fastImportFromDeviceGetAllocatedGpuMemorySize(Ptr, out allocatedGpuMemorySize);
                if (returnedStatus != fastStatus_t.FAST_OK)
                {
                    allocatedGpuMemorySize = 0;
                }
                return allocatedGpuMemorySize;
            }
        }

        /// <summary>
        /// Same pattern as the other handles: destroy once, then zero Ptr so repeat calls do
        /// nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastImportFromDeviceDestroy(Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Copy names no destination; the only output this wrapper exposes is the dstBuffer handed
        /// out by the constructor.
        /// </summary>
        public bool Copy(IntPtr d_src, uint width, uint pitch, uint height)
        {
            var returnedStatus = fastImportFromDeviceCopy(Ptr, d_src, width, pitch, height);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }

    /// <summary>
    /// Mirrors the host export, but the destination d_dst is a device pointer; the source buffer
    /// and its format are fixed at construction.
    /// </summary>
    public class fastExportToDeviceHandle_t : Handle_t
    {
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastExportToDeviceCreate(out IntPtr handle, out fastSurfaceFormat_t surfaceFmt, IntPtr srcBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastExportToDeviceCopy(IntPtr handle, IntPtr d_dst, uint width, uint pitch, uint height, [In, Out, MarshalAs(UnmanagedType.LPStruct)] fastExportParameters_t parameters);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastExportToDeviceGetAllocatedGpuMemorySize(IntPtr handle, out uint requestedGpuSizeInBytes);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastExportToDeviceDestroy(IntPtr handle);

        //Constructor
        public fastExportToDeviceHandle_t(out fastSurfaceFormat_t surfaceFmt, fastDeviceSurfaceBufferHandle_t srcBuffer)
        {
            // As with the host export, srcBuffer must already exist, because only its current
            // pointer is passed.
            fastExportToDeviceCreate(out this.Ptr, out surfaceFmt, srcBuffer.Pointer);
        }     
      
        public uint AllocatedGpuMemorySize
        {
            get
            {
                uint allocatedGpuMemorySize;
                var returnedStatus = fastExportToDeviceGetAllocatedGpuMemorySize(Ptr, out allocatedGpuMemorySize);
                if (returnedStatus != fastStatus_t.FAST_OK)
                {
                    allocatedGpuMemorySize = 0;
                }
                return allocatedGpuMemorySize;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastExportToDeviceDestroy(Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns true only on FAST_OK; parameters travels to the native call together with the
        /// size arguments.
        /// </summary>
        public bool Copy(IntPtr d_dst, uint width, uint pitch, uint height, fastExportParameters_t parameters)
        {
            var returnedStatus = fastExportToDeviceCopy(Ptr, d_dst, width, pitch, height, parameters);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }


    /// <summary>
    /// Reads one device buffer and writes a new one, which the constructor hands out as dstBuffer.
    /// Which of the fastAffineType_t operations to apply is fixed at construction.
    /// </summary>
    public class fastAffineHandle_t : Handle_t
    {
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastAffineCreate(out IntPtr handle, fastAffineType_t affineType, uint maxWidth, uint maxHeight, IntPtr srcBuffer, out IntPtr dstBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastAffineGetAllocatedGpuMemorySize(IntPtr handle, out uint requestedGpuSizeInBytes);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastAffineTransform(IntPtr handle, uint width, uint height);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastAffineDestroy(IntPtr handle);

        //Constructor
        public fastAffineHandle_t(fastAffineType_t affineType, uint maxWidth, uint maxHeight, fastDeviceSurfaceBufferHandle_t srcBuffer, out fastDeviceSurfaceBufferHandle_t dstBuffer)
        {
            IntPtr pDstBuffer = IntPtr.Zero;

            // Binds source, destination and operation in one call, so later calls need only the
            // frame size.
            fastAffineCreate(out this.Ptr, affineType, maxWidth, maxHeight, srcBuffer.Pointer, out pDstBuffer);
            dstBuffer = new fastDeviceSurfaceBufferHandle_t(pDstBuffer);
        }

        public uint AllocatedGpuMemorySize
        {
            get
            {
                uint allocatedGpuMemorySize;
                var returnedStatus = fastAffineGetAllocatedGpuMemorySize(Ptr, out allocatedGpuMemorySize);
                if (returnedStatus != fastStatus_t.FAST_OK)
                {
                    allocatedGpuMemorySize = 0;
                }
                return allocatedGpuMemorySize;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastAffineDestroy(Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Ptr already fixes both buffers and the operation; only the width and height of the
        /// current frame are passed.
        /// </summary>
        public bool Transform(uint width, uint height)
        {
            var returnedStatus = fastAffineTransform(Ptr, width, height);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }


    /// <summary>
    /// Binds several source device buffers and one output buffer to a native handle. Select later
    /// passes an index to that handle.
    /// </summary>
    public class fastMuxHandle_t : Handle_t
    {
        /// <summary>
        /// SizeParamIndex=2 points at numberOfInputs, the third parameter, as the element count of
        /// srcBuffers.
        /// </summary>
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastMuxCreate(out IntPtr handle, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] IntPtr[] srcBuffers, uint numberOfInputs, out IntPtr dstBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastMuxSelect(IntPtr handle, uint srcBufferIndex);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastMuxDestroy(IntPtr handle);

        //Constructor
        public fastMuxHandle_t(fastDeviceSurfaceBufferHandle_t[] srcBuffer, out fastDeviceSurfaceBufferHandle_t dstBuffer)
        {
            IntPtr pDstBuffer = IntPtr.Zero;

            // Unwraps each buffer handle into a plain IntPtr array, the form the marshaler passes
            // as a C array. A null array throws at srcBuffer.Length and a null element at
            // .Pointer, both before any native call. An empty array sends zero inputs.
            IntPtr[] srcBuf = new IntPtr[srcBuffer.Length];
            for (int i = 0; i < srcBuffer.Length; ++i)
            {
                // Keeps the caller's order, so position i in srcBuffer is position i in what the
                // native side receives.
                srcBuf[i] = srcBuffer[i].Pointer;
            }

            // With three sources, numberOfInputs is 3.
            fastMuxCreate(out this.Ptr, srcBuf, (uint)srcBuf.Length, out pDstBuffer);                  
            dstBuffer = new fastDeviceSurfaceBufferHandle_t(pDstBuffer);
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastMuxDestroy(Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        public bool Select(uint srcBufferIndex)
        {
            // The wrapper does no range check on srcBufferIndex; any non-OK status comes back as
            // false.
            var returnedStatus = fastMuxSelect(Ptr, srcBufferIndex);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }

    /// <summary>
    /// Brings frames in one of the fastSDIFormat_t layouts from host memory into a device buffer
    /// made at construction. It accepts either one packed source or three separate Y, U and V
    /// planes.
    /// </summary>
    public class fastSDIImportFromHostHandle_t : Handle_t
    {
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromHostCreate(out IntPtr handle, fastSDIFormat_t sdiFmt, uint maxWidth, uint maxHeight, out IntPtr dstBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromHostGetAllocatedGpuMemorySize(IntPtr handle, out uint requestedGpuSizeInBytes);

        /// <summary>
        /// Unlike the non-SDI copies, this call takes no pitch argument, only width and height.
        /// </summary>
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromHostCopy(IntPtr handle, IntPtr h_src, uint width, uint height);

        /// <summary>
        /// Each plane carries its own width, pitch and height, so planes can differ in size: for a
        /// 1920×1080 YV12 frame, Y is 1920×1080 and U and V are 960×540.
        /// </summary>
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromHostCopy3(IntPtr handle, [In, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t srcY, [In, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t srcU, [In, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t srcV);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromHostDestroy(IntPtr handle);

        //Constructor
        public fastSDIImportFromHostHandle_t(fastSDIFormat_t sdiFmt, uint maxWidth, uint maxHeight, out fastDeviceSurfaceBufferHandle_t dstBuffer)
        {
            IntPtr pDstBuffer = IntPtr.Zero;

            // maxWidth and maxHeight are fixed here, together with the SDI layout for every later
            // Copy.
            fastSDIImportFromHostCreate(out this.Ptr, sdiFmt, maxWidth, maxHeight, out pDstBuffer);
            dstBuffer = new fastDeviceSurfaceBufferHandle_t(pDstBuffer);
        }

        public uint AllocatedGpuMemorySize
        {
            get
            {
                uint allocatedGpuMemorySize;
                var returnedStatus = fastSDIImportFromHostGetAllocatedGpuMemorySize(Ptr, out allocatedGpuMemorySize);
                if (returnedStatus != fastStatus_t.FAST_OK)
                {
                    allocatedGpuMemorySize = 0;
                }
                return allocatedGpuMemorySize;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastSDIImportFromHostDestroy(this.Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        public bool Copy(IntPtr h_src, uint width, uint height)
        {
            var returnedStatus = fastSDIImportFromHostCopy(Ptr, h_src, width, height);
            return returnedStatus == fastStatus_t.FAST_OK;
        }

        /// <summary>
        /// Chooses the three-plane native entry point; the other overload sends one packed buffer.
        /// </summary>
        public bool Copy(fastChannelDescription_t srcY, fastChannelDescription_t srcU, fastChannelDescription_t srcV)
        {
            var returnedStatus = fastSDIImportFromHostCopy3(Ptr, srcY, srcU, srcV);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }


    /// <summary>
    /// Device-side counterpart of the SDI host import: the source is a device pointer or three
    /// channel descriptions, and the constructor hands out the destination buffer.
    /// </summary>
    public class fastSDIImportFromDeviceHandle_t : Handle_t
    {
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromDeviceCreate(out IntPtr handle, fastSDIFormat_t sdiFmt, uint maxWidth, uint maxHeight, out IntPtr dstBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromDeviceGetAllocatedGpuMemorySize(IntPtr handle, out uint requestedGpuSizeInBytes);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromDeviceCopy(IntPtr handle, IntPtr d_src, uint width, uint height);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromDeviceCopy3(IntPtr handle, [In, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t srcY, [In, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t srcU, [In, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t srcV);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIImportFromDeviceDestroy(IntPtr handle);

        //Constructor
        public fastSDIImportFromDeviceHandle_t(fastSDIFormat_t sdiFmt, uint maxWidth, uint maxHeight, out fastDeviceSurfaceBufferHandle_t dstBuffer)
        {
            IntPtr pDstBuffer = IntPtr.Zero;

            // Sets Ptr and the destination pointer in one call; dstBuffer is wrapped immediately
            // after.
            fastSDIImportFromDeviceCreate(out Ptr, sdiFmt, maxWidth, maxHeight, out pDstBuffer);

            dstBuffer = new fastDeviceSurfaceBufferHandle_t(pDstBuffer);
        }

        public uint AllocatedGpuMemorySize
        {
            get
            {
                uint allocatedGpuMemorySize;
                var returnedStatus = fastSDIImportFromDeviceGetAllocatedGpuMemorySize(Ptr, out allocatedGpuMemorySize);
                if (returnedStatus != fastStatus_t.FAST_OK)
                {
                    allocatedGpuMemorySize = 0;
                }
                return allocatedGpuMemorySize;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastSDIImportFromDeviceDestroy(this.Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        public bool Copy(IntPtr d_src, uint width, uint height)
        {
            // Width and height go in unchanged; there is no pitch argument.
            var returnedStatus = fastSDIImportFromDeviceCopy(Ptr, d_src, width, height);
            return returnedStatus == fastStatus_t.FAST_OK;
        }

        public bool Copy(fastChannelDescription_t srcY, fastChannelDescription_t srcU, fastChannelDescription_t srcV)
        {
            var returnedStatus = fastSDIImportFromDeviceCopy3(Ptr, srcY, srcU, srcV);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }

    /// <summary>
    /// Reads an existing device buffer and writes it out to host memory in an SDI layout. The
    /// constructor takes both the SDI layout and the source buffer and reports the surface format
    /// back through surfaceFmt.
    /// </summary>
    public class fastSDIExportToHostHandle_t : Handle_t
    {
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToHostCreate(out IntPtr handle, fastSDIFormat_t sdiFmt, out fastSurfaceFormat_t surfaceFmt, uint maxWidth, uint maxHeight, IntPtr srcBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToHostGetAllocatedGpuMemorySize(IntPtr handle, out uint requestedGpuSizeInBytes);

        /// <summary>
        /// Here width and height are outputs: the native call reports the frame size instead of the
        /// caller supplying it.
        /// </summary>
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToHostCopy(IntPtr handle, IntPtr h_dst, out uint width, out uint height);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToHostCopy3(IntPtr handle, [In, Out, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t dstY, [In, Out, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t dstU, [In, Out, MarshalAs(UnmanagedType.LPStruct)] fastChannelDescription_t dstV);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToHostDestroy(IntPtr handle);

        //Constructor
        public fastSDIExportToHostHandle_t(fastSDIFormat_t sdiFmt, out fastSurfaceFormat_t surfaceFmt, uint maxWidth, uint maxHeight, fastDeviceSurfaceBufferHandle_t srcBuffer)
        {
            // srcBuffer must already exist; only its current pointer is passed.
            fastSDIExportToHostCreate(out Ptr, sdiFmt, out surfaceFmt, maxWidth, maxHeight, srcBuffer.Pointer);
        }

        public uint AllocatedGpuMemorySize
        {
            get
            {
                uint allocatedGpuMemorySize;
                var returnedStatus = fastSDIExportToHostGetAllocatedGpuMemorySize(Ptr, out allocatedGpuMemorySize);
                if (returnedStatus != fastStatus_t.FAST_OK)
                {
                    allocatedGpuMemorySize = 0;
                }
                return allocatedGpuMemorySize;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastSDIExportToHostDestroy(Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// width and height are filled from the native call; their values are only meaningful when
        /// the method returns true.
        /// </summary>
        public bool Copy(IntPtr h_dst, out uint width, out uint height)
        {
            var returnedStatus = fastSDIExportToHostCopy(Ptr, h_dst, out width, out height);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
        /// <summary>
        /// The descriptions go to the library by value: it writes each plane through the data
        /// array at that description's pitch, but changes to the description fields themselves do
        /// not reach the caller.
        /// </summary>
        public bool Copy(ref fastChannelDescription_t dstY, ref fastChannelDescription_t dstU, ref fastChannelDescription_t dstV)
        {
            var returnedStatus = fastSDIExportToHostCopy3(Ptr, dstY, dstU, dstV);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }

    /// <summary>
    /// Device-side counterpart of the SDI host export. It has one Copy overload, with no
    /// three-plane form.
    /// </summary>
    public class fastSDIExportToDeviceHandle_t : Handle_t
    {
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToDeviceCreate(out IntPtr handle, fastSDIFormat_t sdiFmt, out fastSurfaceFormat_t surfaceFmt, uint maxWidth, uint maxHeight, IntPtr srcBuffer);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToDeviceGetAllocatedGpuMemorySize(IntPtr handle, out uint requestedGpuSizeInBytes);

        /// <summary>
        /// As with the host export, width and height come back from the native call.
        /// </summary>
        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToDeviceCopy(IntPtr handle, IntPtr d_dst, out uint width, out uint height);

        [DllImport("zenrerio_sdk32.dll")]
        protected static extern fastStatus_t fastSDIExportToDeviceDestroy(IntPtr handle);

        //Constructor
        public fastSDIExportToDeviceHandle_t(fastSDIFormat_t sdiFmt, out fastSurfaceFormat_t surfaceFmt, uint maxWidth, uint maxHeight, fastDeviceSurfaceBufferHandle_t srcBuffer)
        {
            fastSDIExportToDeviceCreate(out Ptr, sdiFmt, out surfaceFmt, maxWidth, maxHeight, srcBuffer.Pointer);
        }

        public uint AllocatedGpuMemorySize
        {
            get
            {
                uint allocatedGpuMemorySize;
                var returnedStatus = fastSDIExportToDeviceGetAllocatedGpuMemorySize(Ptr, out allocatedGpuMemorySize);
                if (returnedStatus != fastStatus_t.FAST_OK)
                {
                    allocatedGpuMemorySize = 0;
                }
                return allocatedGpuMemorySize;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Ptr != IntPtr.Zero)
            {
                fastSDIExportToDeviceDestroy(Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns true only on FAST_OK; the reported width and height follow the same rule.
        /// </summary>
        public bool Copy(IntPtr d_dst, out uint width, out uint height)
        {
            var returnedStatus = fastSDIExportToDeviceCopy(Ptr, d_dst, out width, out height);
            return returnedStatus == fastStatus_t.FAST_OK;
        }
    }

    /// <summary>
    /// Sequential layout gives the data pointer its own size, as the native struct does: in a
    /// 32-bit process loading zenrerio_sdk32.dll width, pitch and height sit at 4, 8 and 12, and in
    /// a 64-bit process at 8, 12 and 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct fastChannelDescription_t
    {
        [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]
        public Byte[] data;
        [MarshalAs(UnmanagedType.U4)]
        public UInt32 width;
        [MarshalAs(UnmanagedType.U4)]
        public UInt32 pitch;
        [MarshalAs(UnmanagedType.U4)]
        public UInt32 height;
    }

    /// <summary>
    /// With no StructLayout attribute a C# struct is still laid out sequentially, so field order
    /// sets the native layout.
    /// </summary>
    public struct fastDeviceProperty
    {
        /// <summary>
        /// Embeds a fixed 256-character buffer inline. Under the default ANSI setting that is 256
        /// bytes, and a longer name is cut to 255 characters plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string name;
        [MarshalAs(UnmanagedType.I4)]
        public int major;
        [MarshalAs(UnmanagedType.I4)]
        public int minor;
        [MarshalAs(UnmanagedType.I4)]
        public int integrated;
        [MarshalAs(UnmanagedType.I4)]
        public int isMultiGpuBoard;
        [MarshalAs(UnmanagedType.I4)]
        public int pciDeviceID;
        /// <summary>
        /// After the 256-byte name and five 4-byte ints the offset is 276, so natural alignment
        /// places this 8-byte field at 280, making the struct 288 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I8)]
        public Int64 totalMem;
    }

    /// <summary>
    /// A single 4-byte signed integer, so the struct is 4 bytes long.
    /// </summary>
    public struct fastColumnFilter_t
    {
        [MarshalAs(UnmanagedType.I4)]
        public int columnOffset;
    }

    /// <summary>
    /// A default instance has convert equal to 0, FAST_CONVERT_NONE.
    /// </summary>
    public struct fastExportParameters_t
    {
        public fastConvertType_t convert;
    };

    /// <summary>
    /// Marshaled as an 8-byte double.
    /// </summary>
    public struct fastGaussianFilter_t
    {
        [MarshalAs(UnmanagedType.R8)]
        public double sigma;
    }
}
