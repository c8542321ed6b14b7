/*
 * A multi-label graph-cut optimiser over grid or general site graphs. Each GCoptimization holds a
 * labeling, a v-table with a ready check, a neighbour lookup and an offset table, and the data and
 * smooth cost functors installed by the Set methods; GCoptimizationDestroy frees those functors
 * through their stored deleters. Expansion and swap iterations walk the labels and call
 * GCoptimizationMove. That method builds a two-state Energy over the sites taking part, solves it,
 * writes the labels back, and undoes the move if the total energy rose. Neighbour lookups list
 * each pair once, from its lower-numbered site, into buffers sized by the largest count kept at
 * +16.
 */
using System;
using System.Runtime.InteropServices;

unsafe internal partial class Module1
{
    // GCoptimization: +0 v-table, +4 labels, +8 sites, +12 labeling, +16 most forward neighbours of a site,
    // +20 data cost of the functor at +36, +24 random label order, +28 smooth cost of the functor at +32,
    // +40 swap data set-up, +44 data functor deleter, +48 smooth functor deleter, +52/+56/+60 width, height, depth.
    // A v-table: readyToOptimise, neighbour lookup, forward neighbour offsets (count, then dx, dy, dt triples).
    internal static void** gridGraphVtable = GCoptimizationVtable((void*)(delegate*<GCoptimizationGridGraph*, bool>)&GridGraphReady, (void*)(delegate*<GCoptimization*, int, int*, double*, int>)&GridGraphNeighbours, 1, 0, 0, 0, 1, 0);
    /// <summary>
    /// Same neighbours as the plain grid but with weight 1 always; the depth counts the grids.
    /// </summary>
    internal static void** multiGridGraphVtable = GCoptimizationVtable((void*)(delegate*<GCoptimizationMultiGridGraph*, bool>)&MultiGridGraphReady, (void*)(delegate*<GCoptimization*, int, int*, double*, int>)&GridNeighbours, 1, 0, 0, 0, 1, 0);
    internal static void** grid3DGraphVtable = GCoptimizationVtable((void*)(delegate*<GCoptimization3DGridGraph*, bool>)&Grid3DGraphReady, (void*)(delegate*<GCoptimization*, int, int*, double*, int>)&Grid3DGraphNeighbours, 1, 0, 0, 0, 1, 0, 0, 0, 1);
    /// <summary>
    /// Seam grids list the pixel to the right and both lower diagonals, and in 3D also the left and
    /// right pixels of the next frame. The forward-energy variants add the pixel below, and in 3D
    /// also the same pixel in the next frame. Every offset yields a higher site number.
    /// </summary>
    internal static void** seam2DGraphVtable = GCoptimizationVtable((void*)(delegate*<GCoptimization2DSeamGraph*, bool>)&Seam2DGraphReady, (void*)(delegate*<GCoptimization*, int, int*, double*, int>)&GridNeighbours, 1, 0, 0, -1, 1, 0, 1, 1, 0);
    internal static void** fwdEnSeam2DGraphVtable = GCoptimizationVtable((void*)(delegate*<GCoptimizationFwdEn2DSeamGraph*, bool>)&FwdEnSeam2DGraphReady, (void*)(delegate*<GCoptimization*, int, int*, double*, int>)&GridNeighbours, 1, 0, 0, -1, 1, 0, 1, 1, 0, 0, 1, 0);
    internal static void** seam3DGraphVtable = GCoptimizationVtable((void*)(delegate*<GCoptimization3DSeamGraph*, bool>)&Seam3DGraphReady, (void*)(delegate*<GCoptimization*, int, int*, double*, int>)&GridNeighbours, 1, 0, 0, -1, 1, 0, 1, 1, 0, -1, 0, 1, 1, 0, 1);
    internal static void** fwdEnSeam3DGraphVtable = GCoptimizationVtable((void*)(delegate*<GCoptimizationFwdEn3DSeamGraph*, bool>)&FwdEnSeam3DGraphReady, (void*)(delegate*<GCoptimization*, int, int*, double*, int>)&GridNeighbours, 1, 0, 0, -1, 1, 0, 1, 1, 0, -1, 0, 1, 1, 0, 1, 0, 1, 0, 0, 0, 1);
    /// <summary>
    /// Without offsets the general graph's neighbour count at +16 starts at 0 and grows as pairs
    /// are added.
    /// </summary>
    internal static void** generalGraphVtable = GCoptimizationVtable((void*)(delegate*<GCoptimizationGeneralGraph*, bool>)&GeneralGraphReady, (void*)(delegate*<GCoptimization*, int, int*, double*, int>)&GeneralGraphNeighbours);

