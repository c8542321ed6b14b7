using System;

unsafe internal partial class Module1
{
    internal static void beg(GCoptimization* c) { throw new NotImplementedException(); }
    internal static double bec(GCoptimization* c) { throw new NotImplementedException(); }
    internal static double bem(GCoptimization* c) { throw new NotImplementedException(); }
    internal static double beo(GCoptimization* c) { throw new NotImplementedException(); }
    internal static double bdd(GCoptimization.DataCostFnFromArray* c, int s, int l) { throw new NotImplementedException(); }
    internal static double bdf(GCoptimization.DataCostFnFromFunction* c, int s, int l) { throw new NotImplementedException(); }
    internal static double bdh(GCoptimization.DataCostFnFromFunctionExtra* c, int s, int l) { throw new NotImplementedException(); }
    internal static void bdy(GCoptimization* c, double* smoothArray) { throw new NotImplementedException(); }
    internal static void bez(GCoptimizationGridGraph* c, double* vCosts, double* hCosts) { throw new NotImplementedException(); }
    internal static void bfn(GCoptimization3DGridGraph* c, double* vCosts, double* hCosts, double* tCosts) { throw new NotImplementedException(); }
    internal static void bgr(GCoptimizationGeneralGraph* c) { throw new NotImplementedException(); }
}
