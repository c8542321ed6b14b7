/*
 * A command-line program that narrows a PPM picture, or a folder of video frames, by a given
 * number of columns. Seam removal (methods 0 and 1) cuts one connected seam per RemoveSeam call: a
 * two-label graph-cut swap marks every pixel left or right of the seam, and the frame is copied
 * without it. Shift-map (method 2) runs a multi-label expansion, coarse to fine, that chooses for
 * each output pixel which input pixel of its row it shows. Both feed their cost callbacks a
 * RetargetCosts record built from the current video, rebuilt after every seam. Failures surface as
 * SEHException and end the run with status 1.
 */
using System;
using System.Runtime.InteropServices;

// The costs of a retargeting step, handed to the cost functions as their extra data.
// +0 video, +4 gradient2D (picture), +8 gradient3D (video), +12 width, +16 height, +20 frames,
// +24 columns, +28 base shift of each output site (shift-map at a finer level) or null, +32 output width, +36 method, +40 is a video.
[StructLayout(LayoutKind.Sequential, Size = 44)] internal struct RetargetCosts { }

unsafe internal partial class Module1
{
    internal const double INFINITE_COST = 1e12;

    /// <summary>
    /// Builds a C-style argument vector whose first entry is the program name, so the user's five
    /// arguments arrive as argv[1] to argv[5] and argc is 6 when all are given.
    /// </summary>
    internal static int Main(string[] args) {
        sbyte** argv = (sbyte**)NewArray((uint)(args.Length + 1) * 4U);
        argv[0] = CString("retarget");
        for (int i = 0; i < args.Length; i = i + 1) {
            argv[i + 1] = CString(args[i]);
        }
        return main(args.Length + 1, argv);
    }

    /// <summary>
    /// Method and column count go through atof and are truncated, so "1.9" selects method 1 and
    /// "10.5" removes 10 columns. Any other argument count keeps the invalid defaults, and the
    /// usage is printed.
    /// </summary>
    internal static int main(int argc, sbyte** argv) {
        string command = argc == 6 ? new string(argv[1]) : "";
        int method = argc == 6 ? (int)atof(argv[4]) : -1;
        int columns = argc == 6 ? (int)atof(argv[5]) : -1;
        if ((command != "image" && command != "video") || method < 0 || method > 2 || columns < 0) {
            Console.Error.WriteLine("usage: retarget image <input.ppm> <output.ppm> <method> <columns>");
            Console.Error.WriteLine("       retarget video <input folder> <output folder> <method> <columns>");
            Console.Error.WriteLine("method 0: seam removal, backward energy; 1: seam removal, forward energy; 2: shift-map");
            return 1;
        }
        bool isVideo = command == "video";
        Video video;
        VideoInit(&video);
        try {
            if (isVideo) {
                VideoLoad(&video, argv[2]);
            } else {
                // A picture goes through the same code as a one-frame video. The video's width and
                // height at +0 and +4 are copied from the loaded picture, since the rest of the
                // code reads the size from the video.
                VideoSetFrames(&video, NewPictures(1), 1);
                PictureLoad(VideoFrame(&video, 0), argv[2]);
                *(int*)&video = PictureWidth(VideoFrame(&video, 0));
                *(int*)((byte*)&video + 4) = PictureHeight(VideoFrame(&video, 0));
            }
            // At least two columns must remain, so a width of 100 allows up to 98. The data costs
            // of both methods pin the first and last columns in place.
            if (columns > VideoWidth(&video) - 2) {
                throw new SEHException("Can't remove " + columns + " columns from a width of " + VideoWidth(&video));
            }
            if (method == 2) {
                ShiftMap(&video, columns, isVideo);
            } else {
                // Each seam is a full optimisation on the current video, one column narrower than
                // for the seam before.
                for (int i = 0; i < columns; i = i + 1) {
                    RemoveSeam(&video, method, isVideo);
                }
            }
            if (isVideo) {
                VideoSave(&video, argv[3]);
            } else {
                PictureSave(VideoFrame(&video, 0), argv[3]);
            }
        } catch (SEHException e) {
            Console.Error.WriteLine(e.Message);
            return 1;
        } finally {
            // The video is destroyed on every path, also after a caught exception, before status 1
            // is returned.
            VideoDestroy(&video);
        }
        return 0;
    }

    /// <summary>
    /// Frames are a packed array of 548-byte Pictures whose start address is held at +528 of the
    /// video.
    /// </summary>
    internal static Picture* VideoFrame(Video* c, int t) {
        return (Picture*)(*(byte**)((byte*)c + 528) + t * 548);
    }

