using System;

unsafe internal partial class Module1
{
    internal static uint sk = uint.MaxValue;
    internal static bool alg;
    internal static bool alh;
    internal static bool ali;
    internal static int alj;
    internal static bool alr;
    internal static uint alv;
    internal static delegate*<void>* alw;
    internal static delegate*<void>* alx;
    internal static __enative_startup_state __native_startup_state;
    internal static uint __native_dllmain_reason = uint.MaxValue;

    internal static void ara(std.dd* c, uint _Newsize) { throw new NotImplementedException(); }
    internal static void arm(std.dp* c, uint _Newsize) { throw new NotImplementedException(); }
    internal static void ard(std.dd* c) { throw new NotImplementedException(); }
    internal static void arc(std.dd* c) { throw new NotImplementedException(); }
    internal static void asg(std.dp* c) { throw new NotImplementedException(); }
    internal static void aro(std.dp* c) { throw new NotImplementedException(); }
    internal static uint arz(std.dd* c) { throw new NotImplementedException(); }
    internal static uint ase(std.dp* c) { throw new NotImplementedException(); }
    internal static void asa(std.dd* c, uint _Newsize, uint _Oldlen) { throw new NotImplementedException(); }
    internal static void asf(std.dp* c, uint _Newsize, uint _Oldlen) { throw new NotImplementedException(); }
    internal static void aqc(std.dd* c, bool _Built, uint _Newsize) { throw new NotImplementedException(); }
    internal static void aql(std.dp* c, bool _Built, uint _Newsize) { throw new NotImplementedException(); }
    internal static void apo(std.dd* c) { throw new NotImplementedException(); }
    internal static std.dd* apn(std.dd* c, std.dd* _Right) { throw new NotImplementedException(); }
    internal static std.dd* aqy(std.dd* c, sbyte* _Ptr) { throw new NotImplementedException(); }
    internal static int azo(std.dd* c, uint _Off, uint _N0, sbyte* _Ptr, uint _Count) { throw new NotImplementedException(); }
    internal static void amq(std._Iterator_base12* c, std._Iterator_base12* _Right) { throw new NotImplementedException(); }
    internal static void amr(std._Iterator_base12* c) { throw new NotImplementedException(); }
    internal static std.ff* aps(std.ff* c, std.ff* _Right) { throw new NotImplementedException(); }
    internal static std.fi* aqw(std.fi* c, std.fi* _Right) { throw new NotImplementedException(); }
    internal static void auh(std.fk* c, sbyte** _Ptr, sbyte** _V0) { throw new NotImplementedException(); }
    internal static void auj(std.fs* c, char** _Ptr, char** _V0) { throw new NotImplementedException(); }
    internal static void axj(std.ju* c) { throw new NotImplementedException(); }
    internal static uint azy(std.ju* c) { throw new NotImplementedException(); }
    internal static void bab(std.ju* c) { throw new NotImplementedException(); }
    internal static void baa(std.ju* c, uint _Count) { throw new NotImplementedException(); }
    internal static void bbj(std.ka* c, std.dd* _Ptr, std.dd* _V0) { throw new NotImplementedException(); }
    internal static void bbi(std.ka* c, std.dd* _Ptr, std.dd* _V0) { throw new NotImplementedException(); }
    internal static void bbs(std.ka* c, std.dd* _Ptr, std.dd* _V0) { throw new NotImplementedException(); }
    internal static std.dd* bbl(std.dd* _First, std.dd* _Last, std.dd* _Dest, std.jx* _Al, std.dd* A_4, std._Nonscalar_ptr_iterator_tag A_5) { throw new NotImplementedException(); }
    internal static void anb(std.error_category* c) { throw new NotImplementedException(); }
    internal static std.error_category* aof() { throw new NotImplementedException(); }
    internal static std.error_category* aog() { throw new NotImplementedException(); }
    internal static void blb(b.LanguageSupport* c) { throw new NotImplementedException(); }
    internal static void bkn() { throw new NotImplementedException(); }
    internal static bool bkj() { throw new NotImplementedException(); }
    internal static bool bkk() { throw new NotImplementedException(); }
    internal static void ble() { throw new NotImplementedException(); }
    internal static object bls() { throw new NotImplementedException(); }
    internal static void blr(object value) { throw new NotImplementedException(); }
    internal static void blt() { throw new NotImplementedException(); }
    internal static void _exit_callback() { throw new NotImplementedException(); }
    internal static void _app_exit_callback() { throw new NotImplementedException(); }
}

namespace b {
    internal class ModuleUninitializer {
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        internal void AddHandler(EventHandler handler) { throw new NotImplementedException(); }
    }
}