    /// <summary>
    /// Three slots: the two functions, then an int table whose first entry counts the (dx, dy, dt)
    /// triples, so the nine seam-graph offsets give 3.
    /// </summary>
    internal static void** GCoptimizationVtable(void* readyToOptimise, void* giveNeighbours, params int[] offsets) {
        void** vtable = (void**)NewArray(12U);
        int* table = (int*)NewArray((uint)(offsets.Length + 1) * 4U);
        table[0] = offsets.Length / 3;
        for (int i = 0; i < offsets.Length; i = i + 1) {
            table[i + 1] = offsets[i];
        }
        vtable[0] = readyToOptimise;
        vtable[1] = giveNeighbours;
        vtable[2] = (void*)table;
        return vtable;
    }

    /// <summary>
    /// The labeling is zero-filled, so every site starts on label 0, and the first memset clears
    /// the functor slots and the random-order flag. The largest neighbour count starts as the
    /// offset count. The random generator is seeded from the clock, so shuffled label orders differ
    /// between runs.
    /// </summary>
    internal static GCoptimization* GCoptimizationInit(GCoptimization* c, void** vtable, int width, int height, int depth, int num_labels) {
        memset((void*)c, 0, 64U);
        *(void***)c = vtable;
        *(int*)((byte*)c + 4) = num_labels;
        *(int*)((byte*)c + 8) = width * height * depth;
        *(int**)((byte*)c + 12) = (int*)NewArray((uint)(width * height * depth) * 4U);
        memset(*(void**)((byte*)c + 12), 0, (uint)(width * height * depth) * 4U);
        *(int*)((byte*)c + 16) = *(int*)vtable[2];
        *(int*)((byte*)c + 52) = width;
        *(int*)((byte*)c + 56) = height;
        *(int*)((byte*)c + 60) = depth;
        srand((uint)GetTime(null));
        return c;
    }

    /// <summary>
    /// Frees the labeling and, for each cost that was set, hands its functor to the deleter stored
    /// with it; the caller deletes the object itself.
    /// </summary>
    internal static void GCoptimizationDestroy(GCoptimization* c) {
        delete(*(void**)((byte*)c + 12));
        if (*(int*)((byte*)c + 36) != 0) {
            ((delegate*<void*, void>)*(void**)((byte*)c + 44))(*(void**)((byte*)c + 36));
        }
        if (*(int*)((byte*)c + 32) != 0) {
            ((delegate*<void*, void>)*(void**)((byte*)c + 48))(*(void**)((byte*)c + 32));
        }
    }

    /// <summary>
    /// Clearing +144 gives every pair weight 1 until pair weights are switched on.
    /// </summary>
    internal static GCoptimizationGridGraph* GridGraphInit(GCoptimizationGridGraph* c, int width, int height, int num_labels) {
        GCoptimizationInit((GCoptimization*)c, gridGraphVtable, width, height, 1, num_labels);
        *(int*)((byte*)c + 144) = 0;
        return c;
    }

    internal static GCoptimizationMultiGridGraph* MultiGridGraphInit(GCoptimizationMultiGridGraph* c, int width, int height, int num_grids, int num_labels) {
        GCoptimizationInit((GCoptimization*)c, multiGridGraphVtable, width, height, num_grids, num_labels);
        return c;
    }

    internal static GCoptimization3DGridGraph* Grid3DGraphInit(GCoptimization3DGridGraph* c, int width, int height, int time, int num_labels) {
        GCoptimizationInit((GCoptimization*)c, grid3DGraphVtable, width, height, time, num_labels);
        *(int*)((byte*)c + 192) = 0;
        return c;
    }

    /// <summary>
    /// Seam graphs always have two labels, left and right of the seam.
    /// </summary>
    internal static GCoptimization2DSeamGraph* Seam2DGraphInit(GCoptimization2DSeamGraph* c, int width, int height) {
        GCoptimizationInit((GCoptimization*)c, seam2DGraphVtable, width, height, 1, 2);
        return c;
    }

