/*
 * Computes a maximum flow by growing two search trees, one from each terminal, until they touch.
 * It pushes flow along the joined path, then repairs the trees by re-parenting or freeing the
 * nodes that were cut off (orphans). Nodes and arcs come from chunked block allocators; orphan
 * records come from a free-list allocator that GraphMaxflow creates for the run and destroys at
 * its end. GraphMaxflow drives the loop: it grows from an active node, hands the meeting arc to
 * Augment, and drains the orphan list through ProcessOrphan, which may queue nodes again with
 * GraphSetActive or add more orphans. The flow pushed is summed in the double at +16 of the graph.
 */
using System;

unsafe internal partial class Module1
{
    /// <summary>
    /// +0 holds how many items each chunk takes. Clearing +4 (first chunk) and +8 (chunk being
    /// filled) makes the first BlockNew allocate a chunk.
    /// </summary>
    internal static NodeBlock* NodeBlockInit(NodeBlock* c, int size) {
        *(int*)c = size;
        *(int*)((byte*)c + 4) = 0;
        *(int*)((byte*)c + 8) = 0;
        *(int*)((byte*)c + 20) = 0;
        return c;
    }

    /// <summary>
    /// Arc blocks use the node block header layout, so the same set-up applies with a different
    /// chunk count.
    /// </summary>
    internal static ArcBlock* ArcBlockInit(ArcBlock* c, int size) {
        NodeBlockInit((NodeBlock*)c, size);
        return c;
    }

    /// <summary>
    /// A free-list allocator header: +0 items per chunk, +4 the list of chunks that
    /// NodePtrBlockDestroy frees, and +8 the head of the free item list. The free list starts
    /// empty, so the first NodePtrBlockNew allocates a chunk.
    /// </summary>
    internal static NodePtrBlock* NodePtrBlockInit(NodePtrBlock* c, int size) {
        *(int*)c = size;
        *(int*)((byte*)c + 4) = 0;
        *(int*)((byte*)c + 8) = 0;
        *(int*)((byte*)c + 12) = 0;
        return c;
    }

    /// <summary>
    /// Both allocators are obtained before anything is written into c, so an allocation failure
    /// throws with the graph untouched. A chunk holds 512 nodes or 1024 arcs. The orphan-record
    /// allocator at +8 stays null until GraphMaxflow, and the flow total at +16 starts at zero.
    /// </summary>
    internal static Graph* GraphInit(Graph* c) {
        NodeBlock* nodes = (NodeBlock*)@new(24U);
        ArcBlock* arcs = (ArcBlock*)@new(24U);
        if (nodes == null || arcs == null) {
            ThrowBadAlloc();
        }
        *(NodeBlock**)c = NodeBlockInit(nodes, 512);
        *(ArcBlock**)((byte*)c + 4) = ArcBlockInit(arcs, 1024);
        *(int*)((byte*)c + 8) = 0;
        *(int*)((byte*)c + 12) = 0;
        *(double*)((byte*)c + 16) = 0.0;
        return c;
    }

    /// <summary>
    /// An Energy begins with a Graph, so the graph fields are set up in place and only the extra
    /// double at +56 is cleared here.
    /// </summary>
    internal static Energy* EnergyInit(Energy* c) {
        GraphInit((Graph*)c);
        *(double*)((byte*)c + 56) = 0.0;
        return c;
    }

    // Shared by the node and arc blocks: only the item size differs.
    internal static byte* BlockNew(byte* c, int num, int size) {
        // Chunk layout: +0 next free byte, +4 end of the items, +8 next chunk, items from +16. A
        // request of num items that does not fit moves on to an already linked next chunk, else
        // allocates 16 + size * item bytes; for nodes that is 16 + 512 * 32 = 16400 bytes.
        byte* last = *(byte**)(c + 8);
        if (last == null || *(byte**)last + num * size > *(byte**)(last + 4)) {
            if (last != null && *(byte**)(last + 8) != null) {
                last = *(byte**)(last + 8);
            } else {
                byte* next = (byte*)@new((uint)(16 + *(int*)c * size));
                if (next == null) {
                    ThrowBadAlloc();
                }
                // The new chunk is linked after the current one or, for the very first chunk,
                // becomes the head at +4 that BlockFree walks.
                if (last != null) {
                    *(byte**)(last + 8) = next;
                } else {
                    *(byte**)(c + 4) = next;
                }
                last = next;
                *(byte**)last = last + 16;
                *(byte**)(last + 4) = last + 16 + *(int*)c * size;
                *(int*)(last + 8) = 0;
            }
            *(byte**)(c + 8) = last;
        }
        // Hands out num * size bytes by moving the chunk's free pointer; two nodes advance it by
        // 64 bytes.
        byte* t = *(byte**)last;
        *(byte**)last = t + num * size;
        return t;
    }

