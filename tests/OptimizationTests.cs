/*
 * Exercises the label optimizer directly through Module1 calls on raw pointers. Each test builds
 * an optimizer for some neighbourhood shape, casts it to GCoptimization* for the shared calls,
 * sets data and smooth costs either as unmanaged arrays or as function pointers, runs swap or
 * expansion moves and reads labels and energy back. The problems are small enough to have
 * hand-checked optima, so exact energies and labellings can be asserted. One test instead lists
 * the neighbour pairs each graph shape reports.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class OptimizationTests {
    // A chain of four sites, labels 0..2, Potts pairs of weight 3: the optimum is 0,1,1,1 with energy 4.
    static readonly double[] chainData = { 0, 4, 4, 1, 0, 4, 4, 0, 4, 4, 1, 0 };
    static readonly double[] potts3 = { 0, 3, 3, 3, 0, 3, 3, 3, 0 };

    static double ChainData(int site, int label) {
        return chainData[site * 3 + label];
    }

    /// <summary>
    /// Indexed label1*3+label2 and ignoring the sites, so every neighbouring pair gets the same
    /// Potts cost: 0 for equal labels, 3 otherwise.
    /// </summary>
    static double Potts3(int site1, int site2, int label1, int label2) {
        return potts3[label1 * 3 + label2];
    }

    /// <summary>
    /// The setters take raw double pointers, so the values are copied into unmanaged memory, 8
    /// bytes per double; the block is left allocated, so it stays readable while the optimizer
    /// holds the pointer.
    /// </summary>
    static double* Native(double[] values) {
        double* result = (double*)Marshal.AllocHGlobal(values.Length * 8);
        Marshal.Copy(values, 0, (IntPtr)result, values.Length);
        return result;
    }

    /// <summary>
    /// Reads each site's current label after a run, site 0 first.
    /// </summary>
    static int[] Labels(GCoptimization* c, int sites) {
        int[] labels = new int[sites];
        for (int s = 0; s < sites; s++) {
            labels[s] = Module1.GCoptimizationWhatLabel(c, s);
        }
        return labels;
    }

    [Theory]
    [InlineData("grid expansion")]
    [InlineData("grid swap")]
    [InlineData("general expansion")]
    [InlineData("random order expansion")]
    [InlineData("function swap")]
    [InlineData("function expansion")]
    public void MovesReachTheChainOptimum(string mode) {
        GCoptimization* c;
        // Only the general mode builds an explicit graph: three calls link sites s+1 and s with
        // weight 1, forming the chain 0-1-2-3. Every other mode uses a 4 by 1 grid, which has the
        // same chain.
        if (mode.StartsWith("general")) {
            GCoptimizationGeneralGraph* general = Module1.GeneralGraphInit((GCoptimizationGeneralGraph*)Module1.@new(84), 4, 3);
            for (int s = 0; s < 3; s++) {
                Module1.GeneralGraphSetNeighbors(general, s + 1, s, 1.0);
            }
            c = (GCoptimization*)general;
        } else {
            c = (GCoptimization*)Module1.GridGraphInit((GCoptimizationGridGraph*)Module1.@new(148), 4, 1, 3);
        }
        if (mode.StartsWith("function")) {
            // C# function pointers to the static cost methods; the other modes pass the same
            // numbers as unmanaged arrays, so all six modes face one problem.
            Module1.SetDataCostFunction(c, &ChainData);
            Module1.SetSmoothCostFunction(c, &Potts3);
        } else {
            Module1.SetDataCostArray(c, Native(chainData));
            Module1.SetSmoothCostArray(c, Native(potts3));
        }
        // True only for the random order expansion mode.
        Module1.SetLabelOrder(c, mode.StartsWith("random"));
        // Modes ending in "swap" run swap moves; either run returns the final energy, which is
        // also checked against the labels and a separate energy computation.
        double energy = mode.EndsWith("swap") ? Module1.RunSwap(c, 5) : Module1.RunExpansion(c, 5);
        Assert.Equal(4.0, energy);
        Assert.Equal(new[] { 0, 1, 1, 1 }, Labels(c, 4));
        Assert.Equal(4.0, Module1.GCoptimizationComputeEnergy(c));
    }

    static string Pairs(GCoptimization* c) {
        // Room for 8 neighbours per site, which must cover the largest count any tested graph
        // reports for one site.
        int* neighbours = stackalloc int[8];
        double* weights = stackalloc double[8];
        var pairs = new List<string>();
        for (int s = 0; s < *(int*)((byte*)c + 8); s++) {
            int count = Module1.GCoptimizationNeighbours(c, s, neighbours, weights);
            for (int i = 0; i < count; i++) {
                pairs.Add(s + "-" + neighbours[i]);
            }
        }
        return string.Join(" ", pairs);
    }

    [Fact]
    public void EachGraphClassHasItsNeighbourPairs() {
        // Each pair appears once, under its lower-numbered site. A 3 by 3 grid has 6 pairs along
        // rows plus 6 along columns, 12 in all.
        Assert.Equal("0-1 0-3 1-2 1-4 2-5 3-4 3-6 4-5 4-7 5-8 6-7 7-8",
            Pairs((GCoptimization*)Module1.GridGraphInit((GCoptimizationGridGraph*)Module1.@new(148), 3, 3, 2)));
        // Two 3 by 3 layers with no pairs between them: sites 9 to 17 repeat the first layer's
        // pairs shifted by 9.
        Assert.Equal("0-1 0-3 1-2 1-4 2-5 3-4 3-6 4-5 4-7 5-8 6-7 7-8 9-10 9-12 10-11 10-13 11-14 12-13 12-15 13-14 13-16 14-17 15-16 16-17",
            Pairs((GCoptimization*)Module1.MultiGridGraphInit((GCoptimizationMultiGridGraph*)Module1.@new(64), 3, 3, 2, 2)));
        string grid3D = Pairs((GCoptimization*)Module1.Grid3DGraphInit((GCoptimization3DGridGraph*)Module1.@new(196), 3, 3, 2, 2));
        // Two layers of 12 pairs plus 9 pairs joining each site to the same place in the next
        // layer give 33, with site 4 meeting 13.
        Assert.Equal(33, grid3D.Split(' ').Length);
        Assert.Contains("4-5 4-7 4-13", grid3D);
        // Besides row neighbours, the seam graph links each site only to the sites one left and
        // one right in the next row: 6 row pairs plus 8 diagonal pairs make 14, and 0-3 is absent.
        Assert.Equal("0-1 0-4 1-2 1-3 1-5 2-4 3-4 3-7 4-5 4-6 4-8 5-7 6-7 7-8",
            Pairs((GCoptimization*)Module1.Seam2DGraphInit((GCoptimization2DSeamGraph*)Module1.@new(64), 3, 3)));
        // The FwdEn variant adds the 6 straight pairs such as 0-3, for 20.
        Assert.Equal("0-1 0-4 0-3 1-2 1-3 1-5 1-4 2-4 2-5 3-4 3-7 3-6 4-5 4-6 4-8 4-7 5-7 5-8 6-7 7-8",
            Pairs((GCoptimization*)Module1.FwdEnSeam2DGraphInit((GCoptimizationFwdEn2DSeamGraph*)Module1.@new(64), 3, 3)));
        string seam3D = Pairs((GCoptimization*)Module1.Seam3DGraphInit((GCoptimization3DSeamGraph*)Module1.@new(64), 3, 3, 2));
        // Each layer has 14 pairs, and each of the 3 rows adds 4 diagonal links into the next
        // layer: 28+12=40. Site 4 reaches 12 and 14 but not 13.
        Assert.Equal(40, seam3D.Split(' ').Length);
        Assert.Contains("4-5 4-6 4-8 4-12 4-14", seam3D);
        string fwdEnSeam3D = Pairs((GCoptimization*)Module1.FwdEnSeam3DGraphInit((GCoptimizationFwdEn3DSeamGraph*)Module1.@new(64), 3, 3, 2));
        // Layers of 20 pairs, plus 12 diagonal and 9 straight links between them: 40+21=61.
        Assert.Equal(61, fwdEnSeam3D.Split(' ').Length);
        Assert.Contains("4-5 4-6 4-8 4-12 4-14 4-7 4-13", fwdEnSeam3D);
        // Nine sites and two labels, with three pairs given in mixed order; zero cost arrays of
        // 9·2 and 2·2 entries are set and GeneralGraphReady is called before the pairs are read.
        GCoptimizationGeneralGraph* general = Module1.GeneralGraphInit((GCoptimizationGeneralGraph*)Module1.@new(84), 9, 2);
        Module1.GeneralGraphSetNeighbors(general, 8, 0, 1.0);
        Module1.GeneralGraphSetNeighbors(general, 4, 2, 1.0);
        Module1.GeneralGraphSetNeighbors(general, 0, 4, 1.0);
        Module1.SetDataCostArray((GCoptimization*)general, Native(new double[18]));
        Module1.SetSmoothCostArray((GCoptimization*)general, Native(new double[4]));
        Module1.GeneralGraphReady(general);
        // Pairs come back under their lower site whatever the argument order, and site 0 keeps the
        // order its pairs were added in, 8 then 4.
        Assert.Equal("0-8 0-4 2-4", Pairs((GCoptimization*)general));
    }

    [Fact]
    public void AMissingCostIsAGCException() {
        GCoptimization* c = (GCoptimization*)Module1.GridGraphInit((GCoptimizationGridGraph*)Module1.@new(148), 2, 2, 2);
        Module1.SetDataCostArray(c, Native(new double[8]));
        // Only the data cost was set; the native failure reaches managed code as an SEHException
        // whose message names the missing smooth cost.
        var e = Assert.Throws<SEHException>(() => Module1.RunExpansion(c, 1));
        Assert.Contains("smooth cost is not set", e.Message);
    }

    // Sites 0 and 3 hold labels 0 and 1; sites 1 and 2 follow whichever pair weight is larger.
    [Fact]
    public void PairWeightsChangeTheOptimum() {
        // Two labels per site: site 0 pays 10 for label 1 and site 3 pays 10 for label 0, while
        // sites 1 and 2 pay nothing either way.
        double* data = Native(new double[] { 0, 10, 0, 0, 0, 0, 10, 0 });
        double* potts = Native(new double[] { 0, 1, 1, 0 });
        double* strong = Native(new double[] { 5, 5, 5, 5 });
        double* weak = Native(new double[] { 1, 1, 1, 1 });
        foreach (bool horizontalStrong in new[] { true, false }) {
            GCoptimizationGridGraph* grid = Module1.GridGraphInit((GCoptimizationGridGraph*)Module1.@new(148), 2, 2, 2);
            Module1.SetDataCostArray((GCoptimization*)grid, data);
            // The same Potts table is scaled per direction by weak (1) or strong (5) pair weights.
            // The labels 0,0,1,1 expected with horizontalStrong cut only pairs 0-2 and 1-3,
            // costing 1+1=2, against 5+5=10 for 0,1,0,1.
            Module1.GridGraphSetSmoothCostVH(grid, potts, horizontalStrong ? weak : strong, horizontalStrong ? strong : weak);
            Assert.Equal(2.0, Module1.RunSwap((GCoptimization*)grid, 3));
            Assert.Equal(horizontalStrong ? new[] { 0, 0, 1, 1 } : new[] { 0, 1, 0, 1 }, Labels((GCoptimization*)grid, 4));
            // The 2 by 1 by 2 grid has the same four sites; V stays weak while H and T trade
            // strong and weak, and the same labelling and energy are expected.
            GCoptimization3DGridGraph* grid3D = Module1.Grid3DGraphInit((GCoptimization3DGridGraph*)Module1.@new(196), 2, 1, 2, 2);
            Module1.SetDataCostArray((GCoptimization*)grid3D, data);
            Module1.Grid3DGraphSetSmoothCostVHT(grid3D, potts, weak, horizontalStrong ? strong : weak, horizontalStrong ? weak : strong);
            Assert.Equal(2.0, Module1.RunExpansion((GCoptimization*)grid3D, 3));
            Assert.Equal(horizontalStrong ? new[] { 0, 0, 1, 1 } : new[] { 0, 1, 0, 1 }, Labels((GCoptimization*)grid3D, 4));
        }
    }
}