    internal static GCoptimizationFwdEn2DSeamGraph* FwdEnSeam2DGraphInit(GCoptimizationFwdEn2DSeamGraph* c, int width, int height) {
        GCoptimizationInit((GCoptimization*)c, fwdEnSeam2DGraphVtable, width, height, 1, 2);
        return c;
    }

    internal static GCoptimization3DSeamGraph* Seam3DGraphInit(GCoptimization3DSeamGraph* c, int width, int height, int time) {
        GCoptimizationInit((GCoptimization*)c, seam3DGraphVtable, width, height, time, 2);
        return c;
    }

    internal static GCoptimizationFwdEn3DSeamGraph* FwdEnSeam3DGraphInit(GCoptimizationFwdEn3DSeamGraph* c, int width, int height, int time) {
        GCoptimizationInit((GCoptimization*)c, fwdEnSeam3DGraphVtable, width, height, time, 2);
        return c;
    }

    // General graph: +64 a LinkedBlockList of neighbour entries (site, weight) a site, +68 neighbour counts,
    // +72/+76 neighbour and weight arrays a site, +80 set when pairs were added since they were finished.
    internal static GCoptimizationGeneralGraph* GeneralGraphInit(GCoptimizationGeneralGraph* c, int num_sites, int num_labels) {
        // Sites form one row of num_sites; each gets a 12-byte LinkedBlockList for the pairs it
        // owns and a count of them.
        GCoptimizationInit((GCoptimization*)c, generalGraphVtable, num_sites, 1, 1, num_labels);
        *(LinkedBlockList**)((byte*)c + 64) = (LinkedBlockList*)NewArray((uint)num_sites * 12U);
        *(int**)((byte*)c + 68) = (int*)NewArray((uint)num_sites * 4U);
        for (int i = 0; i < num_sites; i = i + 1) {
            LinkedBlockListInit((LinkedBlockList*)(*(byte**)((byte*)c + 64) + i * 12));
            (*(int**)((byte*)c + 68))[i] = 0;
        }
        *(int*)((byte*)c + 72) = 0;
        *(int*)((byte*)c + 76) = 0;
        *((byte*)c + 80) = 0;
        return c;
    }

    /// <summary>
    /// A pair is filed once, under its smaller site, as a 16-byte entry holding the larger site as
    /// an int at +0 and the weight as a double at +8. Adding the same pair twice files it twice, so
    /// its smooth cost counts twice. Setting +80 marks the flat arrays as out of date.
    /// </summary>
    internal static void GeneralGraphSetNeighbors(GCoptimizationGeneralGraph* c, int site1, int site2, double weight) {
        int first = Math.Min(site1, site2);
        int* entry = (int*)@new(16U);
        entry[0] = Math.Max(site1, site2);
        *(double*)(entry + 2) = weight;
        LinkedBlockListAddFront((LinkedBlockList*)(*(byte**)((byte*)c + 64) + first * 12), (void*)entry);
        int count = (*(int**)((byte*)c + 68))[first] + 1;
        (*(int**)((byte*)c + 68))[first] = count;
        *(int*)((byte*)c + 16) = Math.Max(*(int*)((byte*)c + 16), count);
        *((byte*)c + 80) = 1;
    }

    /// <summary>
    /// Copies each site's list into arrays of exactly its count and clears the out-of-date flag;
    /// the lists themselves stay.
    /// </summary>
    internal static void GeneralGraphFinishNeighbours(GCoptimizationGeneralGraph* c) {
        int num_sites = *(int*)((byte*)c + 8);
        int** neighbours = (int**)NewArray((uint)num_sites * 4U);
        double** weights = (double**)NewArray((uint)num_sites * 4U);
        for (int site = 0; site < num_sites; site = site + 1) {
            LinkedBlockList* list = (LinkedBlockList*)(*(byte**)((byte*)c + 64) + site * 12);
            int count = (*(int**)((byte*)c + 68))[site];
            neighbours[site] = (int*)NewArray((uint)count * 4U);
            weights[site] = (double*)NewArray((uint)count * 8U);
            LinkedBlockListSetCursorToFront(list);
            for (int i = 0; LinkedBlockListHasNext(list); i = i + 1) {
                int* entry = (int*)LinkedBlockListNext(list);
                neighbours[site][i] = entry[0];
                weights[site][i] = *(double*)(entry + 2);
            }
        }
        *(int***)((byte*)c + 72) = neighbours;
        *(double***)((byte*)c + 76) = weights;
        *((byte*)c + 80) = 0;
    }