    /// <summary>
    /// Reads each chunk's next link before deleting it, then clears both links so a later BlockNew
    /// starts over.
    /// </summary>
    internal static void BlockFree(byte* c) {
        byte* b = *(byte**)(c + 4);
        while (b != null) {
            byte* next = *(byte**)(b + 8);
            delete((void*)b);
            b = next;
        }
        *(int*)(c + 4) = 0;
        *(int*)(c + 8) = 0;
    }

    /// <summary>
    /// Nodes are 32 bytes: first arc +0, parent arc +4, next active +8, time stamp +12, distance
    /// +16, tree flag +20 (short), terminal capacity +24 (double).
    /// </summary>
    internal static Graph.node_st* NodeBlockNew(NodeBlock* c, int num) {
        return (Graph.node_st*)BlockNew((byte*)c, num, 32);
    }

    /// <summary>
    /// Arcs are 24 bytes: head node +0, next arc of the same tail +4, sister (reverse) arc +8,
    /// residual capacity +16 (double).
    /// </summary>
    internal static Graph.arc_st* ArcBlockNew(ArcBlock* c, int num) {
        return (Graph.arc_st*)BlockNew((byte*)c, num, 24);
    }

    /// <summary>
    /// Walks the allocated nodes using the chunk at +12 and the item pointer at +16. When the
    /// pointer reaches that chunk's free pointer it moves to the next chunk, and null comes back
    /// after the last one. The chunk field must point at a chunk before the first call.
    /// </summary>
    internal static Graph.node_st* NodeBlockScanNext(NodeBlock* c) {
        byte* b = *(byte**)((byte*)c + 12);
        if (*(byte**)((byte*)c + 16) >= *(byte**)b) {
            b = *(byte**)(b + 8);
            *(byte**)((byte*)c + 12) = b;
            if (b == null) {
                return null;
            }
            *(byte**)((byte*)c + 16) = b + 16;
        }
        Graph.node_st* t = *(Graph.node_st**)((byte*)c + 16);
        *(byte**)((byte*)c + 16) = (byte*)t + 32;
        return t;
    }

    internal static void NodeBlockDestroy(NodeBlock* c) {
        BlockFree((byte*)c);
    }

    internal static void ArcBlockDestroy(ArcBlock* c) {
        BlockFree((byte*)c);
    }

    /// <summary>
    /// Chunks link through their first word, so that link is read before each chunk is deleted;
    /// clearing +4 and +8 leaves no free items behind.
    /// </summary>
    internal static void NodePtrBlockDestroy(NodePtrBlock* c) {
        byte* b = *(byte**)((byte*)c + 4);
        while (b != null) {
            byte* next = *(byte**)b;
            delete((void*)b);
            b = next;
        }
        *(int*)((byte*)c + 4) = 0;
        *(int*)((byte*)c + 8) = 0;
    }

    /// <summary>
    /// Pops the head of the free list. When the list is empty, a chunk of 4 + size * 8 bytes (1028
    /// for 128 items) is put in front of the chunk list and its items are chained, each item's
    /// first word pointing to the next and the last one's to null. The caller overwrites that first
    /// word with the node pointer, so the head is advanced before the item is returned.
    /// </summary>
    internal static Graph.nodeptr_st* NodePtrBlockNew(NodePtrBlock* c) {
        byte* item = *(byte**)((byte*)c + 8);
        if (item == null) {
            int size = *(int*)c;
            byte* b = (byte*)@new((uint)(4 + size * 8));
            if (b == null) {
                ThrowBadAlloc();
            }
            *(byte**)b = *(byte**)((byte*)c + 4);
            *(byte**)((byte*)c + 4) = b;
            item = b + 4;
            for (int k = 0; k < size - 1; k++) {
                *(byte**)(item + k * 8) = item + (k + 1) * 8;
            }
            *(int*)(item + (size - 1) * 8) = 0;
        }
        *(byte**)((byte*)c + 8) = *(byte**)item;
        return (Graph.nodeptr_st*)item;
    }