    /// <summary>
    /// Everything starts zeroed, so the base-shift pointer at +28 is null unless ShiftLabels sets
    /// it. A video gets a 3D gradient over all frames, a picture a 2D gradient of frame 0. Seam
    /// removal passes columns 0, so its output width equals the input width.
    /// </summary>
    internal static RetargetCosts* RetargetCostsInit(RetargetCosts* c, Video* video, int columns, int method, bool isVideo) {
        memset((void*)c, 0, 44U);
        *(Video**)c = video;
        if (isVideo) {
            *(gradient3D**)((byte*)c + 8) = Gradient3DInit((gradient3D*)@new(12U), video);
        } else {
            *(gradient2D**)((byte*)c + 4) = Gradient2DInit((gradient2D*)@new(8U), VideoFrame(video, 0));
        }
        *(int*)((byte*)c + 12) = VideoWidth(video);
        *(int*)((byte*)c + 16) = VideoHeight(video);
        *(int*)((byte*)c + 20) = VideoTime(video);
        *(int*)((byte*)c + 24) = columns;
        *(int*)((byte*)c + 32) = VideoWidth(video) - columns;
        *(int*)((byte*)c + 36) = method;
        *(int*)((byte*)c + 40) = isVideo ? 1 : 0;
        return c;
    }

    /// <summary>
    /// Frees the gradient that RetargetCostsInit chose, selected by the same video flag at +40; the
    /// 3D one also needs the frame count.
    /// </summary>
    internal static void RetargetCostsDestroy(RetargetCosts* c) {
        if (*(int*)((byte*)c + 40) != 0) {
            Gradient3DDestroy(*(gradient3D**)((byte*)c + 8), *(int*)((byte*)c + 20));
            delete(*(void**)((byte*)c + 8));
        } else {
            Gradient2DDestroy(*(gradient2D**)((byte*)c + 4));
            delete(*(void**)((byte*)c + 4));
        }
    }

    // The colour and gradient difference of two pixels of the input that a removal makes neighbours.
    internal static double PixelDifference(RetargetCosts* c, int x1, int y1, int t1, int x2, int y2, int t2) {
        Video* video = *(Video**)c;
        double difference = Color_Diff(PictureInputPixel(VideoFrame(video, t1), x1, y1), PictureInputPixel(VideoFrame(video, t2), x2, y2), 0.0);
        // Video uses the 3D gradient, which can compare pixels of different frames; the 2D
        // gradient takes no frame and ignores t1 and t2.
        if (*(int*)((byte*)c + 40) != 0) {
            return difference + Gradient_Diff_3D(*(gradient3D**)((byte*)c + 8), x1, y1, t1, x2, y2, t2);
        }
        return difference + Gradient_Diff_2D(*(gradient2D**)((byte*)c + 4), x1, y1, x2, y2);
    }

    // The cost of removing pixel (x, y) of frame t: its gradient (backward energy) or what its removal joins (forward energy),
    // where the first pixel of a row stands in for the pixel beyond the border.
    internal static double SeamRemovalCost(RetargetCosts* c, int x, int y, int t) {
        // Forward energy (method 1) prices the pair that becomes adjacent, x - 1 and x + 1. Only
        // the pair of x and its right neighbour calls this, so x is at most width - 2 and x + 1
        // stays inside the row.
        if (*(int*)((byte*)c + 36) == 1) {
            return PixelDifference(c, Math.Max(x - 1, 0), y, t, x + 1, y, t);
        }
        // Backward energy reads the gradient one row and one column further on. For a picture it
        // adds the absolute values of the two matrices held at +0 and +4 of the gradient2D.
        if (*(int*)((byte*)c + 40) != 0) {
            return GradientContrast(*(gradient3D**)((byte*)c + 8), *(int*)((byte*)c + 20), x + 1, y + 1, t);
        }
        gradient2D* gradient = *(gradient2D**)((byte*)c + 4);
        return fabs(MatrixGet(*(Matrix**)gradient, y + 1, x + 1)) + fabs(MatrixGet(*(Matrix**)((byte*)gradient + 4), y + 1, x + 1));
    }