    // LinkedBlockList: +0 newest block (4 items, then the next block), +4 items in it, +5 cursor item, +8 cursor block.
    internal static void LinkedBlockListAddFront(LinkedBlockList* c, void* item) {
        // When the newest block holds four items, a 20-byte block goes in front, its fifth slot
        // linking the older block; items fill a block from slot 0.
        if (*((byte*)c + 4) == 4) {
            void** block = (void**)@new(20U);
            block[4] = *(void**)c;
            *(void***)c = block;
            *((byte*)c + 4) = 0;
        }
        (*(void***)c)[*((byte*)c + 4)] = item;
        *((byte*)c + 4) = (byte)(*((byte*)c + 4) + 1);
    }

    /// <summary>
    /// Returns the item at the cursor and moves on. The newest block holds the stored count, every
    /// older block four; after a block's last item the cursor passes to the linked block at slot 0.
    /// Callers check LinkedBlockListHasNext first.
    /// </summary>
    internal static void* LinkedBlockListNext(LinkedBlockList* c) {
        void** cursor = *(void***)((byte*)c + 8);
        void* item = cursor[*((byte*)c + 5)];
        *((byte*)c + 5) = (byte)(*((byte*)c + 5) + 1);
        if (*((byte*)c + 5) == (cursor == *(void***)c ? *((byte*)c + 4) : 4)) {
            *(void***)((byte*)c + 8) = (void**)cursor[4];
            *((byte*)c + 5) = 0;
        }
        return item;
    }

    /// <summary>
    /// Copies the flattened pairs of site, so GeneralGraphFinishNeighbours must have run after the
    /// last pair was added. The caller's buffers hold the +16 maximum.
    /// </summary>
    internal static int GeneralGraphNeighbours(GCoptimization* c, int site, int* neighbours, double* weights) {
        int count = (*(int**)((byte*)c + 68))[site];
        memcpy((void*)neighbours, (void*)(*(int***)((byte*)c + 72))[site], (uint)count * 4U);
        memcpy((void*)weights, (void*)(*(double***)((byte*)c + 76))[site], (uint)count * 8U);
        return count;
    }

    // The neighbours after a site in the class's offset table that lie inside the width x height x depth block.
    internal static int GridNeighbours(GCoptimization* c, int site, int* neighbours, double* weights) {
        int width = *(int*)((byte*)c + 52);
        int height = *(int*)((byte*)c + 56);
        int x = site % width;
        int y = site / width % height;
        int t = site / (width * height);
        int* offsets = (int*)(*(void***)c)[2];
        int count = 0;
        for (int i = 0; i < offsets[0]; i = i + 1) {
            int* offset = offsets + 1 + i * 3;
            // x is checked on both sides because seam offsets step left. dy and dt are never
            // negative, so only the upper edges of y and t are tested.
            if (x + offset[0] >= 0 && x + offset[0] < width && y + offset[1] < height && t + offset[2] < *(int*)((byte*)c + 60)) {
                // With width 10 and height 5, site 57 (x 7, y 0, t 1) and offset (-1, 1, 0) give
                // 57 - 1 + 10 = 66, which is x 6, y 1, t 1.
                neighbours[count] = site + offset[0] + (offset[1] + offset[2] * height) * width;
                weights[count] = 1.0;
                count = count + 1;
            }
        }
        return count;
    }

    internal static int GridGraphNeighbours(GCoptimization* c, int site, int* neighbours, double* weights) {
        // The weight arrays start at +136 (vertical, then horizontal) and are read only when the
        // flag at +144 is set.
        return WeightedNeighbours(c, site, neighbours, weights, *(int*)((byte*)c + 144) != 0 ? (double**)((byte*)c + 136) : null);
    }

    internal static int Grid3DGraphNeighbours(GCoptimization* c, int site, int* neighbours, double* weights) {
        // +180 vertical, +184 horizontal and +188 temporal weights, under the flag at +192.
        return WeightedNeighbours(c, site, neighbours, weights, *(int*)((byte*)c + 192) != 0 ? (double**)((byte*)c + 180) : null);
    }