    /// <summary>
    /// A node is queued only when its next-active field is zero. The node appended last points to
    /// itself, so a non-zero field marks membership even at the tail. The head at +28 is set only
    /// when the tail at +36 is empty.
    /// </summary>
    internal static void GraphSetActive(Graph* c, Graph.node_st* i) {
        if (*(int*)((byte*)i + 8) == 0) {
            Graph.node_st* last = *(Graph.node_st**)((byte*)c + 36);
            if (last != null) {
                *(Graph.node_st**)((byte*)last + 8) = i;
            } else {
                *(Graph.node_st**)((byte*)c + 28) = i;
            }
            *(Graph.node_st**)((byte*)c + 36) = i;
            *(Graph.node_st**)((byte*)i + 8) = i;
        }
    }

    /// <summary>
    /// Writing 101 into the parent field cuts the node off from its tree. The node is appended to
    /// the orphan list (head +40, tail +44) through a record from the allocator at +8, whose +0
    /// holds the node and +4 the next record.
    /// </summary>
    internal static void SetOrphan(Graph* c, Graph.node_st* i) {
        *(int*)((byte*)i + 4) = 101;
        Graph.nodeptr_st* np = NodePtrBlockNew(*(NodePtrBlock**)((byte*)c + 8));
        *(Graph.node_st**)np = i;
        *(int*)((byte*)np + 4) = 0;
        Graph.nodeptr_st* last = *(Graph.nodeptr_st**)((byte*)c + 44);
        if (last != null) {
            *(Graph.nodeptr_st**)((byte*)last + 4) = np;
        } else {
            *(Graph.nodeptr_st**)((byte*)c + 40) = np;
        }
        *(Graph.nodeptr_st**)((byte*)c + 44) = np;
    }

    /// <summary>
    /// middle runs from the source tree to the sink tree. The first pass walks from each end up the
    /// parent arcs to the node whose parent field holds 100 and keeps the smallest residual met.
    /// That end node's terminal capacity is then compared, negated on the sink side, where 208 adds
    /// the flow so it is held as a negative number. Residuals 5, 3 and 7 with terminal capacities 4
    /// and -6 give a bottleneck of 3.
    /// </summary>
    internal static void Augment(Graph* c, Graph.arc_st* middle) {
        Graph.node_st* i;
        Graph.arc_st* a;
        double bottleneck = *(double*)((byte*)middle + 16);
        for (int side = 0; side < 2; side++) {
            i = side == 0 ? *(Graph.node_st**)*(Graph.arc_st**)((byte*)middle + 8) : *(Graph.node_st**)middle;
            while ((int)(a = *(Graph.arc_st**)((byte*)i + 4)) != 100) {
                // r points along the flow. Parent arcs point from a child to its parent, so on the
                // source side this is the sister of the parent arc and on the sink side the parent
                // arc itself.
                Graph.arc_st* r = side == 0 ? *(Graph.arc_st**)((byte*)a + 8) : a;
                if (bottleneck > *(double*)((byte*)r + 16)) {
                    bottleneck = *(double*)((byte*)r + 16);
                }
                i = *(Graph.node_st**)a;
            }
            double tr = side == 0 ? *(double*)((byte*)i + 24) : -*(double*)((byte*)i + 24);
            if (bottleneck > tr) {
                bottleneck = tr;
            }
        }
        *(double*)(*(byte**)((byte*)middle + 8) + 16) += bottleneck;
        *(double*)((byte*)middle + 16) -= bottleneck;
        // Pushes the bottleneck along the same path. The arc along the flow loses that much
        // residual and its reverse gains it. A child whose arc is left at exactly 0.0 is orphaned,
        // and so is a root whose terminal capacity reaches 0.0, so several orphans can come from
        // one augmentation.
        for (int side = 0; side < 2; side++) {
            i = side == 0 ? *(Graph.node_st**)*(Graph.arc_st**)((byte*)middle + 8) : *(Graph.node_st**)middle;
            while ((int)(a = *(Graph.arc_st**)((byte*)i + 4)) != 100) {
                Graph.arc_st* r = side == 0 ? *(Graph.arc_st**)((byte*)a + 8) : a;
                Graph.arc_st* f = side == 0 ? a : *(Graph.arc_st**)((byte*)a + 8);
                *(double*)((byte*)f + 16) += bottleneck;
                *(double*)((byte*)r + 16) -= bottleneck;
                Graph.node_st* next = *(Graph.node_st**)a;
                if (*(double*)((byte*)r + 16) == 0.0) {
                    SetOrphan(c, i);
                }
                i = next;
            }
            *(double*)((byte*)i + 24) += side == 0 ? -bottleneck : bottleneck;
            if (*(double*)((byte*)i + 24) == 0.0) {
                SetOrphan(c, i);
            }
        }
        *(double*)((byte*)c + 16) += bottleneck;
    }