    // Label 0 is left of the seam, 1 right of it; the seam takes the last pixel left of it in each row.
    // Rows are 0s then 1s, and the diagonal pairs keep the seam connected from row to row and frame to frame.
    internal static double SeamCost(int site1, int site2, int label1, int label2, void* data) {
        // Sites are numbered (t * height + y) * width + x: with width 10 and height 5, site 57 is
        // x 7, y 0, t 1.
        RetargetCosts* c = (RetargetCosts*)data;
        int width = *(int*)((byte*)c + 12);
        int height = *(int*)((byte*)c + 16);
        int x1 = site1 % width;
        int x2 = site2 % width;
        int y1 = site1 / width % height;
        int y2 = site2 / width % height;
        int t1 = site1 / (width * height);
        int t2 = site2 / (width * height);
        if (label1 == label2) {
            return 0.0;
        }
        // A pair in one row of one frame has site2 directly to the right. 0 then 1 puts the seam
        // at x1 and costs its removal; 1 then 0 would break the row's order.
        if (y1 == y2 && t1 == t2) {
            return label1 == 0 ? SeamRemovalCost(c, x1, y1, t1) : INFINITE_COST;
        }
        // Site1 labelled 0 says the seam is at x1 or further right. If site2 at x1 - 1 is labelled
        // 1, the next row's seam is at x1 - 2 or before, a jump of two columns, which costs
        // INFINITE_COST. The same labels towards x1 + 1 cost nothing, and with the labels reversed
        // the cases swap.
        if (x2 != x1) {
            return (x2 < x1) == (label1 == 0) ? INFINITE_COST : 0.0;
        }
        // A pair in the same column of another row or frame exists only in the forward-energy
        // graphs. At x1 = 0 no pixel on the left can be joined, so it costs nothing.
        if (x1 == 0) {
            return 0.0;
        }
        // The seam moves one column between the two rows, so x1 - 1 of one row comes to face x1 of
        // the other; label1 gives the direction of the move and so which row holds which.
        return label1 == 0 ? PixelDifference(c, x1 - 1, y1, t1, x1, y2, t2) : PixelDifference(c, x1, y1, t1, x1 - 1, y2, t2);
    }

    internal static void RemoveSeam(Video* video, int method, bool isVideo) {
        int width = VideoWidth(video);
        int height = VideoHeight(video);
        int time = VideoTime(video);
        int sites = width * height * time;
        RetargetCosts costs;
        // Columns 0 keeps the output width at the full width, and method picks backward or forward
        // energy in SeamRemovalCost.
        RetargetCostsInit(&costs, video, 0, method, isVideo);
        GCoptimization* optimization;
        if (isVideo) {
            // The forward-energy graphs add the vertical pair, and for video the temporal pair, to
            // the horizontal and diagonal ones, which SeamCost then prices.
            optimization = method == 0 ? (GCoptimization*)Seam3DGraphInit((GCoptimization3DSeamGraph*)@new(64U), width, height, time) : (GCoptimization*)FwdEnSeam3DGraphInit((GCoptimizationFwdEn3DSeamGraph*)@new(64U), width, height, time);
        } else {
            optimization = method == 0 ? (GCoptimization*)Seam2DGraphInit((GCoptimization2DSeamGraph*)@new(64U), width, height) : (GCoptimization*)FwdEnSeam2DGraphInit((GCoptimizationFwdEn2DSeamGraph*)@new(64U), width, height);
        }
        // Two doubles a site. Label 0 is forbidden in the last column and label 1 in the first, so
        // every row holds both labels and its seam lies inside it.
        double* dataCosts = (double*)NewArray((uint)sites * 16U);
        for (int s = 0; s < sites; s = s + 1) {
            dataCosts[s * 2] = s % width == width - 1 ? INFINITE_COST : 0.0;
            dataCosts[s * 2 + 1] = s % width == 0 ? INFINITE_COST : 0.0;
        }
        SetDataCostArray(optimization, dataCosts);
        // The smooth functor keeps the address of costs, which lives in this stack frame, so the
        // optimiser is run, read and destroyed within this call.
        SetSmoothCostFunctionExtra(optimization, &SeamCost, (void*)&costs);
        RunSwap(optimization, 2);
        Picture* frames = NewPictures(time);
        for (int t = 0; t < time; t = t + 1) {
            Picture* frame = (Picture*)((byte*)frames + t * 548);
            PictureResize(frame, width - 1, height);
            for (int y = 0; y < height; y = y + 1) {
                int removed = -1;
                // removed ends at the last 0 in the row, capped at width - 2: labels 0 0 0 1 1
                // give removed 2.
                while (removed < width - 2 && GCoptimizationWhatLabel(optimization, (t * height + y) * width + removed + 1) == 0) {
                    removed = removed + 1;
                }
                // Pixels are 3 bytes. The part before the seam is copied as is and the rest moves
                // left by one. With width 5 and removed 2, pixels 0 and 1 stay and pixels 3 and 4
                // land at 2 and 3.
                memcpy((void*)PictureInputPixel(frame, 0, y), (void*)PictureInputPixel(VideoFrame(video, t), 0, y), (uint)removed * 3U);
                memcpy((void*)PictureInputPixel(frame, removed, y), (void*)PictureInputPixel(VideoFrame(video, t), removed + 1, y), (uint)(width - 1 - removed) * 3U);
            }
            PictureUpdate(frame);
        }
        // The new frames replace the old ones and the width field drops by one, so the next call
        // sees the narrower video.
        VideoSetFrames(video, frames, time);
        *(int*)video = width - 1;
        RetargetCostsDestroy(&costs);
        GCoptimizationDestroy(optimization);
        delete((void*)optimization);
        delete((void*)dataCosts);
    }