    // costs: the vertical, horizontal and temporal pair weights a site, or null for weight 1.
    internal static int WeightedNeighbours(GCoptimization* c, int site, int* neighbours, double* weights, double** costs) {
        int count = GridNeighbours(c, site, neighbours, weights);
        int width = *(int*)((byte*)c + 52);
        for (int i = 0; costs != null && i < count; i = i + 1) {
            int step = neighbours[i] - site;
            // The index step gives the direction. A step of 1 is horizontal and reads costs[1],
            // width is vertical and reads costs[0], and width * height is temporal and reads
            // costs[2]. Each is indexed by the lower site.
            weights[i] = (step < width ? costs[1] : step < width * *(int*)((byte*)c + 56) ? costs[0] : costs[2])[site];
        }
        return count;
    }

    internal static void GridGraphSetNeighbourWeights(GCoptimizationGridGraph* c, double* vCosts, double* hCosts) {
        *(double**)((byte*)c + 136) = vCosts;
        *(double**)((byte*)c + 140) = hCosts;
    }

    internal static void Grid3DGraphSetNeighbourWeights(GCoptimization3DGridGraph* c, double* vCosts, double* hCosts, double* tCosts) {
        *(double**)((byte*)c + 180) = vCosts;
        *(double**)((byte*)c + 184) = hCosts;
        *(double**)((byte*)c + 188) = tCosts;
    }

    /// <summary>
    /// The functor slots at +36 and +32 stay zero until a Set call fills them, so zero means that
    /// cost is missing.
    /// </summary>
    internal static void GCoptimizationCheckCosts(GCoptimization* c) {
        if (*(int*)((byte*)c + 36) == 0) {
            throw new SEHException("GCException: the data cost is not set");
        }
        if (*(int*)((byte*)c + 32) == 0) {
            throw new SEHException("GCException: the smooth cost is not set");
        }
    }

    internal static bool GCoptimizationReady(GCoptimization* c) {
        // Slot 0 of the v-table; the neighbour lookup below uses slot 1.
        return ((delegate*<GCoptimization*, bool>)(*(void***)c)[0])(c);
    }

    internal static int GCoptimizationNeighbours(GCoptimization* c, int site, int* neighbours, double* weights) {
        return ((delegate*<GCoptimization*, int, int*, double*, int>)(*(void***)c)[1])(c, site, neighbours, weights);
    }

    internal static double GCoptimizationDataCost(GCoptimization* c, int site, int label) {
        // Calls the compute function at +20 with the functor at +36 as its first argument; the
        // smooth cost pairs +28 with +32 the same way.
        return ((delegate*<void*, int, int, double>)*(void**)((byte*)c + 20))(*(void**)((byte*)c + 36), site, label);
    }

    internal static double GCoptimizationSmoothCost(GCoptimization* c, int site1, int site2, int label1, int label2) {
        return ((delegate*<void*, int, int, int, int, double>)*(void**)((byte*)c + 28))(*(void**)((byte*)c + 32), site1, site2, label1, label2);
    }

    internal static int GCoptimizationWhatLabel(GCoptimization* c, int site) {
        return (*(int**)((byte*)c + 12))[site];
    }

    /// <summary>
    /// Array costs are read at site * labels + label, so with two labels site 3 and label 1 read
    /// entry 7. The set-up at +40 adds a swap move's data terms, and GCoptimizationDestroy hands
    /// the functor to the deleter at +44.
    /// </summary>
    internal static void SetDataCostArray(GCoptimization* c, double* dataArray) {
        *(void**)((byte*)c + 36) = (void*)DataCostFnFromArrayInit((GCoptimization.DataCostFnFromArray*)@new(8U), dataArray, *(int*)((byte*)c + 4));
        *(void**)((byte*)c + 20) = (void*)(delegate*<GCoptimization.DataCostFnFromArray*, int, int, double>)&DataCostFnFromArrayCompute;
        *(void**)((byte*)c + 40) = (void*)(delegate*<GCoptimization*, int, int, int, Energy*, void**, int*, void>)&SetupDataCostsFromArray;
        *(void**)((byte*)c + 44) = (void*)(delegate*<void*, void>)&DeleteDataCostArray;
    }