    // One routine for both trees: the residual arc towards the orphan is the sister for a source orphan, the arc itself for a sink one.
    internal static void ProcessOrphan(Graph* c, Graph.node_st* i) {
        // A candidate parent j must be in i's tree, have a parent itself, and leave residual
        // capacity towards i. The one with the shortest distance to its terminal wins; stored
        // distances count only when their time stamp equals the current time at +48.
        short sink = *(short*)((byte*)i + 20);
        int time = *(int*)((byte*)c + 48);
        Graph.arc_st* a0;
        Graph.arc_st* a0_min = null;
        Graph.arc_st* a;
        Graph.node_st* j;
        int d_min = int.MaxValue;
        for (a0 = *(Graph.arc_st**)i; a0 != null; a0 = *(Graph.arc_st**)((byte*)a0 + 4)) {
            Graph.arc_st* r = sink != 0 ? a0 : *(Graph.arc_st**)((byte*)a0 + 8);
            j = *(Graph.node_st**)a0;
            if (*(double*)((byte*)r + 16) == 0.0 || *(short*)((byte*)j + 20) != sink || *(int*)((byte*)j + 4) == 0) {
                continue;
            }
            // Walks up from j counting steps. A node stamped this round adds its stored distance
            // and ends the walk. A node whose parent field is 100 ends it, stamped with distance
            // 1. A path that meets an orphan (101) is rejected with d set to int.MaxValue.
            int d = 0;
            while (true) {
                if (*(int*)((byte*)j + 12) == time) {
                    d += *(int*)((byte*)j + 16);
                    break;
                }
                a = *(Graph.arc_st**)((byte*)j + 4);
                d++;
                if ((int)a == 100) {
                    *(int*)((byte*)j + 12) = time;
                    *(int*)((byte*)j + 16) = 1;
                    break;
                }
                if ((int)a == 101) {
                    d = int.MaxValue;
                    break;
                }
                j = *(Graph.node_st**)a;
            }
            if (d < int.MaxValue) {
                if (d < d_min) {
                    a0_min = a0;
                    d_min = d;
                }
                // Stamps the valid path so later walks stop early. For j1 -> j2 -> root, the walk
                // yields d = 2, so j1 gets distance 2, and the loop stops at j2, already stamped
                // with 1.
                for (j = *(Graph.node_st**)a0; *(int*)((byte*)j + 12) != time; j = *(Graph.node_st**)*(Graph.arc_st**)((byte*)j + 4)) {
                    *(int*)((byte*)j + 12) = time;
                    *(int*)((byte*)j + 16) = d--;
                }
            }
        }
        *(Graph.arc_st**)((byte*)i + 4) = a0_min;
        // i hangs under a0_min with a distance one more than that neighbour's.
        if (a0_min != null) {
            *(int*)((byte*)i + 12) = time;
            *(int*)((byte*)i + 16) = d_min + 1;
            return;
        }
        *(int*)((byte*)i + 12) = 0;
        for (a0 = *(Graph.arc_st**)i; a0 != null; a0 = *(Graph.arc_st**)((byte*)a0 + 4)) {
            j = *(Graph.node_st**)a0;
            a = *(Graph.arc_st**)((byte*)j + 4);
            if (*(short*)((byte*)j + 20) != sink || a == null) {
                continue;
            }
            Graph.arc_st* r = sink != 0 ? a0 : *(Graph.arc_st**)((byte*)a0 + 8);
            if (*(double*)((byte*)r + 16) != 0.0) {
                GraphSetActive(c, j);
            }
            if ((int)a != 100 && (int)a != 101 && *(Graph.node_st**)a == i) {
                SetOrphan(c, j);
            }
        }
    }

