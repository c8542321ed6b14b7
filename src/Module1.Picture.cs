/*
 * Reads and writes binary PPM images and builds gray-level gradients from them over raw memory at
 * fixed byte offsets. Loading a folder finds its PPM files, sorts their paths, and fills a counted
 * picture array; each load copies the input raster into the output raster and into per-channel
 * float intensities. Gradients average those intensities into gray levels and store finite
 * differences in 1-based row-major matrices. Video frames sit 548 bytes apart, and matrices are
 * 12-byte records, so every stride here must match those sizes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

unsafe internal partial class Module1
{
    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint fread(void* _DstBuf, uint _ElementSize, uint _Count, _iobuf* _File);

    /// <summary>
    /// Mode strings and path pieces are built once as static C strings and passed straight to fopen
    /// and the string helpers.
    /// </summary>
    internal static sbyte* readBinary = CString("rb");
    internal static sbyte* writeBinary = CString("wb");
    internal static sbyte* ppmFiles = CString("/*.ppm");
    internal static sbyte* ppmExtension = CString(".ppm");
    internal static sbyte* pathSeparator = CString("/");

    // A C string literal: the text in memory that lives as long as the process.
    internal static sbyte* CString(string text) {
        sbyte* result = (sbyte*)NewArray((uint)text.Length + 1U);
        for (int i = 0; i < text.Length; i = i + 1) {
            result[i] = (sbyte)text[i];
        }
        result[text.Length] = 0;
        return result;
    }

    /// <summary>
    /// Lays out a matrix as data pointer at offset 0, rows at 4 and columns at 8, storing rows*cols
    /// doubles of 8 bytes each.
    /// </summary>
    internal static Matrix* MatrixInit(Matrix* c, int rows, int cols) {
        *(double**)c = (double*)NewArray((uint)(rows * cols) * 8U);
        *(int*)((byte*)c + 4) = rows;
        *(int*)((byte*)c + 8) = cols;
        // Zeroing lets gradient matrices start from 0.0 everywhere.
        memset(*(void**)c, 0, (uint)(rows * cols) * 8U);
        return c;
    }

    /// <summary>
    /// Indices are 1-based and row-major. For a 3x4 matrix, (2,3) maps to (2-1)*4 + (3-1) = element
    /// 6; row 0 or column 5 throws instead.
    /// </summary>
    internal static double* MatrixElement(Matrix* c, int row, int col) {
        if (row < 1 || row > *(int*)((byte*)c + 4) || col < 1 || col > *(int*)((byte*)c + 8)) {
            throw new SEHException("Index out of bounds: (" + row + ", " + col + ")");
        }
        return *(double**)c + (row - 1) * *(int*)((byte*)c + 8) + (col - 1);
    }

    internal static double MatrixGet(Matrix* c, int row, int col) {
        return *MatrixElement(c, row, col);
    }

    internal static void MatrixSet(Matrix* c, int row, int col, double value) {
        *MatrixElement(c, row, col) = value;
    }

    internal static void MatrixDestroy(Matrix* c) {
        delete(*(void**)c);
        *(int*)c = 0;
    }

    internal static Picture* NewPictures(int count) {
        // Four extra bytes in front hold the count, so PictureArrayDeletingDestroy can find it
        // from the array pointer alone.
        byte* block = (byte*)NewArray((uint)count * 548U + 4U);
        *(int*)block = count;
        Picture* pictures = (Picture*)(block + 4);
        for (int i = 0; i < count; i = i + 1) {
            PictureInit((Picture*)((byte*)pictures + i * 548));
        }
        return pictures;
    }

    /// <summary>
    /// Flag 2 treats c as an array from NewPictures: it steps back to the count prefix and destroys
    /// the elements from last to first. Flag 1 then frees the whole block, prefix included.
    /// </summary>
    internal static void* PictureArrayDeletingDestroy(Picture* c, uint flags) {
        void* block = (void*)c;
        if ((flags & 2U) != 0U) {
            block = (void*)((int*)c - 1);
            for (int i = *(int*)block - 1; i >= 0; i = i - 1) {
                PictureDestroy((Picture*)((byte*)c + i * 548));
            }
        } else {
            PictureDestroy(c);
        }
        if ((flags & 1U) != 0U) {
            delete(block);
        }
        return block;
    }

    internal static pixelType* PictureInputPixel(Picture* c, int x, int y) {
        // The input raster is at offset 4 with its width at 12; each pixel is 3 bytes, so (x, y)
        // is at byte (y*width + x)*3.
        return (pixelType*)(*(byte**)((byte*)c + 4) + (y * *(int*)((byte*)c + 12) + x) * 3);
    }

    internal static pixelType* PictureOutputPixel(Picture* c, int x, int y) {
        // The output raster is at offset 0, and its width at 20 sets the row stride.
        return (pixelType*)(*(byte**)c + (y * *(int*)((byte*)c + 20) + x) * 3);
    }

    internal static void PictureSetOutputSize(Picture* c, int width, int height) {
        delete(*(void**)c);
        *(pixelType**)c = (pixelType*)NewArray((uint)(width * height) * 3U);
        *(int*)((byte*)c + 20) = width;
        *(int*)((byte*)c + 24) = height;
    }

    // After the input pixels are written: the output starts as the input, and the intensities follow it.
    internal static void PictureUpdate(Picture* c) {
        // Input width at 12 times height at 16 gives the pixel count; the memcpy assumes the
        // output buffer holds at least that many pixels.
        int count = *(int*)((byte*)c + 12) * *(int*)((byte*)c + 16);
        byte* pixels = *(byte**)((byte*)c + 4);
        // The intensity buffer at offset 544 holds one float per channel, so count*3 floats.
        float* intensities = *(float**)((byte*)c + 544);
        memcpy(*(void**)c, (void*)pixels, (uint)count * 3U);
        for (int i = 0; i < count * 3; i = i + 1) {
            intensities[i] = pixels[i];
        }
    }

    internal static double PictureGray(Picture* c, int x, int y) {
        float* intensity = *(float**)((byte*)c + 544) + (y * *(int*)((byte*)c + 12) + x) * 3;
        // The gray level is the plain mean of the three channels: (30, 60, 90) gives 60.
        return (intensity[0] + intensity[1] + intensity[2]) / 3.0;
    }

    /// <summary>
    /// Reads one decimal header field. Non-digits are skipped, and a '#' also skips the rest of its
    /// line. Returns 0 if the file ends before any digit.
    /// </summary>
    internal static int PpmNumber(_iobuf* file) {
        byte ch = 0;
        int number = 0;
        while (fread((void*)&ch, 1U, 1U, file) == 1U && (ch < '0' || ch > '9')) {
            if (ch == '#') {
                while (fread((void*)&ch, 1U, 1U, file) == 1U && ch != '\n') {
                }
            }
        }
        // The loop also consumes the single byte after the last digit. After maxValue, that byte
        // is the separator before the raster.
        while (ch >= '0' && ch <= '9') {
            number = number * 10 + (ch - '0');
            if (fread((void*)&ch, 1U, 1U, file) != 1U) {
                break;
            }
        }
        return number;
    }

    internal static void PictureLoad(Picture* c, sbyte* fileName) {
        _iobuf* file = fopen(fileName, readBinary);
        if (file == null) {
            throw new SEHException("File not found: " + new string(fileName));
        }
        ushort magic = 0;
        // The two magic bytes are read as a little-endian ushort, so 0x3650 matches the "P6" that
        // PictureSave writes.
        fread((void*)&magic, 2U, 1U, file);
        int width = PpmNumber(file);
        int height = PpmNumber(file);
        int maxValue = PpmNumber(file);
        if (magic != 0x3650 || maxValue != 255 || width <= 0 || height <= 0) {
            fclose(file);
            throw new SEHException("Not a binary PPM with samples up to 255: " + new string(fileName));
        }
        // The input buffer must be sized for width*height pixels before the raster is read into
        // it.
        PictureResize(c, width, height);
        fread(*(void**)((byte*)c + 4), 3U, (uint)(width * height), file);
        fclose(file);
        PictureSetName(c, fileName);
        // PictureUpdate runs last, so output and intensities reflect the pixels just read.
        PictureUpdate(c);
    }

    internal static void PictureSave(Picture* c, sbyte* fileName) {
        _iobuf* file = fopen(fileName, writeBinary);
        if (file == null) {
            throw new SEHException("Cannot write file: " + new string(fileName));
        }
        // The header takes its size from the output fields at 20 and 24, not from the input size.
        byte[] header = System.Text.Encoding.ASCII.GetBytes("P6\n" + *(int*)((byte*)c + 20) + " " + *(int*)((byte*)c + 24) + "\n255\n");
        fixed (byte* text = header) {
            fwrite((void*)text, 1U, (uint)header.Length, file);
        }
        fwrite(*(void**)c, 3U, (uint)(*(int*)((byte*)c + 20) * *(int*)((byte*)c + 24)), file);
        fclose(file);
    }

    // The PPM files of a folder, in name order, loaded into a new array of pictures.
    internal static Picture* LoadFrames(sbyte* folder, int* count) {
        std.vector_string names;
        std.basic_string_char path;
        _WIN32_FIND_DATAA data;
        StringVectorInit(&names);
        StringInit(&path, folder);
        void* find = FindFirstFileA(StringCStr(StringAppend(&path, ppmFiles)), &data);
        StringDestroy(&path);
        if (find == (void*)-1) {
            StringVectorDestroy(&names);
            throw new SEHException("Folder not found or without PPM frames: " + new string(folder));
        }
        do {
            StringInit(&path, folder);
            // Offset 44 in WIN32_FIND_DATAA is cFileName, the bare file name, so each entry
            // becomes folder/name.
            StringAppend(StringAppend(&path, pathSeparator), (sbyte*)((byte*)&data + 44));
            StringVectorPushBack(&names, &path);
            StringDestroy(&path);
        } while (FindNextFileA(find, &data) != 0);
        *count = (int)StringVectorSize(&names);
        // Insertion sort of indices keeps the names vector as is. Names b, a, c give order [1, 0,
        // 2]. Comparison is by string order, so "10.ppm" comes before "2.ppm".
        int* order = (int*)NewArray((uint)*count * 4U);
        for (int i = 0; i < *count; i = i + 1) {
            int j = i;
            while (j > 0 && StringCompare(StringVectorAt(&names, (uint)order[j - 1]), StringVectorAt(&names, (uint)i)) > 0) {
                order[j] = order[j - 1];
                j = j - 1;
            }
            order[j] = i;
        }
        Picture* frames = NewPictures(*count);
        // The finally frees the order array and the names even when a PictureLoad throws.
        try {
            for (int i = 0; i < *count; i = i + 1) {
                PictureLoad((Picture*)((byte*)frames + i * 548), StringCStr(StringVectorAt(&names, (uint)order[i])));
            }
        } finally {
            delete((void*)order);
            StringVectorDestroy(&names);
        }
        return frames;
    }

    /// <summary>
    /// The frame count becomes the video's time. Its width and height at offsets 0 and 4 come from
    /// the first frame.
    /// </summary>
    internal static void VideoLoad(Video* c, sbyte* folder) {
        int time;
        Picture* frames = LoadFrames(folder, &time);
        VideoSetFrames(c, frames, time);
        *(int*)c = PictureWidth(frames);
        *(int*)((byte*)c + 4) = PictureHeight(frames);
        VideoSetName(c, folder);
    }

    internal static void PictureListLoad(PictureList* c, sbyte* folder) {
        int length;
        Picture* pictures = LoadFrames(folder, &length);
        PictureListSetPictures(c, pictures, length);
        // Starting both minima at int.MaxValue lets the first picture set them.
        PictureListSetMinWidth(c, int.MaxValue);
        PictureListSetMinHeight(c, int.MaxValue);
        for (int i = 0; i < length; i = i + 1) {
            Picture* picture = (Picture*)((byte*)pictures + i * 548);
            PictureListSetMinWidth(c, Math.Min(PictureListMinWidth(c), PictureWidth(picture)));
            PictureListSetMinHeight(c, Math.Min(PictureListMinHeight(c), PictureHeight(picture)));
            PictureListSetMaxWidth(c, Math.Max(PictureListMaxWidth(c), PictureWidth(picture)));
            PictureListSetMaxHeight(c, Math.Max(PictureListMaxHeight(c), PictureHeight(picture)));
        }
        PictureListSetName(c, folder);
    }

    internal static void VideoSave(Video* c, sbyte* folder) {
        // Twelve bytes hold any int in base 10 with sign and terminator, for names 0.ppm, 1.ppm,
        // and so on.
        sbyte* number = stackalloc sbyte[12];
        std.basic_string_char path;
        for (int t = 0; t < VideoTime(c); t = t + 1) {
            StringInit(&path, folder);
            StringAppend(StringAppend(StringAppend(&path, pathSeparator), itoa(t, number, 10)), ppmExtension);
            try {
                // Frames are read from the array pointer at video offset 528 with a 548-byte
                // stride.
                PictureSave((Picture*)(*(byte**)((byte*)c + 528) + t * 548), StringCStr(&path));
            } finally {
                StringDestroy(&path);
            }
        }
    }

    /// <summary>
    /// Both matrices are height by width, rows by columns. A null dt tells GradientFill to skip the
    /// time difference.
    /// </summary>
    internal static gradient2D* Gradient2DInit(gradient2D* c, Picture* picture) {
        *(Matrix**)c = MatrixInit((Matrix*)@new(12U), PictureHeight(picture), PictureWidth(picture));
        *(Matrix**)((byte*)c + 4) = MatrixInit((Matrix*)@new(12U), PictureHeight(picture), PictureWidth(picture));
        GradientFill(*(Matrix**)c, *(Matrix**)((byte*)c + 4), null, picture, picture, picture);
        return c;
    }

    internal static void Gradient2DDestroy(gradient2D* c) {
        MatrixDeletingDestroy(*(Matrix**)c, 1U);
        MatrixDeletingDestroy(*(Matrix**)((byte*)c + 4), 1U);
    }

    internal static gradient3D* Gradient3DInit(gradient3D* c, Video* video) {
        int time = VideoTime(video);
        byte* frames = *(byte**)((byte*)video + 528);
        // Each of the three slots points to an array of time matrix records, initialized in place
        // rather than allocated one by one.
        for (int k = 0; k < 3; k = k + 1) {
            ((byte**)c)[k] = (byte*)NewArray((uint)time * 12U);
            for (int t = 0; t < time; t = t + 1) {
                MatrixInit((Matrix*)(((byte**)c)[k] + t * 12), VideoHeight(video), VideoWidth(video));
            }
        }
        for (int t = 0; t < time; t = t + 1) {
            // Clamping makes dt a forward difference of frames t0 and t0+1, and a backward one at
            // the last frame. With time 5, t=4 gives t0=3, so dt = frame 4 - frame 3. With time 1,
            // both frames are frame 0, so dt is zero.
            int t0 = Math.Max(Math.Min(t, time - 2), 0);
            GradientFill((Matrix*)(((byte**)c)[0] + t * 12), (Matrix*)(((byte**)c)[1] + t * 12), (Matrix*)(((byte**)c)[2] + t * 12),
                (Picture*)(frames + t * 548), (Picture*)(frames + t0 * 548), (Picture*)(frames + Math.Min(t0 + 1, time - 1) * 548));
        }
        return c;
    }

    /// <summary>
    /// The matrices live inside the arrays, so they are destroyed in place and only the arrays are
    /// freed. time must equal the count used at init.
    /// </summary>
    internal static void Gradient3DDestroy(gradient3D* c, int time) {
        for (int k = 0; k < 3; k = k + 1) {
            for (int t = 0; t < time; t = t + 1) {
                MatrixDestroy((Matrix*)(((byte**)c)[k] + t * 12));
            }
            delete((void*)((byte**)c)[k]);
        }
    }

    // The difference to the next pixel (to the one before at the last), from the gray levels; dt from two frames.
    internal static void GradientFill(Matrix* dx, Matrix* dy, Matrix* dt, Picture* picture, Picture* before, Picture* after) {
        int width = PictureWidth(picture);
        int height = PictureHeight(picture);
        for (int y = 0; y < height; y = y + 1) {
            // Clamping mirrors the time case: with width 4, x=3 gives x0=2, so dx = gray(3) -
            // gray(2). With width 1, both sides are pixel 0, so dx is 0.
            int y0 = Math.Max(Math.Min(y, height - 2), 0);
            for (int x = 0; x < width; x = x + 1) {
                int x0 = Math.Max(Math.Min(x, width - 2), 0);
                // Matrix coordinates are 1-based, hence y+1 and x+1, with rows as y and columns as
                // x.
                MatrixSet(dx, y + 1, x + 1, PictureGray(picture, Math.Min(x0 + 1, width - 1), y) - PictureGray(picture, x0, y));
                MatrixSet(dy, y + 1, x + 1, PictureGray(picture, x, Math.Min(y0 + 1, height - 1)) - PictureGray(picture, x, y0));
                if (dt != null) {
                    MatrixSet(dt, y + 1, x + 1, PictureGray(after, x, y) - PictureGray(before, x, y));
                }
            }
        }
    }
}