    /// <summary>
    /// Without base shifts the label is the shift. With them, labels 0, 1 and 2 mean the base minus
    /// one, the base and the base plus one, so a base of 6 gives 5, 6 or 7.
    /// </summary>
    internal static int Shift(RetargetCosts* c, int site, int label) {
        int* baseShifts = *(int**)((byte*)c + 28);
        return baseShifts == null ? label : baseShifts[site] + label - 1;
    }

    // Output pixel (x, y) shows input pixel (x + shift, y); the first and last columns stay where they are.
    internal static double ShiftData(int site, int label, void* data) {
        RetargetCosts* c = (RetargetCosts*)data;
        int shift = Shift(c, site, label);
        int x = site % *(int*)((byte*)c + 32);
        int columns = *(int*)((byte*)c + 24);
        // Shifts run from 0 to columns. The first output column must show input column 0 and the
        // last must use the full shift, so with width 100 and 10 columns, output x 89 shows input
        // x 99.
        if (shift < 0 || shift > columns || (x == 0 && shift != 0) || (x == *(int*)((byte*)c + 32) - 1 && shift != columns)) {
            return INFINITE_COST;
        }
        return 0.0;
    }

    // Neighbours with other shifts: what the second shows against what the first one's shift would show there.
    // A shift may not fall from left to right, so the content stays in order.
    internal static double ShiftSmooth(int site1, int site2, int label1, int label2, void* data) {
        RetargetCosts* c = (RetargetCosts*)data;
        int shift1 = Shift(c, site1, label1);
        int shift2 = Shift(c, site2, label2);
        int width = *(int*)((byte*)c + 32);
        int height = *(int*)((byte*)c + 16);
        int x1 = site1 % width;
        int x2 = site2 % width;
        int y1 = site1 / width % height;
        int y2 = site2 / width % height;
        int t1 = site1 / (width * height);
        int t2 = site2 / (width * height);
        // Equal shifts keep the two pixels showing input neighbours, so the pair costs nothing.
        if (shift1 == shift2) {
            return 0.0;
        }
        // Only a horizontal pair shares row and frame, with site2 on the right. At x 10 with shift
        // 4, site1 shows 14; a shift of 3 at x 11 would show 14 again.
        if (y1 == y2 && t1 == t2 && shift2 < shift1) {
            return INFINITE_COST;
        }
        // A shift reaching outside the input gets a fixed 10000 instead of a pixel comparison,
        // well below INFINITE_COST.
        if (Math.Min(shift1, shift2) < 0 || x2 + Math.Max(shift1, shift2) >= *(int*)((byte*)c + 12)) {
            return 10000.0;
        }
        Picture* frame = VideoFrame(*(Video**)c, t2);
        double difference = Color_Diff(PictureInputPixel(frame, x2 + shift2, y2), PictureInputPixel(frame, x2 + shift1, y2), 0.0);
        if (*(int*)((byte*)c + 40) != 0) {
            return difference + Gradient_Diff_3D(*(gradient3D**)((byte*)c + 8), x2 + shift2, y2, t2, x2 + shift1, y2, t2);
        }
        // The 2D gradient term takes both positions one further on in each axis, together with
        // both shifts.
        return difference + GradientDiff(*(gradient2D**)((byte*)c + 4), x1 + 1, y1 + 1, x2 + 1, y2 + 1, shift1, shift2);
    }