    internal static double GraphMaxflow(Graph* c) {
        Graph.node_st* i;
        Graph.node_st* j;
        Graph.node_st* current = null;
        Graph.arc_st* a;
        // The orphan-record allocator (128 records a chunk) exists only for this call; it is
        // destroyed and its pointer cleared before returning.
        NodePtrBlock* nodeptrs = (NodePtrBlock*)@new(16U);
        if (nodeptrs == null) {
            ThrowBadAlloc();
        }
        *(NodePtrBlock**)((byte*)c + 8) = NodePtrBlockInit(nodeptrs, 128);
        GraphMaxflowInit(c);
        *(int*)((byte*)c + 44) = 0;
        while (true) {
            // The node that last found a path is grown again first. Its active marker, set to
            // itself outside the queue, is cleared here, and the node is dropped if orphan
            // processing left it free.
            i = current;
            if (i != null) {
                *(int*)((byte*)i + 8) = 0;
                if (*(int*)((byte*)i + 4) == 0) {
                    i = null;
                }
            }
            if (i == null) {
                i = GraphNextActive(c);
                if (i == null) {
                    break;
                }
            }
            short sink = *(short*)((byte*)i + 20);
            // Tries each arc of i with residual capacity away from i's terminal (the arc for the
            // source tree, its sister for the sink tree). A free head joins i's tree with i as
            // parent. A head in the other tree ends the scan. A same-tree head stamped no later
            // and farther from the terminal is re-hung under i.
            for (a = *(Graph.arc_st**)i; a != null; a = *(Graph.arc_st**)((byte*)a + 4)) {
                Graph.arc_st* sister = *(Graph.arc_st**)((byte*)a + 8);
                if (*(double*)((byte*)(sink != 0 ? sister : a) + 16) == 0.0) {
                    continue;
                }
                j = *(Graph.node_st**)a;
                if (*(int*)((byte*)j + 4) == 0) {
                    *(short*)((byte*)j + 20) = sink;
                    *(Graph.arc_st**)((byte*)j + 4) = sister;
                    *(int*)((byte*)j + 12) = *(int*)((byte*)i + 12);
                    *(int*)((byte*)j + 16) = *(int*)((byte*)i + 16) + 1;
                    GraphSetActive(c, j);
                } else if (*(short*)((byte*)j + 20) != sink) {
                    // For a sink-tree i the joining arc becomes its sister, so Augment always gets
                    // it directed from the source tree to the sink tree.
                    if (sink != 0) {
                        a = sister;
                    }
                    break;
                } else if (*(int*)((byte*)j + 12) <= *(int*)((byte*)i + 12) && *(int*)((byte*)j + 16) > *(int*)((byte*)i + 16)) {
                    // shorter path to the terminal through i
                    *(Graph.arc_st**)((byte*)j + 4) = sister;
                    *(int*)((byte*)j + 12) = *(int*)((byte*)i + 12);
                    *(int*)((byte*)j + 16) = *(int*)((byte*)i + 16) + 1;
                }
            }
            *(int*)((byte*)c + 48) += 1;
            // The time counter at +48 was just advanced, which makes every stamp from earlier
            // rounds stale for ProcessOrphan. A scan that ran out of arcs without meeting the
            // other tree drops i from the active set.
            if (a == null) {
                current = null;
                continue;
            }
            // keep i marked active outside the queues so it is grown again first
            *(Graph.node_st**)((byte*)i + 8) = i;
            current = i;
            Augment(c, a);
            Graph.nodeptr_st* np;
            // Orphans are taken from the head of the list. Clearing the tail once the head becomes
            // null keeps SetOrphan from linking onto a record already handed back to the
            // allocator. Processing one orphan may append others, and the loop runs until none
            // remain.
            while ((np = *(Graph.nodeptr_st**)((byte*)c + 40)) != null) {
                *(Graph.nodeptr_st**)((byte*)c + 40) = *(Graph.nodeptr_st**)((byte*)np + 4);
                if (*(int*)((byte*)c + 40) == 0) {
                    *(int*)((byte*)c + 44) = 0;
                }
                j = *(Graph.node_st**)np;
                NodePtrBlockDelete(*(NodePtrBlock**)((byte*)c + 8), np);
                ProcessOrphan(c, j);
            }
        }
        NodePtrBlockDeletingDestroy(*(NodePtrBlock**)((byte*)c + 8), 1U);
        *(int*)((byte*)c + 8) = 0;
        return *(double*)((byte*)c + 16);
    }
}
