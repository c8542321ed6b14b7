using Xunit;

public unsafe class GraphTests {
    static Graph* NewGraph() {
        return Module1.GraphInit((Graph*)Module1.@new(56U));
    }

    static void FreeGraph(Graph* g) {
        Module1.GraphDestroy(g);
        Module1.delete((void*)g);
    }

    [Fact]
    public void MaxflowGivesTheFlowAndTheUniqueMinimumCut() {
        // s->0 6, s->1 4, 3->t 5, 4->t 7; the cut {s,0,1,2} | {3,4} crosses 1->3 (2), 2->3 (2), 2->4 (1) = 5,
        // next best cuts cost 6; paths s-0-2-3-t 2, s-0-2-4-t 1, s-1-3-t 2 carry 5.
        Graph* g = NewGraph();
        void** n = stackalloc void*[5];
        for (int k = 0; k < 5; k++) {
            n[k] = Module1.GraphAddNode(g);
        }
        Module1.GraphAddTweights(g, n[0], 6.0, 0.0);
        Module1.GraphAddTweights(g, n[1], 4.0, 0.0);
        Module1.GraphAddTweights(g, n[3], 0.0, 5.0);
        Module1.GraphAddTweights(g, n[4], 0.0, 7.0);
        Module1.GraphAddEdge(g, n[0], n[1], 2.0, 0.0);
        Module1.GraphAddEdge(g, n[0], n[2], 3.0, 0.0);
        Module1.GraphAddEdge(g, n[1], n[2], 1.0, 0.0);
        Module1.GraphAddEdge(g, n[1], n[3], 2.0, 0.0);
        Module1.GraphAddEdge(g, n[2], n[3], 2.0, 4.0);
        Module1.GraphAddEdge(g, n[2], n[4], 1.0, 0.0);

        Assert.Equal(5.0, Module1.GraphMaxflow(g));
        Graph.termtype[] expected = { Graph.termtype.SOURCE, Graph.termtype.SOURCE, Graph.termtype.SOURCE, Graph.termtype.SINK, Graph.termtype.SINK };
        for (int k = 0; k < 5; k++) {
            Assert.Equal(expected[k], Module1.GraphWhatSegment(g, n[k], 1 - expected[k]));
        }
        FreeGraph(g);
    }

    [Fact]
    public void EnergyReachesItsMinimumThroughEachPairTermBranch() {
        // x: 0/4, y: 3/0, z: 2/1; (x,y) 3,1,4,2 has E01 < E00; (y,z) 0,2,1,3 has E10 < E11;
        // (x,z) 1,3,2,1 has neither. Of the 8 labelings, x=0 y=1 z=0 is best: 0+0+2 + 1+1+1 = 5 (next 8).
        Energy* e = Module1.EnergyInit((Energy*)Module1.@new(72U));
        void* x = Module1.EnergyAddVariable(e);
        void* y = Module1.EnergyAddVariable(e);
        void* z = Module1.EnergyAddVariable(e);
        Module1.EnergyAddTerm1(e, x, 0.0, 4.0);
        Module1.EnergyAddTerm1(e, y, 3.0, 0.0);
        Module1.EnergyAddTerm1(e, z, 2.0, 1.0);
        Module1.EnergyAddTerm2(e, x, y, 3.0, 1.0, 4.0, 2.0);
        Module1.EnergyAddTerm2(e, y, z, 0.0, 2.0, 1.0, 3.0);
        Module1.EnergyAddTerm2(e, x, z, 1.0, 3.0, 2.0, 1.0);

        Assert.Equal(5.0, Module1.EnergyValue(e));
        Assert.Equal(0, Module1.EnergyGetVar(e, x));
        Assert.Equal(1, Module1.EnergyGetVar(e, y));
        Assert.Equal(0, Module1.EnergyGetVar(e, z));
        Module1.EnergyDeletingDestroy(e, 1U);
    }

    [Fact]
    public void LongChainSpansSeveralBlocks() {
        // 1500 nodes and 2998 arcs fill three node and arc blocks; every chain arc has capacity 7
        // and saturates in the one augmentation, leaving more orphans than a node-pointer block holds.
        const int count = 1500;
        Graph* g = NewGraph();
        void* first = Module1.GraphAddNode(g);
        void* prev = first;
        for (int k = 1; k < count; k++) {
            void* node = Module1.GraphAddNode(g);
            Module1.GraphAddEdge(g, prev, node, 7.0, 0.0);
            prev = node;
        }
        Module1.GraphAddTweights(g, first, 10.0, 0.0);
        Module1.GraphAddTweights(g, prev, 0.0, 10.0);

        Assert.Equal(7.0, Module1.GraphMaxflow(g));
        Assert.Equal(Graph.termtype.SOURCE, Module1.GraphWhatSegment(g, first, Graph.termtype.SINK));
        Assert.Equal(Graph.termtype.SINK, Module1.GraphWhatSegment(g, prev, Graph.termtype.SOURCE));
        FreeGraph(g);
    }
}