    internal static void SetDataCostFunction(GCoptimization* c, delegate*<int, int, double> fn) {
        // The functor is a 4-byte record holding only the function pointer, called with site and
        // label.
        void** functor = (void**)@new(4U);
        functor[0] = (void*)fn;
        *(void**)((byte*)c + 36) = (void*)functor;
        *(void**)((byte*)c + 20) = (void*)(delegate*<GCoptimization.DataCostFnFromFunction*, int, int, double>)&DataCostFnFromFunctionCompute;
        *(void**)((byte*)c + 40) = (void*)(delegate*<GCoptimization*, int, int, int, Energy*, void**, int*, void>)&SetupDataCostsFromFunction;
        *(void**)((byte*)c + 44) = (void*)(delegate*<void*, void>)&DeleteDataCostFunction;
    }

    internal static void SetDataCostFunctionExtra(GCoptimization* c, delegate*<int, int, void*, double> fn, void* extraData) {
        // The extra pointer goes into the second slot and is handed to the function on every call,
        // so it must stay valid while the optimiser computes costs.
        void** functor = (void**)@new(8U);
        functor[0] = (void*)fn;
        functor[1] = extraData;
        *(void**)((byte*)c + 36) = (void*)functor;
        *(void**)((byte*)c + 20) = (void*)(delegate*<GCoptimization.DataCostFnFromFunctionExtra*, int, int, double>)&DataCostFnFromFunctionExtraCompute;
        *(void**)((byte*)c + 40) = (void*)(delegate*<GCoptimization*, int, int, int, Energy*, void**, int*, void>)&SetupDataCostsFromFunctionExtra;
        *(void**)((byte*)c + 44) = (void*)(delegate*<void*, void>)&DeleteDataCostFunctionExtra;
    }

    /// <summary>
    /// Smooth arrays are indexed by the two labels only, l1 * labels + l2, whatever the sites.
    /// Smooth costs have no swap set-up.
    /// </summary>
    internal static void SetSmoothCostArray(GCoptimization* c, double* smoothArray) {
        *(void**)((byte*)c + 32) = (void*)SmoothCostFnFromArrayInit((GCoptimization.SmoothCostFnFromArray*)@new(8U), smoothArray, *(int*)((byte*)c + 4));
        *(void**)((byte*)c + 28) = (void*)(delegate*<GCoptimization.SmoothCostFnFromArray*, int, int, int, int, double>)&SmoothCostFnFromArrayCompute;
        *(void**)((byte*)c + 48) = (void*)(delegate*<void*, void>)&DeleteSmoothCostArray;
    }

    internal static void SetSmoothCostFunction(GCoptimization* c, delegate*<int, int, int, int, double> fn) {
        void** functor = (void**)@new(4U);
        functor[0] = (void*)fn;
        *(void**)((byte*)c + 32) = (void*)functor;
        *(void**)((byte*)c + 28) = (void*)(delegate*<GCoptimization.SmoothCostFnFromFunction*, int, int, int, int, double>)&SmoothCostFnFromFunctionCompute;
        *(void**)((byte*)c + 48) = (void*)(delegate*<void*, void>)&DeleteSmoothCostFunction;
    }

    internal static void SetSmoothCostFunctionExtra(GCoptimization* c, delegate*<int, int, int, int, void*, double> fn, void* extraData) {
        void** functor = (void**)@new(8U);
        functor[0] = (void*)fn;
        functor[1] = extraData;
        *(void**)((byte*)c + 32) = (void*)functor;
        *(void**)((byte*)c + 28) = (void*)(delegate*<GCoptimization.SmoothCostFnFromFunctionExtra*, int, int, int, int, double>)&SmoothCostFnFromFunctionExtraCompute;
        *(void**)((byte*)c + 48) = (void*)(delegate*<void*, void>)&DeleteSmoothCostFunctionExtra;
    }

    internal static double DataCostFnFromArrayCompute(GCoptimization.DataCostFnFromArray* c, int s, int l) {
        return (*(double**)c)[s * *(int*)((byte*)c + 4) + l];
    }

    internal static double DataCostFnFromFunctionCompute(GCoptimization.DataCostFnFromFunction* c, int s, int l) {
        return (*(delegate*<int, int, double>*)c)(s, l);
    }

    internal static double DataCostFnFromFunctionExtraCompute(GCoptimization.DataCostFnFromFunctionExtra* c, int s, int l) {
        // The function pointer sits at +0 of the functor and the extra data at +4.
        return (*(delegate*<int, int, void*, double>*)c)(s, l, *(void**)((byte*)c + 4));
    }

    internal static double SmoothCostFnFromArrayCompute(GCoptimization.SmoothCostFnFromArray* c, int s1, int s2, int l1, int l2) {
        return (*(double**)c)[l1 * *(int*)((byte*)c + 4) + l2];
    }

