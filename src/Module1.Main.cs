using System;

unsafe internal partial class Module1
{
    internal static int Main(string[] args) { throw new NotImplementedException(); }
}
