using System;

unsafe internal partial class Module1
{
    internal static double ape(Matrix* c, int row, int col) { throw new NotImplementedException(); }
    internal static void aos(Matrix* c) { throw new NotImplementedException(); }
    internal static void* awm(Picture* c, uint A_0) { throw new NotImplementedException(); }
}