    internal static double SmoothCostFnFromFunctionCompute(GCoptimization.SmoothCostFnFromFunction* c, int s1, int s2, int l1, int l2) {
        return (*(delegate*<int, int, int, int, double>*)c)(s1, s2, l1, l2);
    }

    internal static double SmoothCostFnFromFunctionExtraCompute(GCoptimization.SmoothCostFnFromFunctionExtra* c, int s1, int s2, int l1, int l2) {
        return (*(delegate*<int, int, int, int, void*, double>*)c)(s1, s2, l1, l2, *(void**)((byte*)c + 4));
    }

    internal static double GCoptimizationComputeEnergy(GCoptimization* c) {
        // Sums each site's data cost and, for each pair its neighbour lookup lists, the weighted
        // smooth cost, so each pair counts once. The ready check's result is not used here.
        GCoptimizationReady(c);
        int* labeling = *(int**)((byte*)c + 12);
        int* neighbours = (int*)NewArray((uint)*(int*)((byte*)c + 16) * 4U);
        double* weights = (double*)NewArray((uint)*(int*)((byte*)c + 16) * 8U);
        double energy = 0.0;
        for (int p = 0; p < *(int*)((byte*)c + 8); p = p + 1) {
            energy = energy + GCoptimizationDataCost(c, p, labeling[p]);
            int count = GCoptimizationNeighbours(c, p, neighbours, weights);
            for (int i = 0; i < count; i = i + 1) {
                energy = energy + weights[i] * GCoptimizationSmoothCost(c, p, neighbours[i], labeling[p], labeling[neighbours[i]]);
            }
        }
        delete((void*)neighbours);
        delete((void*)weights);
        return energy;
    }

    internal static double GCoptimizationExpansionIteration(GCoptimization* c) {
        int num_labels = *(int*)((byte*)c + 4);
        int* order = (int*)NewArray((uint)num_labels * 4U);
        for (int i = 0; i < num_labels; i = i + 1) {
            order[i] = i;
        }
        // Labels go in order 0 to labels - 1 unless the flag at +24 is set. In that case each
        // position from the end swaps with a random position at or before it. Each expansion
        // starts from the energy the one before left.
        for (int i = num_labels - 1; *(int*)((byte*)c + 24) != 0 && i > 0; i = i - 1) {
            int j = rand() % (i + 1);
            int label = order[i];
            order[i] = order[j];
            order[j] = label;
        }
        double energy = GCoptimizationComputeEnergy(c);
        for (int i = 0; i < num_labels; i = i + 1) {
            energy = GCoptimizationMove(c, order[i], -1, energy);
        }
        delete((void*)order);
        return energy;
    }

    internal static double GCoptimizationSwapIteration(GCoptimization* c) {
        double energy = GCoptimizationComputeEnergy(c);
        // Every unordered pair of labels gets one swap: with three labels, (0, 1), (0, 2) and (1,
        // 2).
        for (int alpha = 0; alpha < *(int*)((byte*)c + 4); alpha = alpha + 1) {
            for (int beta = alpha + 1; beta < *(int*)((byte*)c + 4); beta = beta + 1) {
                energy = GCoptimizationMove(c, alpha, beta, energy);
            }
        }
        return energy;
    }