    // The shift of each output site, coarse to fine: a half-size solution gives each site a base shift,
    // and the finer level chooses one less, the same or one more.
    internal static int* ShiftLabels(Video* video, int columns, bool isVideo) {
        int width = VideoWidth(video);
        int height = VideoHeight(video);
        int time = VideoTime(video);
        int outWidth = width - columns;
        int sites = outWidth * height * time;
        int* baseShifts = null;
        // Coarser levels stop once fewer than 2 columns are to go or the height or output width
        // would fall below 8. That level chooses among all columns + 1 shifts.
        if (columns >= 2 && height >= 8 && outWidth >= 8) {
            Video coarse;
            VideoInit(&coarse);
            VideoSetFrames(&coarse, NewPictures(time), time);
            *(int*)&coarse = width / 2;
            *(int*)((byte*)&coarse + 4) = height / 2;
            // Each coarse pixel is the truncated mean of a 2 x 2 block for each of the three
            // channels; an odd width or height leaves out the last column or row.
            for (int t = 0; t < time; t = t + 1) {
                PictureResize(VideoFrame(&coarse, t), width / 2, height / 2);
                for (int y = 0; y < height / 2; y = y + 1) {
                    for (int x = 0; x < width / 2; x = x + 1) {
                        for (int k = 0; k < 3; k = k + 1) {
                            ((byte*)PictureInputPixel(VideoFrame(&coarse, t), x, y))[k] = (byte)((((byte*)PictureInputPixel(VideoFrame(video, t), x * 2, y * 2))[k] + ((byte*)PictureInputPixel(VideoFrame(video, t), x * 2 + 1, y * 2))[k]
                                + ((byte*)PictureInputPixel(VideoFrame(video, t), x * 2, y * 2 + 1))[k] + ((byte*)PictureInputPixel(VideoFrame(video, t), x * 2 + 1, y * 2 + 1))[k]) / 4);
                        }
                    }
                }
                PictureUpdate(VideoFrame(&coarse, t));
            }
            // Width 101 with 11 columns gives a coarse level of width 50 removing 5, with an
            // output width of 45, about half of 90.
            int coarseColumns = columns / 2;
            int* coarseShifts = ShiftLabels(&coarse, coarseColumns, isVideo);
            baseShifts = (int*)NewArray((uint)sites * 4U);
            int* target = stackalloc int[] { outWidth, height, time };
            int* previous = stackalloc int[] { width / 2 - coarseColumns, height / 2, time };
            // Each output site takes twice the shift of the coarse site it maps to, so the finer
            // level only corrects it by one either way.
            for (int p = 0; p < sites; p = p + 1) {
                int index = isVideo ? Downsampling3DIndex(p, (videoSize*)target, (videoSize*)previous, 2.0) : DownsamplingIndex(p, (imageSize*)target, (imageSize*)previous, 2.0);
                baseShifts[p] = coarseShifts[index] * 2;
            }
            delete((void*)coarseShifts);
            VideoDestroy(&coarse);
        }
        RetargetCosts costs;
        RetargetCostsInit(&costs, video, columns, 2, isVideo);
        *(int**)((byte*)&costs + 28) = baseShifts;
        // Three labels around the base shift, or every shift from 0 to columns at the coarsest
        // level.
        int num_labels = baseShifts == null ? columns + 1 : 3;
        GCoptimization* optimization = isVideo ? (GCoptimization*)Grid3DGraphInit((GCoptimization3DGridGraph*)@new(196U), outWidth, height, time, num_labels) : (GCoptimization*)GridGraphInit((GCoptimizationGridGraph*)@new(148U), outWidth, height, num_labels);
        SetDataCostFunctionExtra(optimization, &ShiftData, (void*)&costs);
        SetSmoothCostFunctionExtra(optimization, &ShiftSmooth, (void*)&costs);
        RunExpansion(optimization, 4);
        int* shifts = (int*)NewArray((uint)sites * 4U);
        // Labels become shifts while baseShifts is still allocated, since Shift reads it through
        // costs.
        for (int p = 0; p < sites; p = p + 1) {
            shifts[p] = Shift(&costs, p, GCoptimizationWhatLabel(optimization, p));
        }
        delete((void*)baseShifts);
        RetargetCostsDestroy(&costs);
        GCoptimizationDestroy(optimization);
        delete((void*)optimization);
        return shifts;
    }

    /// <summary>
    /// Each output pixel (x, y) of frame t copies the 3 bytes of input pixel (x + shift, y) of the
    /// same frame, the shift coming from site (t * height + y) * outWidth + x.
    /// </summary>
    internal static void ShiftMap(Video* video, int columns, bool isVideo) {
        int* shifts = ShiftLabels(video, columns, isVideo);
        int outWidth = VideoWidth(video) - columns;
        int height = VideoHeight(video);
        for (int t = 0; t < VideoTime(video); t = t + 1) {
            Picture* frame = VideoFrame(video, t);
            PictureSetOutputSize(frame, outWidth, height);
            for (int y = 0; y < height; y = y + 1) {
                for (int x = 0; x < outWidth; x = x + 1) {
                    memcpy((void*)PictureOutputPixel(frame, x, y), (void*)PictureInputPixel(frame, x + shifts[(t * height + y) * outWidth + x], y), 3U);
                }
            }
        }
        delete((void*)shifts);
    }
}
