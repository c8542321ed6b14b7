using System;

unsafe internal partial class Module1
{
    internal static Graph.node_st* bip(mh* c, int num) { throw new NotImplementedException(); }
    internal static Graph.arc_st* bis(mi* c, int num) { throw new NotImplementedException(); }
    internal static Graph.node_st* bjh(mh* c) { throw new NotImplementedException(); }
    internal static void bio(mh* c) { throw new NotImplementedException(); }
    internal static void bir(mi* c) { throw new NotImplementedException(); }
    internal static void bjj(mj* c) { throw new NotImplementedException(); }
    internal static void bix(Graph* c, Graph.node_st* i) { throw new NotImplementedException(); }
    internal static double bjd(Graph* c) { throw new NotImplementedException(); }
}