    // One graph cut move: the expansion of alpha (beta < 0) or the alpha-beta swap. A variable at 0 takes
    // alpha, at 1 its label (expansion) or beta (swap). A move that raises the energy is taken back.
    internal static double GCoptimizationMove(GCoptimization* c, int alpha, int beta, double energy) {
        int num_sites = *(int*)((byte*)c + 8);
        int* labeling = *(int**)((byte*)c + 12);
        int* oldLabeling = (int*)NewArray((uint)num_sites * 4U);
        int* activeSites = (int*)NewArray((uint)num_sites * 4U);
        void** variables = (void**)NewArray((uint)num_sites * 4U);
        void** siteVariables = (void**)NewArray((uint)num_sites * 4U);
        int* neighbours = (int*)NewArray((uint)*(int*)((byte*)c + 16) * 4U);
        double* weights = (double*)NewArray((uint)*(int*)((byte*)c + 16) * 8U);
        Energy* e = EnergyInit((Energy*)@new(72U));
        memcpy((void*)oldLabeling, (void*)labeling, (uint)num_sites * 4U);
        int size = 0;
        for (int p = 0; p < num_sites; p = p + 1) {
            siteVariables[p] = null;
            // An expansion lets every site not yet on alpha take part, a swap only sites on alpha
            // or beta. The others keep their labels and enter only as fixed neighbours.
            if (beta < 0 ? labeling[p] != alpha : labeling[p] == alpha || labeling[p] == beta) {
                siteVariables[p] = EnergyAddVariable(e);
                variables[size] = siteVariables[p];
                activeSites[size] = p;
                size = size + 1;
            }
        }
        if (beta < 0) {
            for (int i = 0; i < size; i = i + 1) {
                // In an expansion, state 0 costs the data cost of alpha and state 1 that of the
                // current label; a swap leaves this to the set-up stored at +40 by the data cost
                // setter.
                EnergyAddTerm1(e, variables[i], GCoptimizationDataCost(c, activeSites[i], alpha), GCoptimizationDataCost(c, activeSites[i], labeling[activeSites[i]]));
            }
        } else {
            ((delegate*<GCoptimization*, int, int, int, Energy*, void**, int*, void>)*(void**)((byte*)c + 40))(c, size, alpha, beta, e, variables, activeSites);
        }
        for (int p = 0; p < num_sites; p = p + 1) {
            int count = GCoptimizationNeighbours(c, p, neighbours, weights);
            for (int i = 0; i < count; i = i + 1) {
                int q = neighbours[i];
                double w = weights[i];
                int lp = labeling[p];
                int lq = labeling[q];
                // mp and mq are the labels p and q take in state 1.
                int mp = beta < 0 ? lp : beta;
                int mq = beta < 0 ? lq : beta;
                if (siteVariables[p] != null && siteVariables[q] != null) {
                    // E00 is lowered where needed so that E00 + E11 <= E01 + E10: E00 5, E01 1,
                    // E10 1 and E11 0 give 2.
                    double E00 = w * GCoptimizationSmoothCost(c, p, q, alpha, alpha);
                    double E01 = w * GCoptimizationSmoothCost(c, p, q, alpha, mq);
                    double E10 = w * GCoptimizationSmoothCost(c, p, q, mp, alpha);
                    double E11 = w * GCoptimizationSmoothCost(c, p, q, mp, mq);
                    // a pair the move can't represent exactly is made regular; the energy check below keeps the result sound
                    EnergyAddTerm2(e, siteVariables[p], siteVariables[q], Math.Min(E00, E01 + E10 - E11), E01, E10, E11);
                } else if (siteVariables[p] != null) {
                    // When only p moves, the pair becomes a one-variable term of p against q's
                    // fixed label; 1097 does the same for q. A pair where neither site moves is
                    // constant and left out.
                    EnergyAddTerm1(e, siteVariables[p], w * GCoptimizationSmoothCost(c, p, q, alpha, lq), w * GCoptimizationSmoothCost(c, p, q, mp, lq));
                } else if (siteVariables[q] != null) {
                    EnergyAddTerm1(e, siteVariables[q], w * GCoptimizationSmoothCost(c, p, q, lp, alpha), w * GCoptimizationSmoothCost(c, p, q, lp, mq));
                }
            }
        }
        // EnergyValue is called before any state is read.
        EnergyValue(e);
        for (int i = 0; i < size; i = i + 1) {
            // State 0 puts alpha on the site; state 1 keeps its label in an expansion and puts
            // beta on it in a swap.
            if (EnergyGetVar(e, variables[i]) == 0) {
                labeling[activeSites[i]] = alpha;
            } else if (beta >= 0) {
                labeling[activeSites[i]] = beta;
            }
        }
        // The total is recomputed from the costs rather than taken from the cut. A higher total
        // restores the saved labeling, so a move never returns more than the energy it was given.
        double result = GCoptimizationComputeEnergy(c);
        if (result > energy) {
            memcpy((void*)labeling, (void*)oldLabeling, (uint)num_sites * 4U);
            result = energy;
        }
        // The Energy and every buffer are freed; only the labeling carries the result.
        EnergyDeletingDestroy(e, 1U);
        delete((void*)oldLabeling);
        delete((void*)activeSites);
        delete((void*)variables);
        delete((void*)siteVariables);
        delete((void*)neighbours);
        delete((void*)weights);
        return result;
    }
}
