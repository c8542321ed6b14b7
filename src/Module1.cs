/*
 * Provides the native support layer for a program that works on pixel buffers, frame sequences and
 * graph-cut labelling. Flat helpers treat raw memory as strings, string vectors, pictures, picture
 * lists, videos, matrices and a max-flow graph by reading and writing fixed byte offsets. Most
 * take the object as a pointer c and return it, so construction, copying and destruction are
 * chained calls, and each owner frees only the buffers it allocated. The labelling part turns
 * energies into graph nodes, terminal weights and edges, runs max-flow, reads segments back, and
 * loops expansion or swap rounds until the energy stops falling. The module part tracks start-up
 * state in fixed-address statics, counts domain initializations, keeps a reference-counted lock
 * object behind a GC handle and grows pointer-encoded at-exit tables under that lock. DEBUG is
 * defined so the Debug.Assert checks in the teardown and lock code are compiled in.
 */
#define DEBUG
using System;
using System.Threading;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

unsafe internal partial class Module1
{
    /// <summary>
    /// Set to 1 by the first OnDomainUnload call that gets through Interlocked.Exchange, so exit
    /// callbacks and the default-domain uninitializer run at most once per load; ClearUninitStarted
    /// puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitStarted;
    /// <summary>
    /// Progress markers for the native, process, domain and vtable start-up stages; the Reset
    /// methods below return each one to Uninitialized so a later load starts from scratch.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State nativeInitState;
    /// <summary>
    /// Cleared by ClearProcessInitialized; nothing else in this class sets it.
    /// </summary>
    [FixedAddressValueType]
    internal static bool processInitialized;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State processInitState;
    /// <summary>
    /// OnDomainUnload does nothing while this is 0, so an unload event that arrives before domain
    /// set-up finished runs no callbacks.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainInitialized;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State domainInitState;
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State vtablesInitState;
    /// <summary>
    /// Capacity of the per-domain at-exit table, counted in entries; _initatexit_app_domain starts
    /// it at 32, matching its 128-byte allocation at four bytes per entry.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Start and next-free slot of the per-domain at-exit table, both kept only in EncodePointer
    /// form; equal values mean the table is empty, and both must be decoded before any arithmetic.
    /// </summary>
    [FixedAddressValueType]
    internal static void** __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static void** __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value for the lock; GetLockHandle turns it back into a handle, and null means
    /// no handle is held.
    /// </summary>
    [FixedAddressValueType]
    internal static void* lockHandle;
    /// <summary>
    /// Number of InitializeLock calls not yet matched by ReleaseLock; AddLockRef creates the lock
    /// object when none exists and ReleaseLockRef frees it when this returns to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Kernel32 pointer encoding pair: the at-exit tables store their bounds only in encoded form,
    /// so every read goes through DecodePointer and every write through EncodePointer, and mixing
    /// raw and encoded values corrupts the table.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    public extern static void* DecodePointer(void* Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    public extern static void* EncodePointer(void* Ptr);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint _mainCRTStartup();

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std._Container_base12* ContainerBaseInit(std._Container_base12* c);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ContainerBaseRelease(std._Container_base12* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ContainerBaseOrphanAll(std._Container_base12* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.locale.id* LocaleIdInit(std.locale.id* c, uint _Val);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IosBaseCheck(std.ios_base* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int IosBaseFlags(std.ios_base* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern long IosBaseWidth(std.ios_base* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern long IosBaseWidth(std.ios_base* c, long _Newwidth);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void IosSetState(std.basic_ios_char* c, int _State, [MarshalAs(UnmanagedType.U1)] bool _Reraise);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.basic_streambuf_char* IosRdbuf(std.basic_ios_char* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.basic_ostream_char* OstreamInsert(std.basic_ostream_char* c, double _Val);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.basic_ostream_char* OstreamFlush(std.basic_ostream_char* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int StreamBufPutc(std.basic_streambuf_char* c, sbyte _Ch);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte IosFill(std.basic_ios_char* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.basic_ostream_char* IosTie(std.basic_ios_char* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void OstreamOsfx(std.basic_ostream_char* c);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern long StreamBufPutn(std.basic_streambuf_char* c, sbyte* _Ptr, long _Count);

    [DllImport("msvcrt", EntryPoint = "malloc")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* @new(uint _Size);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxQueryExceptionSize();

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxDetectRethrow(void* ppExcept);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _CxxThrowException(void* pExceptionObject, _s__ThrowInfo* pThrowInfo);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void __CxxUnregisterExceptionObject(void* pStorage, int rethrow);

    [DllImport("msvcrt", EntryPoint = "free")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void delete(void* _Ptr);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxExceptionFilter(void* ppExcept, void* pType, int adjectives, void* pBuildObj);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void DestroyExceptionObject(void* pExceptionObject);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxRegisterExceptionObject(void* ppExcept, void* pStorage);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint strlen(sbyte* _Str);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern double pow(double _X, double _Y);

    /// <summary>
    /// NewArray is malloc as well; the picture buffers it hands out are released with delete, and
    /// its result is used as returned.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "malloc")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* NewArray(uint _Size);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* memmove(void* _Dst, void* _Src, uint _Size);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void __ExceptionPtrCopy(void* _Dest, void* _Src);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool UncaughtException();

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ThrowLengthError(sbyte* _Message);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std._Lockit* LockitInit(std._Lockit* c, int _Kind);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void LockitRelease(std._Lockit* c);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ThrowOutOfRange(sbyte* _Message);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.exception* ExceptionCopy(std.exception* c, std.exception* _Right);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ExceptionDestroy(std.exception* c);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ThrowBadAlloc();

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* GenericErrorName(int _Errval);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void InvalidParameterWide(char* _Expression, char* _File, uint _Line);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.fpos_int* FposInit(std.fpos_int* c, long _Off);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* SystemErrorName(int _Errval);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* memcpy(void* _Dst, void* _Src, uint _Size);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern double fabs(double _X);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int fclose(_iobuf* _File);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int abs(int _X);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint fwrite(void* _Str, uint _Size, uint _Count, _iobuf* _File);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern double floor(double _X);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* memset(void* _Dst, int _Val, uint _Size);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern _iobuf* fopen(sbyte* _Filename, sbyte* _Mode);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* strncpy(sbyte* _Dest, sbyte* _Source, uint _Count);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern double ceil(double _X);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* strcat(sbyte* _Dest, sbyte* _Source);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _wassert(char* _Message, char* _File, uint _Line);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std._Iterator_base12** ContainerBaseFirstIterator(std._Container_base12* c);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ContainerBaseSwap(std._Container_base12* c, std._Container_base12* _Right);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.basic_ostream_char* OstreamInsert(std.basic_ostream_char* c, int _Val);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void exit(int _Code);

    [DllImport("KERNEL32.dll")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int FindNextFileA(void* hFindFile, _WIN32_FIND_DATAA* lpFindFileData);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern double exp(double _X);

    [DllImport("KERNEL32.dll")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* FindFirstFileA(sbyte* lpFileName, _WIN32_FIND_DATAA* lpFindFileData);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int strcmp(sbyte* _Str1, sbyte* _Str2);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* memchr(void* _Buf, int _Val, uint _MaxCount);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern double log(double _X);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int memcmp(void* _Buf1, void* _Buf2, uint _Size);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern double sqrt(double _X);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* itoa(int _Value, sbyte* _Dest, int _Radix);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern long _time64(long* _Time);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void srand(uint _Seed);

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int rand();

    [DllImport("msvcrt")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern double atof(sbyte* _String);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _amsg_exit(int rterrnum);

    [DllImport("stubs")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Sleep(uint dwMilliseconds);

    [DllImport("stubs")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* pExPtrs);

    /// <summary>
    /// terminate is bound to abort, so FilterNativeException ends the process at once without
    /// running any further unwinding.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "abort")]
    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void terminate();

    /// <summary>
    /// Behaves as an assignment operator: copies _Rhs into c through __ExceptionPtrCopy and returns
    /// c so calls can chain.
    /// </summary>
    [SpecialName]
    internal static std.exception_ptr* ExceptionPtrAssign(std.exception_ptr* c, std.exception_ptr* _Rhs) {
        __ExceptionPtrCopy(c, _Rhs);
        return c;
    }

    /// <summary>
    /// _N counts wide characters; memcpy needs bytes, so the count is doubled because each char is
    /// two bytes, and the doubled value must still fit in a uint.
    /// </summary>
    internal static char* wmemcpy(char* _S1, char* _S2, uint _N) {
        return (char*)memcpy(_S1, _S2, _N * 2U);
    }

    /// <summary>
    /// Same doubling as wmemcpy, but memmove tolerates overlapping ranges, which WideMove relies on
    /// when a tail is shifted inside one buffer.
    /// </summary>
    internal static char* wmemmove(char* _S1, char* _S2, uint _N) {
        return (char*)memmove(_S1, _S2, _N * 2U);
    }

    /// <summary>
    /// Placement form: allocates nothing and returns _Where, so the caller supplies the storage an
    /// object is built in.
    /// </summary>
    internal static void* @new(uint _Size, void* _Where) {
        return _Where;
    }

    internal static void delete(void* _Ptr, void* _Where) {
    }

    /// <summary>
    /// A zero count returns _First1 without calling wmemcpy, so null or dangling pointers are
    /// harmless when nothing is copied; otherwise the destination comes back from memcpy.
    /// </summary>
    internal static char* WideCopy(char* _First1, char* _First2, uint _Count) {
        char* result;
        if (_Count == 0U) {
            result = _First1;
        } else {
            result = wmemcpy(_First1, _First2, _Count);
        }
        return result;
    }

    /// <summary>
    /// Overlap-tolerant twin of WideCopy; WideStringErase uses it to slide the tail of a string
    /// left over the erased part.
    /// </summary>
    internal static char* WideMove(char* _First1, char* _First2, uint _Count) {
        char* result;
        if (_Count == 0U) {
            result = _First1;
        } else {
            result = wmemmove(_First1, _First2, _Count);
        }
        return result;
    }

    internal static void WideAssign(char* _Left, char* _Right) {
        *_Left = *_Right;
    }

    /// <summary>
    /// The empty string short-circuits: when the first byte is the terminator the result is 0
    /// without a strlen call.
    /// </summary>
    internal static uint CharLength(sbyte* _First) {
        uint result;
        if (*_First == 0) {
            result = 0U;
        } else {
            result = strlen(_First);
        }
        return result;
    }

    /// <summary>
    /// Byte twin of WideCopy through memcpy, so source and destination must not overlap; use
    /// CharMove when they can.
    /// </summary>
    internal static sbyte* CharCopy(sbyte* _First1, sbyte* _First2, uint _Count) {
        sbyte* result;
        if (_Count == 0U) {
            result = _First1;
        } else {
            result = (sbyte*)memcpy(_First1, _First2, _Count);
        }
        return result;
    }

    /// <summary>
    /// Overlap-tolerant byte move; StringErase and StringInsert use it to shift characters within
    /// one buffer in either direction.
    /// </summary>
    internal static sbyte* CharMove(sbyte* _First1, sbyte* _First2, uint _Count) {
        sbyte* result;
        if (_Count == 0U) {
            result = _First1;
        } else {
            result = (sbyte*)memmove(_First1, _First2, _Count);
        }
        return result;
    }

    internal static void CharAssign(sbyte* _Left, sbyte* _Right) {
        *_Left = *_Right;
    }

    /// <summary>
    /// Compares the two pointed-to ints, not the pointers, so two different addresses holding the
    /// same value are equal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IntEquals(int* _Left, int* _Right) {
        bool result;
        if (*_Left == *_Right) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    internal static int EofValue() {
        return -1;
    }

    /// <summary>
    /// Zeroes the two 4-byte words at offsets 0 and 4, the full extent of the proxy as laid out
    /// here.
    /// </summary>
    internal static std._Container_proxy* ContainerProxyInit(std._Container_proxy* c) {
        *(int*)c = 0;
        *(int*)((byte*)c + 4) = 0;
        return c;
    }

    /// <summary>
    /// Both words are zeroed first so the new iterator starts unattached, then IteratorBaseAttach
    /// links it to whatever _Right is attached to.
    /// </summary>
    [SpecialName]
    internal static std._Iterator_base12* IteratorBaseCopy(std._Iterator_base12* c, std._Iterator_base12* _Right) {
        *(int*)c = 0;
        *(int*)((byte*)c + 4) = 0;
        IteratorBaseAttach(c, _Right);
        return c;
    }

    [SpecialName]
    internal static std.dc* DcCopy(std.dc* c, std.dc* _Right) {
        return c;
    }

    /// <summary>
    /// Destruction walks down the exception chain by casting: system_error to runtime_error to
    /// exception, ending in ExceptionDestroy; ios_base failure enters this chain through
    /// SystemErrorDestroy.
    /// </summary>
    internal static void RuntimeErrorDestroy(std.runtime_error* c) {
        ExceptionDestroy((std.exception*)c);
    }

    /// <summary>
    /// Categories compare by address only, so two distinct category objects are never equal even if
    /// they describe the same errors.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CategoryEquals(std.error_category* c, std.error_category* _Right) {
        bool result;
        if (c == _Right) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// error_code layout used here: the int value at offset 0 and the category pointer at offset 4;
    /// error_condition uses the same two slots, as ErrorConditionInit shows.
    /// </summary>
    internal static int ErrorCodeValue(std.error_code* c) {
        return *(int*)c;
    }

    internal static std.error_category* ErrorCodeCategory(std.error_code* c) {
        return *(std.error_category**)((byte*)c + 4);
    }

    /// <summary>
    /// Fills the same value-then-category layout that ErrorConditionValue and
    /// ErrorConditionCategory read back.
    /// </summary>
    internal static std.error_condition* ErrorConditionInit(std.error_condition* c, int _Val, std.error_category* _Cat) {
        *(int*)c = _Val;
        *(std.error_category**)((byte*)c + 4) = _Cat;
        return c;
    }

    internal static int ErrorConditionValue(std.error_condition* c) {
        return *(int*)c;
    }

    internal static std.error_category* ErrorConditionCategory(std.error_condition* c) {
        return *(std.error_category**)((byte*)c + 4);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ErrorConditionEquals(std.error_condition* c, std.error_condition* _Right) {
        bool result;
        if (CategoryEquals(ErrorConditionCategory(c), ErrorConditionCategory(_Right)) && ErrorConditionValue(c) == ErrorConditionValue(_Right)) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// The default condition keeps the error number and pairs it with c itself, so the result
    /// compares equal to other conditions only in that same category.
    /// </summary>
    internal static std.error_condition* CategoryDefaultCondition(std.error_category* c, std.error_condition* _Ret, int _Errval) {
        ErrorConditionInit(_Ret, _Errval, c);
        return _Ret;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CategoryEquivalent(std.error_category* c, std.error_code* _Code, int _Errval) {
        bool result;
        if (CategoryEquals(c, ErrorCodeCategory(_Code)) && ErrorCodeValue(_Code) == _Errval) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    internal static void SystemErrorDestroy(std.system_error* c) {
        RuntimeErrorDestroy((std.runtime_error*)c);
    }

    /// <summary>
    /// The iostream and system categories tear down through the generic category, which ends in
    /// ErrorCategoryDestroy.
    /// </summary>
    internal static void GenericCategoryDestroy(std._Generic_error_category* c) {
        ErrorCategoryDestroy((std.error_category*)c);
    }

    internal static void IostreamCategoryDestroy(std._Iostream_error_category* c) {
        GenericCategoryDestroy((std._Generic_error_category*)c);
    }

    /// <summary>
    /// Chooses the category by whether GenericErrorName has a name for _Errval: a non-null name
    /// moves the condition into the generic category, otherwise it stays in the system category;
    /// the number itself is never changed.
    /// </summary>
    internal static std.error_condition* SystemCategoryDefaultCondition(std._System_error_category* c, std.error_condition* _Ret, int _Errval) {
        std.error_condition* result;
        if (GenericErrorName(_Errval) != null) {
            ErrorConditionInit(_Ret, _Errval, GenericCategory());
            result = _Ret;
        } else {
            ErrorConditionInit(_Ret, _Errval, SystemCategory());
            result = _Ret;
        }
        return result;
    }

    internal static void SystemCategoryDestroy(std._System_error_category* c) {
        GenericCategoryDestroy((std._Generic_error_category*)c);
    }

    internal static void IosFailureDestroy(std.ios_base.failure* c) {
        SystemErrorDestroy((std.system_error*)c);
    }

    /// <summary>
    /// Each of these exception records begins with a message string at offset 0, so destroying one
    /// means destroying that string and copying one means copying it.
    /// </summary>
    internal static void IndexOutOfBoundsDestroy(IndexOutOfBoundsException* c) {
        StringDestroy((std.basic_string_char*)c);
    }

    internal static void IncompatibleMatricesDestroy(IncompatibleMatricesException* c) {
        StringDestroy((std.basic_string_char*)c);
    }

    internal static void NotInvertibleMatrixDestroy(NotInvertibleMatrixException* c) {
        StringDestroy((std.basic_string_char*)c);
    }

    /// <summary>
    /// Zeroes the word at offset 0 and the row and column counts at 4 and 8 that MatrixRows and
    /// MatrixCols read, so a fresh matrix reports 0 by 0.
    /// </summary>
    internal static Matrix* MatrixInit(Matrix* c) {
        *(int*)((byte*)c + 4) = 0;
        *(int*)((byte*)c + 8) = 0;
        *(int*)c = 0;
        return c;
    }

    /// <summary>
    /// Runs the destructor, then frees the object's own storage only when bit 0 of flags is set;
    /// with that bit clear it only destroys, for objects whose memory lives elsewhere. c is
    /// returned either way, so after a freeing call it must not be used.
    /// </summary>
    internal static void* MatrixDeletingDestroy(Matrix* c, uint flags) {
        MatrixDestroy(c);
        if ((flags & 1U) != 0U) {
            delete(c);
        }
        return c;
    }

    /// <summary>
    /// Copying these exception records copies the message string at offset 0 through StringCopy;
    /// nothing else in the record is touched.
    /// </summary>
    [SpecialName]
    internal static NotInvertibleMatrixException* NotInvertibleMatrixCopy(NotInvertibleMatrixException* c, NotInvertibleMatrixException* src) {
        StringCopy((std.basic_string_char*)c, (std.basic_string_char*)src);
        return c;
    }

    [SpecialName]
    internal static IndexOutOfBoundsException* IndexOutOfBoundsCopy(IndexOutOfBoundsException* c, IndexOutOfBoundsException* src) {
        StringCopy((std.basic_string_char*)c, (std.basic_string_char*)src);
        return c;
    }

    [SpecialName]
    internal static IncompatibleMatricesException* IncompatibleMatricesCopy(IncompatibleMatricesException* c, IncompatibleMatricesException* src) {
        StringCopy((std.basic_string_char*)c, (std.basic_string_char*)src);
        return c;
    }

    /// <summary>
    /// Returns the live character pointer, inline or heap, as chosen by StringPtr.
    /// </summary>
    internal static sbyte* StringCStr(std.basic_string_char* c) {
        return StringPtr((std._String_val_char*)c);
    }

    /// <summary>
    /// Iterator destruction passes down through the const iterator and ends in IteratorBaseDetach,
    /// which unlinks the iterator from its container.
    /// </summary>
    internal static void StringIteratorDestroy(std._String_iterator_char* c) {
        StringConstIteratorDestroy((std._String_const_iterator_char*)c);
    }

    internal static void StringConstIteratorDestroy(std._String_const_iterator_char* c) {
        StringIteratorBaseDestroy((std._Iterator012_char*)c);
    }

    internal static void WideIteratorDestroy(std._String_iterator_wchar* c) {
        WideConstIteratorDestroy((std._String_const_iterator_wchar*)c);
    }

    [SpecialName]
    internal static std._Iterator012_char* StringIteratorBaseCopy(std._Iterator012_char* c, std._Iterator012_char* _Right) {
        IteratorBaseCopy((std._Iterator_base12*)c, (std._Iterator_base12*)_Right);
        return c;
    }

    internal static void StringIteratorBaseDestroy(std._Iterator012_char* c) {
        IteratorBaseDetach((std._Iterator_base12*)c);
    }

    internal static void WideConstIteratorDestroy(std._String_const_iterator_wchar* c) {
        WideIteratorBaseDestroy((std._Iterator012_wchar*)c);
    }

    internal static void WideIteratorBaseDestroy(std._Iterator012_wchar* c) {
        IteratorBaseDetach((std._Iterator_base12*)c);
    }

    /// <summary>
    /// Clamps the copy to what _Right holds past _Roff, throwing out-of-range when _Roff is past
    /// its end. Self-assignment cannot copy from the buffer it overwrites, so it trims in place:
    /// for "abcdef" with _Roff 1 and _Count 3, _Num is 3, erasing from 4 leaves "abcd", erasing the
    /// first character leaves "bcd". Otherwise the target grows first and the copy happens only
    /// when StringGrow reports a nonzero size.
    /// </summary>
    internal static std.basic_string_char* StringAssign(std.basic_string_char* c, std.basic_string_char* _Right, uint _Roff, uint _Count) {
        if (StringSize(_Right) < _Roff) {
            StringThrowOutOfRange(c);
        }
        uint _Num = StringSize(_Right) - _Roff;
        if (_Count < _Num) {
            _Num = _Count;
        }
        if (c == _Right) {
            StringErase(c, _Roff + _Num);
            StringErase(c, 0U, _Roff);
        } else {
            if (StringGrow(c, _Num, false)) {
                CharCopy(StringMutablePtr((std._String_val_char*)c), StringPtr((std._String_val_char*)_Right) + _Roff, _Num);
                StringSetSize(c, _Num);
            }
        }
        return c;
    }

    /// <summary>
    /// String layout used throughout: a 16-byte area at offset 4 holding either the characters or a
    /// heap pointer, the size at 20 and the capacity at 24, for 28 bytes per string.
    /// </summary>
    internal static uint StringSize(std.basic_string_char* c) {
        return *(uint*)((byte*)c + 20);
    }

    /// <summary>
    /// The allocators are stateless: construction and copying return the object untouched and only
    /// the allocate and deallocate helpers do work.
    /// </summary>
    internal static std.allocator_char* CharAllocatorInit(std.allocator_char* c) {
        return c;
    }

    internal static std._Wrap_alloc_char* GetCharAllocator(std._String_alloc_char* c, std._Wrap_alloc_char* _Ret) {
        CharAllocatorWrapInit(_Ret);
        return _Ret;
    }

    /// <summary>
    /// Capacity at offset 24 picks the storage: 16 or more means offset 4 holds a heap pointer,
    /// below 16 the characters live inline at offset 4. A string with capacity 15 stays inline; one
    /// with capacity 31 is read through the pointer.
    /// </summary>
    internal static sbyte* StringPtr(std._String_val_char* c) {
        sbyte* result;
        if (16U <= *(uint*)((byte*)c + 24)) {
            result = CharAddress(*(sbyte**)((byte*)c + 4));
        } else {
            result = (sbyte*)((byte*)c + 4);
        }
        return result;
    }

    internal static uint WideStringSize(std.basic_string_wchar* c) {
        return *(uint*)((byte*)c + 20);
    }

    internal static std.allocator_wchar* WideAllocatorInit(std.allocator_wchar* c) {
        return c;
    }

    internal static std._Wrap_alloc_wchar* GetWideAllocator(std._String_alloc_wchar* c, std._Wrap_alloc_wchar* _Ret) {
        WideAllocatorWrapInit(_Ret);
        return _Ret;
    }

    /// <summary>
    /// Wide strings switch to heap storage at capacity 8 instead of 16, because 8 two-byte chars
    /// fill the same 16-byte inline area.
    /// </summary>
    internal static char* WideStringPtr(std._String_val_wchar* c) {
        char* result;
        if (8U <= *(uint*)((byte*)c + 24)) {
            result = WideAddress(*(char**)((byte*)c + 4));
        } else {
            result = (char*)((byte*)c + 4);
        }
        return result;
    }

    /// <summary>
    /// Releasing the string value releases its container base, which handles the iterator
    /// bookkeeping tied to the string.
    /// </summary>
    internal static void StringValDestroy(std._String_val_char* c) {
        ContainerBaseRelease((std._Container_base12*)c);
    }

    internal static void WideStringValDestroy(std._String_val_wchar* c) {
        ContainerBaseRelease((std._Container_base12*)c);
    }

    [SpecialName]
    internal static std._Iterator012_wchar* WideIteratorBaseCopy(std._Iterator012_wchar* c, std._Iterator012_wchar* _Right) {
        IteratorBaseCopy((std._Iterator_base12*)c, (std._Iterator_base12*)_Right);
        return c;
    }

    /// <summary>
    /// Appends the whole of _Right: start offset 0 and npos as the count, which the four-argument
    /// form clamps to what _Right holds.
    /// </summary>
    internal static std.basic_string_char* StringAppend(std.basic_string_char* c, std.basic_string_char* _Right) {
        return StringAppend(c, _Right, 0U, npos);
    }

    /// <summary>
    /// Truncates to _Off characters, throwing out-of-range when _Off is past the current size; _Off
    /// equal to the size leaves the string as it is.
    /// </summary>
    internal static std.basic_string_char* StringErase(std.basic_string_char* c, uint _Off) {
        if (*(uint*)((byte*)c + 20) < _Off) {
            StringThrowOutOfRange(c);
        }
        StringSetSize(c, _Off);
        return c;
    }

    /// <summary>
    /// Removes _Count characters starting at _Off. When the count reaches the end, the string is
    /// simply cut at _Off; otherwise the tail is moved left. For "abcdef" with _Off 1 and _Count 2:
    /// _Num is 6 minus 2, or 4, and 4 minus 1, or 3 characters are moved from index 3 to index 1,
    /// giving "adef". A zero count changes nothing.
    /// </summary>
    internal static std.basic_string_char* StringErase(std.basic_string_char* c, uint _Off, uint _Count) {
        if (*(uint*)((byte*)c + 20) < _Off) {
            StringThrowOutOfRange(c);
        }
        uint _Num;
        if (*(uint*)((byte*)c + 20) - _Off <= _Count) {
            StringSetSize(c, _Off);
        } else {
            if (0U < _Count) {
                sbyte* _First = StringMutablePtr((std._String_val_char*)c) + _Off;
                _Num = *(uint*)((byte*)c + 20) - _Count;
                CharMove(_First, _First + _Count, _Num - _Off);
                StringSetSize(c, _Num);
            }
        }
        return c;
    }

    /// <summary>
    /// Makes room for _Newsize characters and reports whether anything is to be copied. Past the
    /// maximum it throws the length error; when capacity is short it reallocates while keeping the
    /// current size of content; with _Trim and a target below 16 it tidies back to the inline
    /// buffer keeping the smaller of the target and current size; a target of 0 empties the string.
    /// Callers copy only when this returns true, which is exactly when _Newsize is above 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringGrow(std.basic_string_char* c, uint _Newsize, [MarshalAs(UnmanagedType.U1)] bool _Trim) {
        if (StringMaxSize(c) < _Newsize) {
            StringThrowLengthError(c);
        }
        uint _Num;
        bool result;
        if (*(uint*)((byte*)c + 24) < _Newsize) {
            StringReallocate(c, _Newsize, *(uint*)((byte*)c + 20));
        } else {
            if (_Trim && _Newsize < 16U) {
                if (_Newsize < *(uint*)((byte*)c + 20)) {
                    _Num = _Newsize;
                } else {
                    _Num = *(uint*)((byte*)c + 20);
                }
                StringTidy(c, true, _Num);
            } else {
                if (_Newsize == 0U) {
                    StringSetSize(c, 0U);
                }
            }
        }
        if (0U < _Newsize) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Initializes the wrapper by initializing the allocator it contains; nothing is stored.
    /// </summary>
    internal static std._Wrap_alloc_char* CharAllocatorWrapInit(std._Wrap_alloc_char* c) {
        CharAllocatorInit((std.allocator_char*)c);
        return c;
    }

    internal static std._Wrap_alloc_char* CharAllocatorWrapInit(std._Wrap_alloc_char* c, std.allocator_char* _Right) {
        CharAllocatorInit((std.allocator_char*)c, _Right);
        return c;
    }

    /// <summary>
    /// Deallocation ignores _Count and frees the block through delete.
    /// </summary>
    internal static void CharDeallocate(std._Wrap_alloc_char* c, sbyte* _Ptr, uint _Count) {
        CharAllocatorDeallocate((std.allocator_char*)c, _Ptr, _Count);
    }

    /// <summary>
    /// Argument order is reversed on purpose: the copy is made from _Al into c by
    /// SelectCharAllocatorOnCopy, and c is returned.
    /// </summary>
    internal static std.allocator_char* SelectCharAllocator(std.allocator_char* c, std.allocator_char* _Al) {
        SelectCharAllocatorOnCopy(_Al, c);
        return c;
    }

    /// <summary>
    /// Same storage choice as StringPtr, returning a pointer the caller may write through.
    /// </summary>
    internal static sbyte* StringMutablePtr(std._String_val_char* c) {
        sbyte* result;
        if (16U <= *(uint*)((byte*)c + 24)) {
            result = CharAddress(*(sbyte**)((byte*)c + 4));
        } else {
            result = (sbyte*)((byte*)c + 4);
        }
        return result;
    }

    /// <summary>
    /// Wide twin of StringAssign, with the same clamp, the same in-place trim for self-assignment
    /// and the same copy only when WideStringGrow returns true.
    /// </summary>
    internal static std.basic_string_wchar* WideStringAssign(std.basic_string_wchar* c, std.basic_string_wchar* _Right, uint _Roff, uint _Count) {
        if (WideStringSize(_Right) < _Roff) {
            WideStringThrowOutOfRange(c);
        }
        uint _Num = WideStringSize(_Right) - _Roff;
        if (_Count < _Num) {
            _Num = _Count;
        }
        if (c == _Right) {
            WideStringErase(c, _Roff + _Num);
            WideStringErase(c, 0U, _Roff);
        } else {
            if (WideStringGrow(c, _Num, false)) {
                WideCopy(WideStringMutablePtr((std._String_val_wchar*)c), WideStringPtr((std._String_val_wchar*)_Right) + _Roff, _Num);
                WideStringSetSize(c, _Num);
            }
        }
        return c;
    }

    /// <summary>
    /// Truncates a wide string at _Off, throwing out-of-range when _Off is beyond the current size.
    /// </summary>
    internal static std.basic_string_wchar* WideStringErase(std.basic_string_wchar* c, uint _Off) {
        if (*(uint*)((byte*)c + 20) < _Off) {
            WideStringThrowOutOfRange(c);
        }
        WideStringSetSize(c, _Off);
        return c;
    }

    /// <summary>
    /// Wide twin of StringGrow; the tidy-to-inline branch applies below 8 characters, the wide
    /// inline limit.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool WideStringGrow(std.basic_string_wchar* c, uint _Newsize, [MarshalAs(UnmanagedType.U1)] bool _Trim) {
        if (WideStringMaxSize(c) < _Newsize) {
            WideStringThrowLengthError(c);
        }
        uint _Num;
        bool result;
        if (*(uint*)((byte*)c + 24) < _Newsize) {
            WideStringReallocate(c, _Newsize, *(uint*)((byte*)c + 20));
        } else {
            if (_Trim && _Newsize < 8U) {
                if (_Newsize < *(uint*)((byte*)c + 20)) {
                    _Num = _Newsize;
                } else {
                    _Num = *(uint*)((byte*)c + 20);
                }
                WideStringTidy(c, true, _Num);
            } else {
                if (_Newsize == 0U) {
                    WideStringSetSize(c, 0U);
                }
            }
        }
        if (0U < _Newsize) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    internal static std._Wrap_alloc_wchar* WideAllocatorWrapInit(std._Wrap_alloc_wchar* c) {
        WideAllocatorInit((std.allocator_wchar*)c);
        return c;
    }

    internal static void WideDeallocate(std._Wrap_alloc_wchar* c, char* _Ptr, uint _Count) {
        WideAllocatorDeallocate((std.allocator_wchar*)c, _Ptr, _Count);
    }

    /// <summary>
    /// Writable wide pointer, inline below capacity 8 and through the heap pointer at offset 4
    /// otherwise.
    /// </summary>
    internal static char* WideStringMutablePtr(std._String_val_wchar* c) {
        char* result;
        if (8U <= *(uint*)((byte*)c + 24)) {
            result = WideAddress(*(char**)((byte*)c + 4));
        } else {
            result = (char*)((byte*)c + 4);
        }
        return result;
    }

    /// <summary>
    /// String iterators copy through the const iterator and end in IteratorBaseCopy, which attaches
    /// the copy to _Right's container.
    /// </summary>
    [SpecialName]
    internal static std._String_iterator_char* StringIteratorCopy(std._String_iterator_char* c, std._String_iterator_char* _Right) {
        StringConstIteratorCopy((std._String_const_iterator_char*)c, (std._String_const_iterator_char*)_Right);
        return c;
    }

    [SpecialName]
    internal static std._String_iterator_wchar* WideIteratorCopy(std._String_iterator_wchar* c, std._String_iterator_wchar* _Right) {
        WideConstIteratorCopy((std._String_const_iterator_wchar*)c, (std._String_const_iterator_wchar*)_Right);
        return c;
    }

    /// <summary>
    /// Appends up to _Count characters of _Right starting at _Roff. The count is first clamped to
    /// what _Right holds, then checked against npos minus the current size so the new size cannot
    /// reach npos. The copy target is the old end, read from offset 20 before StringSetSize updates
    /// it; updating the size first would place the copy past the text. Example: "ab" plus "xyz"
    /// from _Roff 1 writes "yz" at index 2, giving size 4.
    /// </summary>
    internal static std.basic_string_char* StringAppend(std.basic_string_char* c, std.basic_string_char* _Right, uint _Roff, uint _Count) {
        if (StringSize(_Right) < _Roff) {
            StringThrowOutOfRange(c);
        }
        uint _Num = StringSize(_Right) - _Roff;
        if (_Num < _Count) {
            _Count = _Num;
        }
        if ((uint)((int)npos - *(int*)((byte*)c + 20)) <= _Count) {
            StringThrowLengthError(c);
        }
        if (0U < _Count) {
            _Num = *(uint*)((byte*)c + 20) + _Count;
            if (StringGrow(c, _Num, false)) {
                CharCopy(StringMutablePtr((std._String_val_char*)c) + *(int*)((byte*)c + 20), StringPtr((std._String_val_char*)_Right) + _Roff, _Count);
                StringSetSize(c, _Num);
            }
        }
        return c;
    }

    /// <summary>
    /// True when _Ptr points into the live characters, the range from the start up to but not
    /// including start plus size; null and the one-past-end address are outside.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringInside(std.basic_string_char* c, sbyte* _Ptr) {
        bool result;
        if (_Ptr == null || _Ptr < StringMutablePtr((std._String_val_char*)c) || StringMutablePtr((std._String_val_char*)c) + *(int*)((byte*)c + 20) <= _Ptr) {
            result = false;
        } else {
            result = true;
        }
        return result;
    }

    internal static std.allocator_char* SelectCharAllocatorOnCopy(std.allocator_char* c, std.allocator_char* _Ret) {
        CharAllocatorInit(_Ret, c);
        return _Ret;
    }

    /// <summary>
    /// Copying a stateless allocator copies nothing, so c is returned as is.
    /// </summary>
    [SpecialName]
    internal static std.allocator_char* CharAllocatorInit(std.allocator_char* c, std.allocator_char* _Right) {
        return c;
    }

    internal static void CharAllocatorDeallocate(std.allocator_char* c, sbyte* _Ptr, uint _Count) {
        delete(_Ptr);
    }

    /// <summary>
    /// Wide twin of the ranged StringErase: cut at _Off when the count reaches the end, otherwise
    /// slide the tail left with WideMove.
    /// </summary>
    internal static std.basic_string_wchar* WideStringErase(std.basic_string_wchar* c, uint _Off, uint _Count) {
        if (*(uint*)((byte*)c + 20) < _Off) {
            WideStringThrowOutOfRange(c);
        }
        uint _Num;
        if (*(uint*)((byte*)c + 20) - _Off <= _Count) {
            WideStringSetSize(c, _Off);
        } else {
            if (0U < _Count) {
                char* _First = WideStringMutablePtr((std._String_val_wchar*)c) + _Off;
                _Num = *(uint*)((byte*)c + 20) - _Count;
                WideMove(_First, _First + _Count, _Num - _Off);
                WideStringSetSize(c, _Num);
            }
        }
        return c;
    }

    [SpecialName]
    internal static std.allocator_wchar* WideAllocatorInit(std.allocator_wchar* c, std.allocator_wchar* _Right) {
        return c;
    }

    internal static void WideAllocatorDeallocate(std.allocator_wchar* c, char* _Ptr, uint _Count) {
        delete(_Ptr);
    }

    internal static std._Wrap_alloc_wchar* WideAllocatorWrapInit(std._Wrap_alloc_wchar* c, std.allocator_wchar* _Right) {
        WideAllocatorInit((std.allocator_wchar*)c, _Right);
        return c;
    }

    internal static std.allocator_wchar* SelectWideAllocator(std.allocator_wchar* c, std.allocator_wchar* _Al) {
        SelectWideAllocatorOnCopy(_Al, c);
        return c;
    }

    /// <summary>
    /// Proxy allocation requests go through AllocateProxies with _Count containers of 8 bytes each,
    /// and deallocation frees through delete ignoring the count.
    /// </summary>
    internal static std.allocator_proxy* ProxyAllocatorInit(std.allocator_proxy* c) {
        return c;
    }

    internal static void ProxyAllocatorDeallocate(std.allocator_proxy* c, std._Container_proxy* _Ptr, uint _Count) {
        delete(_Ptr);
    }

    internal static std._Container_proxy* ProxyAllocatorAllocate(std.allocator_proxy* c, uint _Count) {
        return AllocateProxies(_Count, null);
    }

    /// <summary>
    /// These wrappers forward to the allocator, which forwards to AllocateChars, so all character
    /// allocation limits live there.
    /// </summary>
    internal static sbyte* CharAllocate(std._Wrap_alloc_char* c, uint _Count) {
        return CharAllocatorAllocate((std.allocator_char*)c, _Count);
    }

    internal static uint CharMaxSize(std._Wrap_alloc_char* c) {
        return CharAllocatorMaxSize((std.allocator_char*)c);
    }

    internal static std.allocator_wchar* SelectWideAllocatorOnCopy(std.allocator_wchar* c, std.allocator_wchar* _Ret) {
        WideAllocatorInit(_Ret, c);
        return _Ret;
    }

    internal static char* WideAllocate(std._Wrap_alloc_wchar* c, uint _Count) {
        return WideAllocatorAllocate((std.allocator_wchar*)c, _Count);
    }

    internal static uint WideMaxSize(std._Wrap_alloc_wchar* c) {
        return WideAllocatorMaxSize((std.allocator_wchar*)c);
    }

    internal static sbyte* CharAllocatorAllocate(std.allocator_char* c, uint _Count) {
        return AllocateChars(_Count, null);
    }

    internal static uint CharAllocatorMaxSize(std.allocator_char* _Al) {
        return CharMaxSizeValue(_Al);
    }

    internal static char* WideAllocatorAllocate(std.allocator_wchar* c, uint _Count) {
        return AllocateWideChars(_Count, null);
    }

    internal static uint WideAllocatorMaxSize(std.allocator_wchar* _Al) {
        return WideMaxSizeValue(_Al);
    }

    /// <summary>
    /// Byte strings may ask for up to uint.MaxValue characters; wide strings stop at 2147483647 so
    /// that the byte count, characters times 2, still fits in a uint.
    /// </summary>
    internal static uint CharMaxSizeValue(std.allocator_char* c) {
        return uint.MaxValue;
    }

    internal static uint WideMaxSizeValue(std.allocator_wchar* c) {
        return 2147483647U;
    }

    /// <summary>
    /// The Forward helpers are identities that only change the static type; no copy or move happens
    /// here.
    /// </summary>
    internal static std.basic_string_char* ForwardString(std.basic_string_char* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Constructs through the traits path; CharPtrConstruct receives _V0 unchanged.
    /// </summary>
    internal static void CharAllocConstruct(std._Wrap_alloc_char* c, sbyte** _Ptr, sbyte** _V0) {
        CharTraitsConstruct((std.allocator_char*)c, _Ptr, ForwardCharPtr(_V0));
    }

    internal static void CharAllocDestroy(std._Wrap_alloc_char* c, sbyte** _Ptr) {
        CharTraitsDestroy((std.allocator_char*)c, _Ptr);
    }

    /// <summary>
    /// Address helpers return their argument as is; StringPtr and StringMutablePtr route heap
    /// pointers through them.
    /// </summary>
    internal static sbyte* CharAddress(sbyte* _Val) {
        return _Val;
    }

    internal static void WideAllocConstruct(std._Wrap_alloc_wchar* c, char** _Ptr, char** _V0) {
        WideTraitsConstruct((std.allocator_wchar*)c, _Ptr, ForwardWidePtr(_V0));
    }

    internal static void WideAllocDestroy(std._Wrap_alloc_wchar* c, char** _Ptr) {
        WideTraitsDestroy((std.allocator_wchar*)c, _Ptr);
    }

    internal static char* WideAddress(char* _Val) {
        return _Val;
    }

    internal static void IgnoreValue(std.jj* _Val) {
    }

    /// <summary>
    /// Proxy destruction is a no-op; freeing proxy memory is ProxyAllocatorDeallocate's job.
    /// </summary>
    internal static void ProxyDestroy(std.allocator_proxy* c, std._Container_proxy* _Ptr) {
    }

    /// <summary>
    /// Returns null for a zero count without allocating. Otherwise allocates 8 bytes per proxy, but
    /// only when the count is at most 536870911, the largest whose byte size fits in a uint; larger
    /// counts, and a null from malloc, end in ThrowBadAlloc.
    /// </summary>
    internal static std._Container_proxy* AllocateProxies(uint _Count, std._Container_proxy* _Type) {
        void* _Ptr = null;
        if (_Count != 0U) {
            if (536870911U >= _Count) {
                _Ptr = @new(_Count * 8U);
            }
            if (_Ptr == null) {
                ThrowBadAlloc();
            }
        }
        return (std._Container_proxy*)_Ptr;
    }

    /// <summary>
    /// Same pattern for bytes: zero returns null, and a null from malloc raises ThrowBadAlloc. The
    /// uint.MaxValue bound holds for every uint count.
    /// </summary>
    internal static sbyte* AllocateChars(uint _Count, sbyte* _Type) {
        void* _Ptr = null;
        if (_Count != 0U) {
            if (uint.MaxValue >= _Count) {
                _Ptr = @new(_Count);
            }
            if (_Ptr == null) {
                ThrowBadAlloc();
            }
        }
        return (sbyte*)_Ptr;
    }

    /// <summary>
    /// Wide characters take 2 bytes each, so counts above 2147483647 are refused to keep the byte
    /// size within a uint, and fall through to ThrowBadAlloc.
    /// </summary>
    internal static char* AllocateWideChars(uint _Count, char* _Type) {
        void* _Ptr = null;
        if (_Count != 0U) {
            if (2147483647U >= _Count) {
                _Ptr = @new(_Count * 2U);
            }
            if (_Ptr == null) {
                ThrowBadAlloc();
            }
        }
        return (char*)_Ptr;
    }

    /// <summary>
    /// Inserts the whole of _Right at _Off, using npos as the count for the five-argument form to
    /// clamp.
    /// </summary>
    internal static std.basic_string_char* StringInsert(std.basic_string_char* c, uint _Off, std.basic_string_char* _Right) {
        return StringInsert(c, _Off, _Right, 0U, npos);
    }

    /// <summary>
    /// Capacity lives at offset 24, next to the size at offset 20.
    /// </summary>
    internal static uint StringCapacity(std.basic_string_char* c) {
        return *(uint*)((byte*)c + 24);
    }

    /// <summary>
    /// Opens a gap of _Count characters at _Off by moving the tail right, then fills it. When
    /// inserting a string into itself, the source may have moved: if it started after _Off it now
    /// begins _Count further on. For "abcd" with _Off 1, _Roff 2 and _Count 2, the buffer becomes
    /// "abcbcd", the source is read from index 4 ("cd") and written at 1, giving "acdbcd".
    /// </summary>
    internal static std.basic_string_char* StringInsert(std.basic_string_char* c, uint _Off, std.basic_string_char* _Right, uint _Roff, uint _Count) {
        if (*(uint*)((byte*)c + 20) < _Off || StringSize(_Right) < _Roff) {
            StringThrowOutOfRange(c);
        }
        uint _Num = StringSize(_Right) - _Roff;
        if (_Num < _Count) {
            _Count = _Num;
        }
        // -1 minus the size, read as a uint, is uint.MaxValue minus the size; a count at or above
        // that would push the new size to uint.MaxValue, so the length error is thrown instead.
        if ((uint)(-1 - *(int*)((byte*)c + 20)) <= _Count) {
            StringThrowLengthError(c);
        }
        uint _Oldlen;
        if (0U < _Count) {
            _Num = *(uint*)((byte*)c + 20) + _Count;
            if (StringGrow(c, _Num, false)) {
                CharMove(
                    StringMutablePtr((std._String_val_char*)c) + _Off + _Count,
                    StringMutablePtr((std._String_val_char*)c) + _Off,
                    *(uint*)((byte*)c + 20) - _Off
                );
                if (c == _Right) {
                    if (_Off < _Roff) {
                        _Oldlen = _Roff + _Count;
                    } else {
                        _Oldlen = _Roff;
                    }
                    CharMove(
                        StringMutablePtr((std._String_val_char*)c) + _Off,
                        StringMutablePtr((std._String_val_char*)c) + _Oldlen,
                        _Count
                    );
                } else {
                    CharCopy(StringMutablePtr((std._String_val_char*)c) + _Off, StringPtr((std._String_val_char*)_Right) + _Roff, _Count);
                }
                StringSetSize(c, _Num);
            }
        }
        return c;
    }

    internal static std.basic_string_char* ForwardStringRef(std.basic_string_char* _Arg) {
        return _Arg;
    }

    internal static sbyte** ForwardCharPtr(sbyte** _Arg) {
        return _Arg;
    }

    internal static void CharTraitsConstruct(std.allocator_char* _Al, sbyte** _Ptr, sbyte** _V0) {
        CharPtrConstruct(_Al, _Ptr, ForwardCharPtr(_V0));
    }

    internal static void CharTraitsDestroy(std.allocator_char* _Al, sbyte** _Ptr) {
        CharPtrDestroy(_Al, _Ptr);
    }

    internal static char** ForwardWidePtr(char** _Arg) {
        return _Arg;
    }

    internal static void WideTraitsConstruct(std.allocator_wchar* _Al, char** _Ptr, char** _V0) {
        WidePtrConstruct(_Al, _Ptr, ForwardWidePtr(_V0));
    }

    internal static void WideTraitsDestroy(std.allocator_wchar* _Al, char** _Ptr) {
        WidePtrDestroy(_Al, _Ptr);
    }

    internal static std._Container_proxy* ForwardProxy(std._Container_proxy* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Destroying a pointer element needs no work; these exist so the traits path always has a
    /// destroy step to call.
    /// </summary>
    internal static void CharPtrDestroy(std.allocator_char* c, sbyte** _Ptr) {
    }

    internal static void WidePtrDestroy(std.allocator_wchar* c, char** _Ptr) {
    }

    /// <summary>
    /// File-not-found and dimension errors also keep only a message string at offset 0, destroyed
    /// and copied like the other exception records.
    /// </summary>
    internal static void FileNotFoundDestroy(FileNotFoundException* c) {
        StringDestroy((std.basic_string_char*)c);
    }

    internal static void IncompatibleDimensionsDestroy(IncompatibleDimensionsException* c) {
        StringDestroy((std.basic_string_char*)c);
    }

    /// <summary>
    /// The name field runs from offset 28 to 540, so copying at most 512 bytes stays inside it;
    /// shorter names are padded with zeros by strncpy.
    /// </summary>
    internal static void PictureSetName(Picture* c, sbyte* newName) {
        strncpy((sbyte*)((byte*)c + 28), newName, 512U);
    }

    /// <summary>
    /// Rounds half up by adding 0.5 and flooring: 2.5 gives 3 and -2.5 gives -2.
    /// </summary>
    internal static double round(double d) {
        return floor(d + 0.5);
    }

    /// <summary>
    /// Empty picture: both pixel pointers at 0 and 4, the buffer pointer at 544 and all four
    /// dimensions are zeroed, the ok flag at 540 is set to 1 and the byte at 8 to 0xFF.
    /// PictureClear then runs with every size equal to 0.
    /// </summary>
    internal static Picture* PictureInit(Picture* c) {
        *(int*)((byte*)c + 4) = 0;
        *(int*)c = 0;
        *(int*)((byte*)c + 544) = 0;
        *(int*)((byte*)c + 12) = 0;
        *(int*)((byte*)c + 20) = 0;
        *(int*)((byte*)c + 16) = 0;
        *(int*)((byte*)c + 24) = 0;
        *((byte*)c + 540) = 1;
        *((byte*)c + 8) = 0xFF;
        PictureClear(c);
        return c;
    }

    /// <summary>
    /// Picture layout: pixel buffer at offset 0 sized by the dimensions at 20 and 24, pixel buffer
    /// at 4 sized by the dimensions at 12 and 16, 3 bytes per pixel in each, and a
    /// 12-byte-per-pixel buffer at 544 sized like the one at 4. All four dimensions start equal to
    /// width and height.
    /// </summary>
    internal static Picture* PictureInit(Picture* c, int width, int height) {
        // The product is taken in int and read as a uint. Each request is guarded: 1431655765 is
        // the largest count whose times 3 fits in a uint and 357913941 the largest whose times 12
        // fits, so bigger counts ask for uint.MaxValue bytes rather than a wrapped-around small
        // size.
        uint pixelCount = (uint)(width * height);
        *(pixelType**)((byte*)c + 4) = (pixelType*)NewArray(pixelCount <= 1431655765U ? pixelCount * 3U : uint.MaxValue);
        *(pixelType**)c = (pixelType*)NewArray(pixelCount <= 1431655765U ? pixelCount * 3U : uint.MaxValue);
        *(intensityType**)((byte*)c + 544) = (intensityType*)NewArray(pixelCount <= 357913941U ? pixelCount * 12U : uint.MaxValue);
        *(int*)((byte*)c + 12) = width;
        *(int*)((byte*)c + 20) = width;
        *(int*)((byte*)c + 16) = height;
        *(int*)((byte*)c + 24) = height;
        *((byte*)c + 540) = 1;
        *((byte*)c + 8) = 0xFF;
        // New buffers come from malloc with undefined contents, so PictureClear zeroes all three
        // before the picture is used.
        PictureClear(c);
        return c;
    }

    [SpecialName]
    internal static FileNotFoundException* FileNotFoundCopy(FileNotFoundException* c, FileNotFoundException* src) {
        StringCopy((std.basic_string_char*)c, (std.basic_string_char*)src);
        return c;
    }

    /// <summary>
    /// Copy construction: copies all four dimensions, the ok flag at 540 and the byte at 8,
    /// allocates fresh buffers sized from the copied dimensions, then copies the name and the
    /// contents of all three buffers, so the copy shares no memory with src.
    /// </summary>
    [SpecialName]
    internal static Picture* PictureInit(Picture* c, Picture* src) {
        *(int*)((byte*)c + 20) = *(int*)((byte*)src + 20);
        *(int*)((byte*)c + 12) = *(int*)((byte*)src + 12);
        *(int*)((byte*)c + 24) = *(int*)((byte*)src + 24);
        *(int*)((byte*)c + 16) = *(int*)((byte*)src + 16);
        *((byte*)c + 540) = *((byte*)src + 540);
        *((byte*)c + 8) = *((byte*)src + 8);
        // Uses the dimensions at 12 and 16 for both 3-byte buffers, as PictureInit(c, width,
        // height) does, although the memcpy for the buffer at offset 0 is sized from the
        // dimensions at 20 and 24.
        uint pixelCount = (uint)(*(int*)((byte*)c + 12) * *(int*)((byte*)c + 16));
        *(pixelType**)((byte*)c + 4) = (pixelType*)NewArray(pixelCount <= 1431655765U ? pixelCount * 3U : uint.MaxValue);
        *(pixelType**)c = (pixelType*)NewArray(pixelCount <= 1431655765U ? pixelCount * 3U : uint.MaxValue);
        *(intensityType**)((byte*)c + 544) = (intensityType*)NewArray(pixelCount <= 357913941U ? pixelCount * 12U : uint.MaxValue);
        PictureClear(c);
        PictureSetName(c, (sbyte*)((byte*)src + 28));
        memcpy(*(void**)((byte*)c + 4), *(void**)((byte*)src + 4), (uint)(*(int*)((byte*)c + 12) * 3 * *(int*)((byte*)c + 16)));
        memcpy(*(void**)c, *(void**)src, (uint)(*(int*)((byte*)c + 20) * 3 * *(int*)((byte*)c + 24)));
        memcpy(*(void**)((byte*)c + 544), *(void**)((byte*)src + 544), (uint)(*(int*)((byte*)c + 12) * 12 * *(int*)((byte*)c + 16)));
        return c;
    }

    /// <summary>
    /// Frees all three buffers; the Picture record itself is freed only by PictureDeletingDestroy
    /// with bit 0 of its flags set.
    /// </summary>
    internal static void PictureDestroy(Picture* c) {
        delete(*(void**)c);
        delete(*(void**)((byte*)c + 4));
        delete(*(void**)((byte*)c + 544));
    }

    /// <summary>
    /// Reallocates all three buffers for the new size and sets all four dimensions to it,
    /// discarding the old contents. The old buffers are freed only when both pixel pointers are
    /// non-null and the dimensions at 12 and 16 are positive; the buffer at 544 is freed under the
    /// same condition.
    /// </summary>
    internal static void PictureResize(Picture* c, int width, int height) {
        if (*(int*)((byte*)c + 4) != 0 && *(int*)c != 0 && *(int*)((byte*)c + 12) > 0 && *(int*)((byte*)c + 16) > 0) {
            delete(*(void**)c);
            delete(*(void**)((byte*)c + 4));
            delete(*(void**)((byte*)c + 544));
        }
        uint pixelCount = (uint)(width * height);
        *(pixelType**)c = (pixelType*)NewArray(pixelCount <= 1431655765U ? pixelCount * 3U : uint.MaxValue);
        *(pixelType**)((byte*)c + 4) = (pixelType*)NewArray(pixelCount <= 1431655765U ? pixelCount * 3U : uint.MaxValue);
        *(intensityType**)((byte*)c + 544) = (intensityType*)NewArray(pixelCount <= 357913941U ? pixelCount * 12U : uint.MaxValue);
        *(int*)((byte*)c + 12) = width;
        *(int*)((byte*)c + 20) = width;
        *(int*)((byte*)c + 16) = height;
        *(int*)((byte*)c + 24) = height;
        // Zeroes the new buffers, then sets the byte at 8 to 0xFF as construction does; the ok
        // flag at 540 is left as it was.
        PictureClear(c);
        *((byte*)c + 8) = 0xFF;
    }

    /// <summary>
    /// Zeroes the buffers at 4 and 544 but leaves the one at offset 0 alone.
    /// </summary>
    internal static void PictureClearInput(Picture* c) {
        memset(*(void**)((byte*)c + 4), 0, (uint)(*(int*)((byte*)c + 12) * 3 * *(int*)((byte*)c + 16)));
        memset(*(void**)((byte*)c + 544), 0, (uint)(*(int*)((byte*)c + 12) * 12 * *(int*)((byte*)c + 16)));
    }

    /// <summary>
    /// Zeroes all three buffers using each one's own dimensions: for a 4 by 3 picture that is 36
    /// bytes at offset 4, 3 times the product of the dimensions at 20 and 24 at offset 0, and 144
    /// bytes at 544.
    /// </summary>
    internal static void PictureClear(Picture* c) {
        memset(*(void**)((byte*)c + 4), 0, (uint)(*(int*)((byte*)c + 12) * 3 * *(int*)((byte*)c + 16)));
        memset(*(void**)c, 0, (uint)(*(int*)((byte*)c + 20) * 3 * *(int*)((byte*)c + 24)));
        memset(*(void**)((byte*)c + 544), 0, (uint)(*(int*)((byte*)c + 12) * 12 * *(int*)((byte*)c + 16)));
    }

    /// <summary>
    /// Bounds test against the dimensions at 12 and 16 only; x and y are zero-based and the upper
    /// bounds exclusive, so (4, 0) is outside a picture of width 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PictureContains(Picture* c, int x, int y) {
        bool result;
        if (x >= 0 && x < *(int*)((byte*)c + 12) && y >= 0 && y < *(int*)((byte*)c + 16)) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Deep assignment from src: copies the dimensions, the byte at 8, the name and the ok flag,
    /// replaces all three buffers with new ones sized from the copied dimensions, and copies their
    /// contents.
    /// </summary>
    internal static Picture* PictureAssign(Picture* c, Picture* src) {
        // Clearing first uses the old dimensions, which still match the old buffers; once the
        // dimensions below are overwritten the sizes would no longer fit those buffers.
        PictureClear(c);
        *(int*)((byte*)c + 20) = *(int*)((byte*)src + 20);
        *(int*)((byte*)c + 24) = *(int*)((byte*)src + 24);
        *(int*)((byte*)c + 12) = *(int*)((byte*)src + 12);
        *(int*)((byte*)c + 16) = *(int*)((byte*)src + 16);
        *((byte*)c + 8) = *((byte*)src + 8);
        strncpy((sbyte*)((byte*)c + 28), (sbyte*)((byte*)src + 28), 512U);
        *((byte*)c + 540) = *((byte*)src + 540);
        // A buffer is freed only when its pointer is non-null, so a picture built by the empty
        // PictureInit can be assigned to.
        if (*(int*)c != 0) {
            delete(*(void**)c);
        }
        if (*(int*)((byte*)c + 4) != 0) {
            delete(*(void**)((byte*)c + 4));
        }
        if (*(int*)((byte*)c + 544) != 0) {
            delete(*(void**)((byte*)c + 544));
        }
        // The buffer at offset 0 is sized from the dimensions at 20 and 24, and the other two from
        // those at 12 and 16, with the same overflow guards as construction.
        uint outputCount = (uint)(*(int*)((byte*)c + 20) * *(int*)((byte*)c + 24));
        *(pixelType**)c = (pixelType*)NewArray(outputCount <= 1431655765U ? outputCount * 3U : uint.MaxValue);
        uint pixelCount = (uint)(*(int*)((byte*)c + 12) * *(int*)((byte*)c + 16));
        *(pixelType**)((byte*)c + 4) = (pixelType*)NewArray(pixelCount <= 1431655765U ? pixelCount * 3U : uint.MaxValue);
        *(intensityType**)((byte*)c + 544) = (intensityType*)NewArray(pixelCount <= 357913941U ? pixelCount * 12U : uint.MaxValue);
        memcpy(*(void**)c, *(void**)src, (uint)(*(int*)((byte*)c + 20) * 3 * *(int*)((byte*)c + 24)));
        memcpy(*(void**)((byte*)c + 4), *(void**)((byte*)src + 4), (uint)(*(int*)((byte*)c + 12) * 3 * *(int*)((byte*)c + 16)));
        memcpy(*(void**)((byte*)c + 544), *(void**)((byte*)src + 544), (uint)(*(int*)((byte*)c + 12) * 12 * *(int*)((byte*)c + 16)));
        return c;
    }

    [SpecialName]
    internal static IncompatibleDimensionsException* IncompatibleDimensionsCopy(IncompatibleDimensionsException* c, IncompatibleDimensionsException* src) {
        StringCopy((std.basic_string_char*)c, (std.basic_string_char*)src);
        return c;
    }

    /// <summary>
    /// The ok flag at offset 540 is stored as a one-byte bool.
    /// </summary>
    internal static void PictureSetOk(Picture* c, [MarshalAs(UnmanagedType.U1)] bool ok) {
        *(bool*)((byte*)c + 540) = ok;
    }

    internal static void FolderNotFoundDestroy(FolderNotFoundException* c) {
        StringDestroy((std.basic_string_char*)c);
    }

    /// <summary>
    /// Returns the address of the in-object name buffer, not a copy; it stays valid only as long as
    /// the picture does.
    /// </summary>
    internal static sbyte* PictureName(Picture* c) {
        return (sbyte*)((byte*)c + 28);
    }

    internal static int PictureWidth(Picture* c) {
        return *(int*)((byte*)c + 12);
    }

    internal static int PictureHeight(Picture* c) {
        return *(int*)((byte*)c + 16);
    }

    /// <summary>
    /// PictureList layout: minimum width at 0, minimum height at 4, maximum width at 8, maximum
    /// height at 12, picture count at 16, a 512-byte name from 20 to 532, a byte at 532, the ok
    /// flag at 533 and the picture array pointer at 536.
    /// </summary>
    internal static sbyte* PictureListName(PictureList* c) {
        return (sbyte*)((byte*)c + 20);
    }

    internal static void PictureListSetName(PictureList* c, sbyte* newName) {
        strncpy((sbyte*)((byte*)c + 20), newName, 512U);
    }

    internal static int PictureListMinWidth(PictureList* c) {
        return *(int*)c;
    }

    internal static int PictureListMaxWidth(PictureList* c) {
        return *(int*)((byte*)c + 8);
    }

    internal static int PictureListMinHeight(PictureList* c) {
        return *(int*)((byte*)c + 4);
    }

    internal static int PictureListMaxHeight(PictureList* c) {
        return *(int*)((byte*)c + 12);
    }

    internal static int PictureListLength(PictureList* c) {
        return *(int*)((byte*)c + 16);
    }

    internal static byte PictureListFlag(PictureList* c) {
        return *((byte*)c + 532);
    }

    /// <summary>
    /// Starts with no pictures, all bounds at 0, the ok flag at 1 and the byte at 532 at 0xFF; with
    /// a count of 0, PictureListClear touches nothing.
    /// </summary>
    internal static PictureList* PictureListInit(PictureList* c) {
        *(int*)((byte*)c + 536) = 0;
        *(int*)c = 0;
        *(int*)((byte*)c + 4) = 0;
        *(int*)((byte*)c + 8) = 0;
        *(int*)((byte*)c + 12) = 0;
        *(int*)((byte*)c + 16) = 0;
        *((byte*)c + 533) = 1;
        *((byte*)c + 532) = 0xFF;
        PictureListClear(c);
        return c;
    }

    [SpecialName]
    internal static FolderNotFoundException* FolderNotFoundCopy(FolderNotFoundException* c, FolderNotFoundException* src) {
        StringCopy((std.basic_string_char*)c, (std.basic_string_char*)src);
        return c;
    }

    /// <summary>
    /// The list owns its picture array: destruction hands it to PictureArrayDeletingDestroy with
    /// flags 3, and a null pointer is skipped.
    /// </summary>
    internal static void PictureListDestroy(PictureList* c) {
        Picture* mylist = *(Picture**)((byte*)c + 536);
        if (mylist != null) {
            PictureArrayDeletingDestroy(mylist, 3U);
        }
    }

    /// <summary>
    /// Frees the picture's buffers, then the Picture record itself only when bit 0 of flags is set;
    /// c is returned either way.
    /// </summary>
    internal static void* PictureDeletingDestroy(Picture* c, uint flags) {
        PictureDestroy(c);
        if ((flags & 1U) != 0U) {
            delete(c);
        }
        return c;
    }

    /// <summary>
    /// Pictures sit back to back 548 bytes apart, one past the buffer pointer at offset 544, so
    /// picture i starts at the array base plus i times 548.
    /// </summary>
    internal static void PictureListClear(PictureList* c) {
        for (int i = 0; i < *(int*)((byte*)c + 16); i = i + 1) {
            PictureClear((Picture*)(*(byte**)((byte*)c + 536) + i * 548));
        }
    }

    /// <summary>
    /// Checks the layer index l first, then x and y against that picture's own width and height;
    /// all indexes are zero-based with exclusive upper bounds, and a negative index is outside.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PictureListContains(PictureList* c, int x, int y, int l) {
        bool result;
        if (l >= *(int*)((byte*)c + 16) || l < 0) {
            result = false;
        } else {
            Picture* picture = (Picture*)(*(byte**)((byte*)c + 536) + l * 548);
            if (x >= PictureWidth(picture) || x < 0 || y >= PictureHeight(picture) || y < 0) {
                result = false;
            } else {
                result = true;
            }
        }
        return result;
    }

    internal static void PictureListSetOk(PictureList* c, [MarshalAs(UnmanagedType.U1)] bool ok) {
        *(bool*)((byte*)c + 533) = ok;
    }

    /// <summary>
    /// Replaces the pictures and takes ownership of list: the old pictures are cleared with the old
    /// count, the old array is destroyed, and list and length are stored. The caller must not free
    /// list afterwards, because PictureListDestroy will.
    /// </summary>
    internal static void PictureListSetPictures(PictureList* c, Picture* list, int length) {
        PictureListClear(c);
        if (*(int*)((byte*)c + 536) != 0) {
            Picture* mylist = *(Picture**)((byte*)c + 536);
            if (mylist != null) {
                PictureArrayDeletingDestroy(mylist, 3U);
            }
        }
        *(Picture**)((byte*)c + 536) = list;
        *(int*)((byte*)c + 16) = length;
    }

    /// <summary>
    /// Vector layout: first element pointer at 4, end of elements at 8, end of storage at 12; the
    /// byte distance divided by the 28-byte string size gives the element count.
    /// </summary>
    internal static uint StringVectorSize(std.vector_string* c) {
        return (uint)((*(int*)((byte*)c + 8) - *(int*)((byte*)c + 4)) / 28);
    }

    /// <summary>
    /// Empty exactly when the first and end pointers are equal, which also holds when both are
    /// null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringVectorEmpty(std.vector_string* c) {
        bool result;
        if (*(int*)((byte*)c + 4) == *(int*)((byte*)c + 8)) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Bounds-checked access: an index at or past the size throws out-of-range, otherwise the
    /// string at first plus _Pos times 28 is returned.
    /// </summary>
    internal static std.basic_string_char* StringVectorAt(std.vector_string* c, uint _Pos) {
        if (StringVectorSize(c) <= _Pos) {
            StringVectorThrowOutOfRange(c);
        }
        return (std.basic_string_char*)(*(byte**)((byte*)c + 4) + _Pos * 28U);
    }

    /// <summary>
    /// The append operators forward to StringAppend, for a whole string or for a C string.
    /// </summary>
    internal static std.basic_string_char* StringAppendOp(std.basic_string_char* c, std.basic_string_char* _Right) {
        return StringAppend(c, _Right);
    }

    internal static void StringVectorValDestroy(std._Vector_val_string* c) {
        ContainerBaseRelease((std._Container_base12*)c);
    }

    internal static std._Wrap_alloc_string* GetStringAllocator(std._Vector_alloc_string* c, std._Wrap_alloc_string* _Ret) {
        StringAllocatorWrapInit(_Ret);
        return _Ret;
    }

    internal static void StringVectorDeallocate(std._Wrap_alloc_string* c, std.basic_string_char* _Ptr, uint _Count) {
        StringAllocatorDeallocate((std.allocator_string*)c, _Ptr, _Count);
    }

    internal static void StringAllocatorDeallocate(std.allocator_string* c, std.basic_string_char* _Ptr, uint _Count) {
        delete(_Ptr);
    }

    internal static std._Wrap_alloc_string* StringAllocatorWrapInit(std._Wrap_alloc_string* c) {
        StringAllocatorInit((std.allocator_string*)c);
        return c;
    }

    internal static std.allocator_string* StringAllocatorInit(std.allocator_string* c) {
        return c;
    }

    /// <summary>
    /// Picks the iterator tag and hands off to the four-argument form, which destroys each 28-byte
    /// string in [_First, _Last).
    /// </summary>
    internal static void DestroyStringRange(std.basic_string_char* _First, std.basic_string_char* _Last, std._Wrap_alloc_string* _Al) {
        std._Nonscalar_ptr_iterator_tag _Tag = IteratorTag(_First, _Last);
        DestroyStringRange(_First, _Last, _Al, _Tag);
    }

    internal static std.basic_string_char* StringAppendOp(std.basic_string_char* c, sbyte* _Ptr) {
        return StringAppend(c, _Ptr);
    }

    /// <summary>
    /// Acts only when the requested capacity is at least the current size and differs from the
    /// current capacity. StringGrow with trimming may reallocate or tidy, so the size saved
    /// beforehand is written back; a request below the size is ignored.
    /// </summary>
    internal static void StringReserve(std.basic_string_char* c, uint _Newcap) {
        if (*(uint*)((byte*)c + 20) <= _Newcap && *(int*)((byte*)c + 24) != (int)_Newcap) {
            uint _Len = *(uint*)((byte*)c + 20);
            if (StringGrow(c, _Newcap, true)) {
                StringSetSize(c, _Len);
            }
        }
    }

    internal static std._Nonscalar_ptr_iterator_tag IteratorTag(std.basic_string_char* _First, std.basic_string_char* _Dest) {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Walks the range in 28-byte steps and destroys each string in place; the array storage itself
    /// is not freed here.
    /// </summary>
    internal static void DestroyStringRange(std.basic_string_char* _First, std.basic_string_char* _Last, std._Wrap_alloc_string* _Al, std._Nonscalar_ptr_iterator_tag _Tag) {
        while (_First != _Last) {
            StringAllocDestroy(_Al, _First);
            _First = (std.basic_string_char*)((byte*)_First + 28);
        }
    }

    internal static void StringAllocDestroy(std._Wrap_alloc_string* c, std.basic_string_char* _Ptr) {
        StringTraitsDestroy((std.allocator_string*)c, _Ptr);
    }

    internal static void StringTraitsDestroy(std.allocator_string* _Al, std.basic_string_char* _Ptr) {
        StringElementDestroy(_Al, _Ptr);
    }

    /// <summary>
    /// Passes flags 0, so the string's contents are destroyed but its slot inside the vector's
    /// array is not freed.
    /// </summary>
    internal static void StringElementDestroy(std.allocator_string* c, std.basic_string_char* _Ptr) {
        StringDeletingDestroy(_Ptr, 0U);
    }

    /// <summary>
    /// Destroys the string, then frees its memory only when bit 0 of flags is set; c is returned
    /// either way.
    /// </summary>
    internal static void* StringDeletingDestroy(std.basic_string_char* c, uint flags) {
        StringDestroy(c);
        if ((flags & 1U) != 0U) {
            delete(c);
        }
        return c;
    }

    /// <summary>
    /// The float versions compute in double through the C runtime and narrow the result to float.
    /// </summary>
    internal static float expf(float _X) {
        return (float)exp((double)_X);
    }

    internal static float sqrtf(float _X) {
        return (float)sqrt((double)_X);
    }

    /// <summary>
    /// Double absolute value goes through fabs; the int overload is a separate native import.
    /// </summary>
    internal static double abs(double _X) {
        return fabs(_X);
    }

    /// <summary>
    /// Integer exponents use PowInt's repeated squaring instead of the C runtime pow.
    /// </summary>
    internal static double pow(double _X, int _Y) {
        return PowInt(_X, _Y);
    }

    internal static float exp(float _X) {
        return expf(_X);
    }

    internal static float pow(float _X, int _Y) {
        return PowFloat(_X, _Y);
    }

    internal static float sqrt(float _X) {
        return sqrtf(_X);
    }

    /// <summary>
    /// A zero count compares equal without calling memcmp; otherwise the sign of memcmp's result is
    /// the ordering.
    /// </summary>
    internal static int CharCompare(sbyte* _First1, sbyte* _First2, uint _Count) {
        int result;
        if (_Count == 0U) {
            result = 0;
        } else {
            result = memcmp(_First1, _First2, _Count);
        }
        return result;
    }

    /// <summary>
    /// Clears the word at offset 0 of the iterator base; IteratorBaseNext exposes the link at
    /// offset 4.
    /// </summary>
    internal static void IteratorBaseClearProxy(std._Iterator_base12* c) {
        *(int*)c = 0;
    }

    internal static std._Iterator_base12** IteratorBaseNext(std._Iterator_base12* c) {
        return (std._Iterator_base12**)((byte*)c + 4);
    }

    /// <summary>
    /// Matrix dimensions: rows at offset 4 and columns at offset 8, the two slots MatrixInit zeroes
    /// besides the word at 0.
    /// </summary>
    internal static int MatrixRows(Matrix* c) {
        return *(int*)((byte*)c + 4);
    }

    internal static int MatrixCols(Matrix* c) {
        return *(int*)((byte*)c + 8);
    }

    /// <summary>
    /// Video layout: width at 0, height at 4, frame count at 8, a 512-byte name from 12 to 524, a
    /// byte at 524, the ok flag at 525 and the frame array pointer at 528.
    /// </summary>
    internal static int VideoWidth(Video* c) {
        return *(int*)c;
    }

    internal static int VideoHeight(Video* c) {
        return *(int*)((byte*)c + 4);
    }

    internal static int VideoTime(Video* c) {
        return *(int*)((byte*)c + 8);
    }

    /// <summary>
    /// Plain stores into the PictureList bound fields; no check keeps minimums at or below
    /// maximums.
    /// </summary>
    internal static void PictureListSetMinWidth(PictureList* c, int minWidth) {
        *(int*)c = minWidth;
    }

    internal static void PictureListSetMaxWidth(PictureList* c, int maxWidth) {
        *(int*)((byte*)c + 8) = maxWidth;
    }

    internal static void PictureListSetMinHeight(PictureList* c, int minHeight) {
        *(int*)((byte*)c + 4) = minHeight;
    }

    internal static void PictureListSetMaxHeight(PictureList* c, int maxHeight) {
        *(int*)((byte*)c + 12) = maxHeight;
    }

    /// <summary>
    /// Squared RGB distance over the three bytes of each pixel, read as unsigned 0 to 255, with
    /// sums at or below thres returned as 0. For (10, 20, 30) against (13, 24, 30) the sum is 9
    /// plus 16, 25: thres 30 gives 0, thres 20 gives 25.
    /// </summary>
    internal static double Color_Diff(pixelType* p1, pixelType* p2, double thres) {
        double result = 0.0;
        result = result + pow((double)(((byte*)p1)[0] - ((byte*)p2)[0]), 2.0);
        result = result + pow((double)(((byte*)p1)[1] - ((byte*)p2)[1]), 2.0);
        result = result + pow((double)(((byte*)p1)[2] - ((byte*)p2)[2]), 2.0);
        return result > thres ? result : 0.0;
    }

    /// <summary>
    /// Squared distance between the x and y gradient values at two points. Both coordinates are
    /// shifted by one before lookup, and MatrixGet receives the row (y) first and the column (x)
    /// second.
    /// </summary>
    internal static double Gradient_Diff_2D(gradient2D* gradient, int x1, int y1, int x2, int y2) {
        Matrix* gradX = *(Matrix**)gradient;
        Matrix* gradY = *(Matrix**)((byte*)gradient + 4);
        double result = 0.0;
        result = result + pow(MatrixGet(gradX, y1 + 1, x1 + 1) - MatrixGet(gradX, y2 + 1, x2 + 1), 2.0);
        result = result + pow(MatrixGet(gradY, y1 + 1, x1 + 1) - MatrixGet(gradY, y2 + 1, x2 + 1), 2.0);
        return result;
    }

    /// <summary>
    /// The gradient3D record holds three pointers, for the x, y and t gradients, each to an array
    /// of 12-byte Matrix records indexed by time; the squared differences of all three between (x1,
    /// y1, t1) and (x2, y2, t2) are summed, with the same one-based shift as the 2D version.
    /// </summary>
    internal static double Gradient_Diff_3D(gradient3D* gradient, int x1, int y1, int t1, int x2, int y2, int t2) {
        byte* gradX = *(byte**)gradient;
        byte* gradY = *(byte**)((byte*)gradient + 4);
        byte* gradT = *(byte**)((byte*)gradient + 8);
        double result = 0.0;
        result = result + pow(MatrixGet((Matrix*)(gradX + t1 * 12), y1 + 1, x1 + 1) - MatrixGet((Matrix*)(gradX + t2 * 12), y2 + 1, x2 + 1), 2.0);
        result = result + pow(MatrixGet((Matrix*)(gradY + t1 * 12), y1 + 1, x1 + 1) - MatrixGet((Matrix*)(gradY + t2 * 12), y2 + 1, x2 + 1), 2.0);
        result = result + pow(MatrixGet((Matrix*)(gradT + t1 * 12), y1 + 1, x1 + 1) - MatrixGet((Matrix*)(gradT + t2 * 12), y2 + 1, x2 + 1), 2.0);
        return result;
    }

    /// <summary>
    /// Sums squared differences between the gradients at (x, y, t) and each neighbour in the 3 by 3
    /// by 3 block around it. Neighbours are kept only when the frame lies in 0 to time minus 1 and
    /// the row and column lie in 1 to rows and 1 to cols, so x and y here are already one-based.
    /// The centre contributes 0, so at most 26 terms per gradient matter; rows and cols come from
    /// frame t of the x gradient.
    /// </summary>
    internal static double GradientContrast(gradient3D* gradient, int time, int x, int y, int t) {
        byte* gradX = *(byte**)gradient;
        byte* gradY = *(byte**)((byte*)gradient + 4);
        byte* gradT = *(byte**)((byte*)gradient + 8);
        int cols = MatrixCols((Matrix*)(gradX + t * 12));
        int rows = MatrixRows((Matrix*)(gradX + t * 12));
        double GradValSum = 0.0;
        for (int q = -1; q <= 1; q = q + 1) {
            for (int p = -1; p <= 1; p = p + 1) {
                for (int r = -1; r <= 1; r = r + 1) {
                    if (t + q >= 0 && t + q < time && y + p > 0 && y + p <= rows && x + r > 0 && x + r <= cols) {
                        GradValSum = GradValSum + pow(MatrixGet((Matrix*)(gradX + t * 12), y, x) - MatrixGet((Matrix*)(gradX + (t + q) * 12), y + p, x + r), 2);
                        GradValSum = GradValSum + pow(MatrixGet((Matrix*)(gradY + t * 12), y, x) - MatrixGet((Matrix*)(gradY + (t + q) * 12), y + p, x + r), 2);
                        GradValSum = GradValSum + pow(MatrixGet((Matrix*)(gradT + t * 12), y, x) - MatrixGet((Matrix*)(gradT + (t + q) * 12), y + p, x + r), 2);
                    }
                }
            }
        }
        return GradValSum;
    }

    /// <summary>
    /// Destroys the list, which destroys its picture array, then frees the list record only when
    /// bit 0 of flags is set.
    /// </summary>
    internal static void* PictureListDeletingDestroy(PictureList* c, uint flags) {
        PictureListDestroy(c);
        if ((flags & 1U) != 0U) {
            delete(c);
        }
        return c;
    }

    /// <summary>
    /// Maps a linear index p in a target grid to the matching index in a smaller previous grid,
    /// both sizes stored as width then height. Column is (p mod target width) divided by ratio and
    /// floored, row is (p div target width) divided by ratio and floored. With target width 10,
    /// ratio 2 and previous size 5 by 5, p 37 gives column 3, row 1 and index 8.
    /// </summary>
    internal static int DownsamplingIndex(int p, imageSize* target_size, imageSize* previous_size, double ratio) {
        int index;
        int x = (int)floor(p % *(int*)target_size / ratio);
        // A coordinate equal to the previous width or height is pulled back one so border pixels
        // map to the last column or row; only exact equality is corrected.
        if (x == *(int*)previous_size) {
            x = x - 1;
        }
        int y = (int)floor(p / *(int*)target_size / ratio);
        if (y == *(int*)((byte*)previous_size + 4)) {
            y = y - 1;
        }
        index = y * *(int*)previous_size + x;
        // Final guards keep the index within 0 to width times height minus 1: a negative value is
        // raised by one and a value equal to the total lowered by one.
        if (index < 0) {
            index = index + 1;
        }
        if (index == *(int*)previous_size * *(int*)((byte*)previous_size + 4)) {
            index = index - 1;
        }
        return index;
    }

    /// <summary>
    /// 3D version of DownsamplingIndex: p is split into a frame z and a position within the frame
    /// using the target frame area, then that position is scaled by ratio as in 2D while frames are
    /// not scaled. With target 4 by 4, previous 2 by 2 by 3 and ratio 2, p 21 gives frame 1,
    /// position 5, column 0, row 0 and index 4.
    /// </summary>
    internal static int Downsampling3DIndex(int p, videoSize* target_size, videoSize* previous_size, double ratio) {
        int index;
        int prevWidth = *(int*)previous_size;
        int prevHeight = *(int*)((byte*)previous_size + 4);
        int prevTime = *(int*)((byte*)previous_size + 8);
        int x = (int)floor(p % (*(int*)target_size * *(int*)((byte*)target_size + 4)));
        int z = (int)floor(p / (*(int*)target_size * *(int*)((byte*)target_size + 4)));
        // Frame, column and row are each clamped to the last valid value of the previous size, so
        // any p past the previous bounds lands on its edge.
        if (z >= prevTime) {
            z = prevTime - 1;
        }
        int col = (int)floor(x % *(int*)target_size / ratio);
        if (col >= prevWidth) {
            col = prevWidth - 1;
        }
        int y = (int)floor(x / *(int*)target_size / ratio);
        if (y >= prevHeight) {
            y = prevHeight - 1;
        }
        index = z * (prevWidth * prevHeight) + y * prevWidth + col;
        // Final guards keep the index within 0 to width times height times time minus 1.
        if (index < 0) {
            index = index + 1;
        }
        if (index >= prevWidth * prevHeight * prevTime) {
            index = prevWidth * prevHeight * prevTime - 1;
        }
        return index;
    }

    internal static uint StringLength(std.basic_string_char* c) {
        return *(uint*)((byte*)c + 20);
    }

    /// <summary>
    /// Compares the whole of c with the whole of _Right through the five-argument StringCompare;
    /// StringEquals and StringNotEquals build on the sign of this result.
    /// </summary>
    internal static int StringCompare(std.basic_string_char* c, std.basic_string_char* _Right) {
        return StringCompare(c, 0U, *(uint*)((byte*)c + 20), StringPtr((std._String_val_char*)_Right), StringSize(_Right));
    }

    /// <summary>
    /// Swaps the container base proxies, then gives c the three storage pointers of _Right and
    /// zeroes them in _Right, so _Right is left empty.
    /// </summary>
    internal static void StringVectorSwap(std.vector_string* c, std.vector_string* _Right) {
        ContainerBaseSwap((std._Container_base12*)c, (std._Container_base12*)_Right);
        *(int*)((byte*)c + 4) = *(int*)((byte*)_Right + 4);
        *(int*)((byte*)c + 8) = *(int*)((byte*)_Right + 8);
        *(int*)((byte*)c + 12) = *(int*)((byte*)_Right + 12);
        *(int*)((byte*)_Right + 4) = 0;
        *(int*)((byte*)_Right + 8) = 0;
        *(int*)((byte*)_Right + 12) = 0;
    }

    /// <summary>
    /// True when _Ptr lies in [first, end) of the vector's elements, the range StringVectorAt
    /// serves.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringVectorInside(std.vector_string* c, std.basic_string_char* _Ptr) {
        bool result;
        if (!(_Ptr >= *(std.basic_string_char**)((byte*)c + 8)) && !(*(std.basic_string_char**)((byte*)c + 4) > _Ptr)) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Reallocates only when fewer than _Count free slots remain; a request that would push the
    /// size past the maximum throws the length error first.
    /// </summary>
    internal static void StringVectorReserveExtra(std.vector_string* c, uint _Count) {
        if (StringVectorUnused(c) < _Count) {
            if (StringVectorMaxSize(c) - StringVectorSize(c) < _Count) {
                StringVectorThrowLengthError(c);
            }
            StringVectorReallocate(c, StringVectorGrowTo(c, StringVectorSize(c) + _Count));
        }
    }

    /// <summary>
    /// Free slots: end of storage minus end of elements, divided by the 28-byte element size.
    /// </summary>
    internal static uint StringVectorUnused(std.vector_string* c) {
        return (uint)((*(int*)((byte*)c + 12) - *(int*)((byte*)c + 8)) / 28);
    }

    /// <summary>
    /// Proposes growing by half the current capacity, falling back to the exact request when that
    /// is larger. With capacity 10: a request of 12 gets 15 and a request of 20 gets 20. If adding
    /// half the capacity would pass the maximum, the proposal becomes 0 and the request wins.
    /// </summary>
    internal static uint StringVectorGrowTo(std.vector_string* c, uint _Count) {
        uint _Grow = StringVectorCapacity(c);
        _Grow = StringVectorMaxSize(c) - _Grow / 2U < _Grow ? 0U : _Grow + _Grow / 2U;
        if (_Grow < _Count) {
            _Grow = _Count;
        }
        return _Grow;
    }

    internal static uint StringVectorCapacity(std.vector_string* c) {
        return (uint)((*(int*)((byte*)c + 12) - *(int*)((byte*)c + 4)) / 28);
    }

    internal static std.basic_string_char* StringVectorAllocate(std._Wrap_alloc_string* c, uint _Count) {
        return StringAllocatorAllocate((std.allocator_string*)c, _Count);
    }

    internal static uint StringVectorMaxSize(std._Wrap_alloc_string* c) {
        return StringAllocatorMaxSize((std.allocator_string*)c);
    }

    internal static std.basic_string_char* StringAllocatorAllocate(std.allocator_string* c, uint _Count) {
        return AllocateStrings(_Count, null);
    }

    internal static uint StringAllocatorMaxSize(std.allocator_string* _Al) {
        return StringMaxCount(_Al);
    }

    /// <summary>
    /// 153391689 is the largest string count whose byte size, count times 28, fits in a uint.
    /// </summary>
    internal static uint StringMaxCount(std.allocator_string* c) {
        return 153391689U;
    }

    /// <summary>
    /// Exponentiation by squaring on the magnitude of _Y, then a reciprocal for negative exponents.
    /// For 3 to the 5th, binary 101: the result takes 3, the base squares to 9 and then 81, and the
    /// result becomes 3 times 81, 243. For int.MinValue the unchecked negation keeps the same bits,
    /// which read as a uint give the right magnitude 2147483648.
    /// </summary>
    internal static double PowInt(double _X, int _Y) {
        uint _Ux;
        if (_Y >= 0) {
            _Ux = (uint)_Y;
        } else {
            _Ux = (uint)(-_Y);
        }
        double _Wp = 1.0;
        while (true) {
            if ((_Ux & 1U) != 0U) {
                _Wp = _Wp * _X;
            }
            _Ux = _Ux >> 1;
            if (_Ux == 0U) {
                break;
            }
            _X = _X * _X;
        }
        return _Y < 0 ? 1.0 / _Wp : _Wp;
    }

    /// <summary>
    /// Same squaring as PowInt, but each product is computed in double and narrowed back to float
    /// at every step, so rounding happens per step.
    /// </summary>
    internal static float PowFloat(float _X, int _Y) {
        uint _Ux;
        if (_Y >= 0) {
            _Ux = (uint)_Y;
        } else {
            _Ux = (uint)(-_Y);
        }
        float _Wp = 1f;
        while (true) {
            if ((_Ux & 1U) != 0U) {
                _Wp = (float)((double)_Wp * (double)_X);
            }
            _Ux = _Ux >> 1;
            if (_Ux == 0U) {
                break;
            }
            _X = (float)((double)_X * (double)_X);
        }
        return _Y < 0 ? (float)(1.0 / _Wp) : _Wp;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringNotEquals(std.basic_string_char* _Left, std.basic_string_char* _Right) {
        bool result;
        if (!StringEquals(_Left, _Right)) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Int base with a double exponent: the base is widened and the C runtime pow is used.
    /// </summary>
    internal static double PowIntBase(int _Left, double _Right) {
        return pow((double)_Left, _Right);
    }

    internal static std.vector_string* ForwardStringVector(std.vector_string* _Arg) {
        return _Arg;
    }

    internal static std.basic_string_char* ForwardStringValue(std.basic_string_char* _Val) {
        return _Val;
    }

    internal static void StringAllocConstruct(std._Wrap_alloc_string* c, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        StringTraitsConstruct((std.allocator_string*)c, _Ptr, ForwardStringConst(_V0));
    }

    internal static void StringAllocConstructMove(std._Wrap_alloc_string* c, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        StringTraitsConstructMove((std.allocator_string*)c, _Ptr, ForwardStringMove(_V0));
    }

    /// <summary>
    /// Zero returns null without allocating; counts above 153391689 or a null from malloc end in
    /// ThrowBadAlloc, and otherwise 28 bytes per string are allocated, not yet constructed.
    /// </summary>
    internal static std.basic_string_char* AllocateStrings(uint _Count, std.basic_string_char* _Type) {
        void* _Ptr = null;
        if (_Count != 0U) {
            if (153391689U >= _Count) {
                _Ptr = @new(_Count * 28U);
            }
            if (_Ptr == null) {
                ThrowBadAlloc();
            }
        }
        return (std.basic_string_char*)_Ptr;
    }

    /// <summary>
    /// Equal when StringCompare returns 0, meaning the same length and the same bytes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringEquals(std.basic_string_char* _Left, std.basic_string_char* _Right) {
        bool result;
        if (StringCompare(_Left, _Right) == 0) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    internal static std.basic_string_char* ForwardStringConst(std.basic_string_char* _Arg) {
        return _Arg;
    }

    internal static void StringTraitsConstruct(std.allocator_string* _Al, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        StringElementConstruct(_Al, _Ptr, ForwardStringConst(_V0));
    }

    internal static std.basic_string_char* ForwardStringMove(std.basic_string_char* _Arg) {
        return _Arg;
    }

    internal static void StringTraitsConstructMove(std.allocator_string* _Al, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        StringElementConstructMove(_Al, _Ptr, ForwardStringMove(_V0));
    }

    /// <summary>
    /// Picks the iterator tag and passes a null typed pointer as a type hint to the overload that
    /// does the copy-construction into raw storage at _Dest.
    /// </summary>
    internal static std.basic_string_char* UninitializedCopyStrings(std.basic_string_char* _First, std.basic_string_char* _Last, std.basic_string_char* _Dest, std._Wrap_alloc_string* _Al) {
        std._Nonscalar_ptr_iterator_tag _Tag = IteratorTag(_First, _Dest);
        return UninitializedCopyStrings(_First, _Last, _Dest, _Al, NullStringPtr(_First), _Tag);
    }

    internal static std.basic_string_char* NullStringPtr(std.basic_string_char* _First) {
        return null;
    }

    internal static void StringAllocConstructCopy(std._Wrap_alloc_string* c, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        StringTraitsConstructCopy((std.allocator_string*)c, _Ptr, ForwardString(_V0));
    }

    internal static void StringTraitsConstructCopy(std.allocator_string* _Al, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        StringElementConstructCopy(_Al, _Ptr, ForwardString(_V0));
    }

    /// <summary>
    /// The video name field runs from offset 12 to 524, so at most 512 bytes are copied and shorter
    /// names are zero-padded.
    /// </summary>
    internal static void VideoSetName(Video* c, sbyte* newName) {
        strncpy((sbyte*)((byte*)c + 12), newName, 512U);
    }

    /// <summary>
    /// Empty video: no frame array, all dimensions 0, the ok flag at 525 set to 1 and the byte at
    /// 524 to 0xFF; VideoClear then has no frames to visit.
    /// </summary>
    internal static Video* VideoInit(Video* c) {
        *(int*)((byte*)c + 528) = 0;
        *(int*)c = 0;
        *(int*)((byte*)c + 4) = 0;
        *(int*)((byte*)c + 8) = 0;
        *((byte*)c + 525) = 1;
        *((byte*)c + 524) = 0xFF;
        VideoClear(c);
        return c;
    }

    /// <summary>
    /// The video owns its frame array and destroys it through PictureArrayDeletingDestroy with
    /// flags 3; a null array is skipped.
    /// </summary>
    internal static void VideoDestroy(Video* c) {
        Picture* mylist = *(Picture**)((byte*)c + 528);
        if (mylist != null) {
            PictureArrayDeletingDestroy(mylist, 3U);
        }
    }

    internal static void VideoResize(Video* c, int width, int height, int time) {
    }

    /// <summary>
    /// Frames are full Picture records stored 548 bytes apart; each one's buffers are zeroed, and
    /// the frame count at offset 8 bounds the loop.
    /// </summary>
    internal static void VideoClear(Video* c) {
        for (int i = 0; i < *(int*)((byte*)c + 8); i = i + 1) {
            PictureClear((Picture*)(*(byte**)((byte*)c + 528) + i * 548));
        }
    }

    /// <summary>
    /// All three coordinates are zero-based with exclusive upper bounds taken from the width,
    /// height and frame count at offsets 0, 4 and 8.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool VideoContains(Video* c, int x, int y, int t) {
        bool result;
        if (x >= 0 && x < *(int*)c && y >= 0 && y < *(int*)((byte*)c + 4) && t >= 0 && t < *(int*)((byte*)c + 8)) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    internal static void VideoSetOk(Video* c, [MarshalAs(UnmanagedType.U1)] bool ok) {
        *(bool*)((byte*)c + 525) = ok;
    }

    /// <summary>
    /// Replaces the frames and takes ownership of frames: old frames are cleared, the old array
    /// destroyed, and the new pointer and count stored. The width and height at 0 and 4 are not
    /// updated from the new frames.
    /// </summary>
    internal static void VideoSetFrames(Video* c, Picture* frames, int time) {
        VideoClear(c);
        if (*(int*)((byte*)c + 528) != 0) {
            Picture* mylist = *(Picture**)((byte*)c + 528);
            if (mylist != null) {
                PictureArrayDeletingDestroy(mylist, 3U);
            }
        }
        *(Picture**)((byte*)c + 528) = frames;
        *(int*)((byte*)c + 8) = time;
    }

    /// <summary>
    /// An Energy is a Graph at offset 0, so destruction, node creation and max-flow all go straight
    /// to the Graph helpers.
    /// </summary>
    internal static void EnergyDestroy(Energy* c) {
        GraphDestroy((Graph*)c);
    }

    /// <summary>
    /// Each energy variable is a new graph node; the returned pointer is the handle later passed to
    /// the term and EnergyGetVar calls.
    /// </summary>
    internal static void* EnergyAddVariable(Energy* c) {
        return GraphAddNode((Graph*)c);
    }

    /// <summary>
    /// Unary term: E1 is added as the source capacity and E0 as the sink capacity of node x, the
    /// swapped order GraphAddTweights receives.
    /// </summary>
    internal static void EnergyAddTerm1(Energy* c, void* x, double E0, double E1) {
        GraphAddTweights((Graph*)c, x, E1, E0);
    }

    /// <summary>
    /// Pairwise term split into terminal weights and one edge pair with non-negative capacities.
    /// Example with E00 1, E01 4, E10 2, E11 3: x gets source 3 and sink 1, E01 becomes 3 and E10
    /// becomes -1; since E10 is negative, x gets sink 1 more, y gets sink -1, and the edge x to y
    /// gets capacity 2 forward and 0 back.
    /// </summary>
    internal static void EnergyAddTerm2(Energy* c, void* x, void* y, double E00, double E01, double E10, double E11) {
        GraphAddTweights((Graph*)c, x, E11, E00);
        E01 = E01 - E00;
        E10 = E10 - E11;
        // A negative adjusted term cannot be an edge capacity, so it is moved onto the terminal
        // weights and the edge carries the sum E01 plus E10 in one direction only.
        if (E01 < 0.0) {
            GraphAddTweights((Graph*)c, x, 0.0, E01);
            GraphAddTweights((Graph*)c, y, 0.0, -E01);
            GraphAddEdge((Graph*)c, x, y, 0.0, E01 + E10);
        } else {
            if (E10 < 0.0) {
                GraphAddTweights((Graph*)c, x, 0.0, -E10);
                GraphAddTweights((Graph*)c, y, 0.0, E10);
                GraphAddEdge((Graph*)c, x, y, E01 + E10, 0.0);
            } else {
                GraphAddEdge((Graph*)c, x, y, E01, E10);
            }
        }
    }

    /// <summary>
    /// The energy is the constant at offset 56 plus the max-flow value; GraphMaxflow must run for
    /// the EnergyGetVar results to mean anything.
    /// </summary>
    internal static double EnergyValue(Energy* c) {
        return *(double*)((byte*)c + 56) + GraphMaxflow((Graph*)c);
    }

    /// <summary>
    /// Reads the node's segment with SOURCE as the answer for nodes in neither tree, and returns
    /// the enum value as an int.
    /// </summary>
    internal static int EnergyGetVar(Energy* c, void* x) {
        return (int)GraphWhatSegment((Graph*)c, x, Graph.termtype.SOURCE);
    }

    /// <summary>
    /// Stores the cost table pointer at offset 0 and the label count at offset 4; the table is
    /// referenced, not copied, so it must outlive the functor.
    /// </summary>
    internal static GCoptimization.DataCostFnFromArray* DataCostFnFromArrayInit(GCoptimization.DataCostFnFromArray* c, double* theArray, int num_labels) {
        *(double**)c = theArray;
        *(int*)((byte*)c + 4) = num_labels;
        return c;
    }

    /// <summary>
    /// Same two-slot layout as the data cost functor, table pointer then label count, and again the
    /// table is only referenced.
    /// </summary>
    internal static GCoptimization.SmoothCostFnFromArray* SmoothCostFnFromArrayInit(GCoptimization.SmoothCostFnFromArray* c, double* theArray, int num_labels) {
        *(double**)c = theArray;
        *(int*)((byte*)c + 4) = num_labels;
        return c;
    }

    /// <summary>
    /// Keeps the message pointer at offset 0 without copying the text, so the string must outlive
    /// the exception.
    /// </summary>
    internal static GCException* GCExceptionInit(GCException* c, sbyte* m) {
        *(sbyte**)c = m;
        return c;
    }

    /// <summary>
    /// The list is empty when the head pointer at offset 0 is null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool LinkedBlockListIsEmpty(LinkedBlockList* c) {
        bool result;
        if (*(int*)c == 0) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Starts with a null head and the byte at offset 4 set to 4; the cursor slots are set by
    /// LinkedBlockListSetCursorToFront.
    /// </summary>
    internal static LinkedBlockList* LinkedBlockListInit(LinkedBlockList* c) {
        *(int*)c = 0;
        *((byte*)c + 4) = 4;
        return c;
    }

    /// <summary>
    /// Puts the cursor pointer at 8 on the head block and the byte at 5 back to 0;
    /// LinkedBlockListHasNext then reports true while the cursor pointer is non-null.
    /// </summary>
    internal static void LinkedBlockListSetCursorToFront(LinkedBlockList* c) {
        *(int*)((byte*)c + 8) = *(int*)c;
        *((byte*)c + 5) = 0;
    }

    internal static long GetTime(long* _Time) {
        return _time64(_Time);
    }

    /// <summary>
    /// Runs expansion rounds until one fails to lower the energy or max_num_iterations rounds have
    /// run. thisRoundResult starts one above the initial energy so the loop is entered at least
    /// once when the limit is 1 or more; with a limit below 1 the initial energy is returned. The
    /// returned value is the energy of the last round run.
    /// </summary>
    internal static double RunExpansion(GCoptimization* c, int max_num_iterations) {
        double energy;
        int i = 1;
        energy = GCoptimizationComputeEnergy(c);
        double thisRoundResult = energy + 1.0;
        while (thisRoundResult > energy && i <= max_num_iterations) {
            thisRoundResult = energy;
            energy = GCoptimizationExpansionIteration(c);
            i = i + 1;
        }
        return energy;
    }

    /// <summary>
    /// Stores the random label order choice as 1 or 0 in the int at offset 24.
    /// </summary>
    internal static void SetLabelOrder(GCoptimization* c, [MarshalAs(UnmanagedType.U1)] bool RANDOM_LABEL_ORDER) {
        *(int*)((byte*)c + 24) = (RANDOM_LABEL_ORDER ? 1 : 0);
    }

    internal static void* EnergyDeletingDestroy(Energy* c, uint flags) {
        EnergyDestroy(c);
        if ((flags & 1U) != 0U) {
            delete(c);
        }
        return c;
    }

    /// <summary>
    /// Same stopping rule as RunExpansion, with swap rounds instead of expansion rounds.
    /// </summary>
    internal static double RunSwap(GCoptimization* c, int max_num_iterations) {
        double energy;
        int i = 1;
        energy = GCoptimizationComputeEnergy(c);
        double thisRoundResult = energy + 1.0;
        while (thisRoundResult > energy && i <= max_num_iterations) {
            thisRoundResult = energy;
            energy = GCoptimizationSwapIteration(c);
            i = i + 1;
        }
        return energy;
    }

    /// <summary>
    /// Readiness only means the cost check passed: GCoptimizationCheckCosts is called and true
    /// returned; the result carries no other information.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GridGraphReady(GCoptimizationGridGraph* c) {
        GCoptimizationCheckCosts((GCoptimization*)c);
        return true;
    }

    /// <summary>
    /// Installs the smooth cost table, sets the flag at offset 144 to 1, then hands the vertical
    /// and horizontal weight arrays to GridGraphSetNeighbourWeights.
    /// </summary>
    internal static void GridGraphSetSmoothCostVH(GCoptimizationGridGraph* c, double* smoothArray, double* vCosts, double* hCosts) {
        SetSmoothCostArray((GCoptimization*)c, smoothArray);
        *(int*)((byte*)c + 144) = 1;
        GridGraphSetNeighbourWeights(c, vCosts, hCosts);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool MultiGridGraphReady(GCoptimizationMultiGridGraph* c) {
        GCoptimizationCheckCosts((GCoptimization*)c);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Grid3DGraphReady(GCoptimization3DGridGraph* c) {
        GCoptimizationCheckCosts((GCoptimization*)c);
        return true;
    }

    /// <summary>
    /// 3D grid version: the flag is at offset 192, and a third weight array for the time direction
    /// goes to Grid3DGraphSetNeighbourWeights.
    /// </summary>
    internal static void Grid3DGraphSetSmoothCostVHT(GCoptimization3DGridGraph* c, double* smoothArray, double* vCosts, double* hCosts, double* tCosts) {
        SetSmoothCostArray((GCoptimization*)c, smoothArray);
        *(int*)((byte*)c + 192) = 1;
        Grid3DGraphSetNeighbourWeights(c, vCosts, hCosts, tCosts);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Seam2DGraphReady(GCoptimization2DSeamGraph* c) {
        GCoptimizationCheckCosts((GCoptimization*)c);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool FwdEnSeam2DGraphReady(GCoptimizationFwdEn2DSeamGraph* c) {
        GCoptimizationCheckCosts((GCoptimization*)c);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Seam3DGraphReady(GCoptimization3DSeamGraph* c) {
        GCoptimizationCheckCosts((GCoptimization*)c);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool FwdEnSeam3DGraphReady(GCoptimizationFwdEn3DSeamGraph* c) {
        GCoptimizationCheckCosts((GCoptimization*)c);
        return true;
    }

    /// <summary>
    /// After the cost check, the neighbour structure is completed through
    /// GeneralGraphFinishNeighbours whenever the byte at offset 80 is nonzero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GeneralGraphReady(GCoptimizationGeneralGraph* c) {
        GCoptimizationCheckCosts((GCoptimization*)c);
        if (*((byte*)c + 80) != 0) {
            GeneralGraphFinishNeighbours(c);
        }
        return true;
    }

    /// <summary>
    /// Cost functors are released with delete, bound to free; each Delete helper frees only the
    /// pointer it is given.
    /// </summary>
    internal static void DeleteDataCostFunction(void* f) {
        delete(f);
    }

    /// <summary>
    /// For every active site, adds a unary term whose E0 is the data cost of alpha_label and whose
    /// E1 is the data cost of beta_label at that site; variables and activeSites must both hold at
    /// least size entries, matched by index.
    /// </summary>
    internal static void SetupDataCostsFromFunction(GCoptimization* c, int size, int alpha_label, int beta_label, Energy* e, void** variables, int* activeSites) {
        GCoptimization.DataCostFnFromFunction* xDataCost = *(GCoptimization.DataCostFnFromFunction**)((byte*)c + 36);
        for (int i = 0; i < size; i = i + 1) {
            EnergyAddTerm1(e, variables[i], DataCostFnFromFunctionCompute(xDataCost, activeSites[i], alpha_label), DataCostFnFromFunctionCompute(xDataCost, activeSites[i], beta_label));
        }
    }

    internal static void DeleteDataCostFunctionExtra(void* f) {
        delete(f);
    }

    /// <summary>
    /// Same loop as SetupDataCostsFromFunction, using the functor form with the extra argument
    /// stored at offset 36.
    /// </summary>
    internal static void SetupDataCostsFromFunctionExtra(GCoptimization* c, int size, int alpha_label, int beta_label, Energy* e, void** variables, int* activeSites) {
        GCoptimization.DataCostFnFromFunctionExtra* xDataCost = *(GCoptimization.DataCostFnFromFunctionExtra**)((byte*)c + 36);
        for (int i = 0; i < size; i = i + 1) {
            EnergyAddTerm1(e, variables[i], DataCostFnFromFunctionExtraCompute(xDataCost, activeSites[i], alpha_label), DataCostFnFromFunctionExtraCompute(xDataCost, activeSites[i], beta_label));
        }
    }

    internal static void DeleteDataCostArray(void* f) {
        delete(f);
    }

    /// <summary>
    /// Same loop again, with costs taken from the array-backed functor stored at offset 36.
    /// </summary>
    internal static void SetupDataCostsFromArray(GCoptimization* c, int size, int alpha_label, int beta_label, Energy* e, void** variables, int* activeSites) {
        GCoptimization.DataCostFnFromArray* xDataCost = *(GCoptimization.DataCostFnFromArray**)((byte*)c + 36);
        for (int i = 0; i < size; i = i + 1) {
            EnergyAddTerm1(e, variables[i], DataCostFnFromArrayCompute(xDataCost, activeSites[i], alpha_label), DataCostFnFromArrayCompute(xDataCost, activeSites[i], beta_label));
        }
    }

    internal static void DeleteSmoothCostArray(void* f) {
        delete(f);
    }

    internal static void DeleteSmoothCostFunction(void* f) {
        delete(f);
    }

    internal static void DeleteSmoothCostFunctionExtra(void* f) {
        delete(f);
    }

    /// <summary>
    /// The graph holds its node blocks at offset 0 and arc blocks at offset 4; each is destroyed
    /// and freed with flags 1, and a null pointer is skipped.
    /// </summary>
    internal static void GraphDestroy(Graph* c) {
        NodeBlock* nodes = *(NodeBlock**)c;
        if (nodes != null) {
            NodeBlockDeletingDestroy(nodes, 1U);
        }
        ArcBlock* arcs = *(ArcBlock**)((byte*)c + 4);
        if (arcs != null) {
            ArcBlockDeletingDestroy(arcs, 1U);
        }
    }

    /// <summary>
    /// Destroys the node block, then frees its record only when bit 0 of flags is set.
    /// </summary>
    internal static void* NodeBlockDeletingDestroy(NodeBlock* c, uint flags) {
        NodeBlockDestroy(c);
        if ((flags & 1U) != 0U) {
            delete(c);
        }
        return c;
    }

    internal static void* ArcBlockDeletingDestroy(ArcBlock* c, uint flags) {
        ArcBlockDestroy(c);
        if ((flags & 1U) != 0U) {
            delete(c);
        }
        return c;
    }

    /// <summary>
    /// Reserves one node in the node block and clears its arc list head at offset 0 and its
    /// terminal capacity at 24; the other fields are set by GraphMaxflowInit.
    /// </summary>
    internal static void* GraphAddNode(Graph* c) {
        Graph.node_st* node_pointer = NodeBlockNew(*(NodeBlock**)c, 1);
        *(int*)node_pointer = 0;
        *(double*)((byte*)node_pointer + 24) = 0.0;
        return node_pointer;
    }

    /// <summary>
    /// Arcs come in pairs 24 bytes apart: a runs from to the target and a_rev back. Each stores the
    /// node it points to at 0, the next arc of its owner's list at 4, its sister at 8 and its
    /// residual capacity at 16. Both are pushed onto the heads of their owners' arc lists.
    /// </summary>
    internal static void GraphAddEdge(Graph* c, void* from, void* to, double cap, double rev_cap) {
        Graph.arc_st* a = ArcBlockNew(*(ArcBlock**)((byte*)c + 4), 2);
        Graph.arc_st* a_rev = (Graph.arc_st*)((byte*)a + 24);
        *(Graph.arc_st**)((byte*)a + 8) = a_rev;
        *(Graph.arc_st**)((byte*)a_rev + 8) = a;
        *(Graph.arc_st**)((byte*)a + 4) = *(Graph.arc_st**)from;
        *(Graph.arc_st**)from = a;
        *(Graph.arc_st**)((byte*)a_rev + 4) = *(Graph.arc_st**)to;
        *(Graph.arc_st**)to = a_rev;
        *(void**)a = to;
        *(void**)a_rev = from;
        *(double*)((byte*)a + 16) = cap;
        *(double*)((byte*)a_rev + 16) = rev_cap;
    }

    /// <summary>
    /// Sets node i's terminal capacity at offset 24 to source minus sink and adds the smaller of
    /// the two to the flow total at offset 16 of the graph.
    /// </summary>
    internal static void GraphSetTweights(Graph* c, void* i, double cap_source, double cap_sink) {
        *(double*)((byte*)c + 16) = *(double*)((byte*)c + 16) + (cap_source < cap_sink ? cap_source : cap_sink);
        *(double*)((byte*)i + 24) = cap_source - cap_sink;
    }

    /// <summary>
    /// Merges with what node i already has: a positive stored value counts as extra source
    /// capacity, a negative one as extra sink capacity, then the smaller side goes to the flow
    /// total and the difference is stored. With 3 stored and 2 source, 5 sink added: source becomes
    /// 5, flow rises by 5 and the stored value becomes 0.
    /// </summary>
    internal static void GraphAddTweights(Graph* c, void* i, double cap_source, double cap_sink) {
        double altered_cap = *(double*)((byte*)i + 24);
        if (altered_cap > 0.0) {
            cap_source = cap_source + altered_cap;
        } else {
            cap_sink = cap_sink - altered_cap;
        }
        *(double*)((byte*)c + 16) = *(double*)((byte*)c + 16) + (cap_source < cap_sink ? cap_source : cap_sink);
        *(double*)((byte*)i + 24) = cap_source - cap_sink;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool LinkedBlockListHasNext(LinkedBlockList* c) {
        bool result;
        if (*(int*)((byte*)c + 8) != 0) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Pops the next node to process from two queues: first at 24 with its tail at 32, second at 28
    /// with its tail at 36. When the first is empty the second takes its place and the second is
    /// emptied; with both empty, null comes back.
    /// </summary>
    internal static Graph.node_st* GraphNextActive(Graph* c) {
        Graph.node_st* curr_active_node;
        Graph.node_st* result;
        while (true) {
            curr_active_node = *(Graph.node_st**)((byte*)c + 24);
            if (curr_active_node == null) {
                curr_active_node = *(Graph.node_st**)((byte*)c + 28);
                *(Graph.node_st**)((byte*)c + 24) = curr_active_node;
                *(int*)((byte*)c + 32) = *(int*)((byte*)c + 36);
                *(int*)((byte*)c + 28) = 0;
                *(int*)((byte*)c + 36) = 0;
                if (curr_active_node == null) {
                    result = null;
                    break;
                }
            }
            // A node whose next pointer at 8 is itself is the tail, so popping it empties the
            // first queue; the next pointer is then zeroed to mark the node as no longer queued.
            if (*(Graph.node_st**)((byte*)curr_active_node + 8) == curr_active_node) {
                *(int*)((byte*)c + 32) = 0;
                *(int*)((byte*)c + 24) = 0;
            } else {
                *(int*)((byte*)c + 24) = *(int*)((byte*)curr_active_node + 8);
            }
            *(int*)((byte*)curr_active_node + 8) = 0;
            // Only nodes with a nonzero parent field at offset 4 are returned; nodes that lost it
            // while queued are dropped and the loop continues.
            if (*(int*)((byte*)curr_active_node + 4) != 0) {
                result = curr_active_node;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Resets both queues and the graph words at 40 and 48, then seeds the search trees. A node
    /// with positive terminal capacity gets 0 in its short at 20, a nonzero parent value and a
    /// queue slot through GraphSetActive; a negative one gets 1 at 20 the same way; a node with
    /// zero capacity gets parent 0 and stays free.
    /// </summary>
    internal static void GraphMaxflowInit(Graph* c) {
        *(int*)((byte*)c + 32) = 0;
        *(int*)((byte*)c + 24) = 0;
        *(int*)((byte*)c + 36) = 0;
        *(int*)((byte*)c + 28) = 0;
        *(int*)((byte*)c + 40) = 0;
        for (Graph.node_st* i = NodeBlockScanFirst(*(NodeBlock**)c); i != null; i = NodeBlockScanNext(*(NodeBlock**)c)) {
            *(int*)((byte*)i + 8) = 0;
            *(int*)((byte*)i + 12) = 0;
            if (*(double*)((byte*)i + 24) > 0.0) {
                *(short*)((byte*)i + 20) = 0;
                *(int*)((byte*)i + 4) = 100;
                GraphSetActive(c, i);
                *(int*)((byte*)i + 12) = 0;
                *(int*)((byte*)i + 16) = 1;
            } else {
                if (*(double*)((byte*)i + 24) < 0.0) {
                    *(short*)((byte*)i + 20) = 1;
                    *(int*)((byte*)i + 4) = 100;
                    GraphSetActive(c, i);
                    *(int*)((byte*)i + 12) = 0;
                    *(int*)((byte*)i + 16) = 1;
                } else {
                    *(int*)((byte*)i + 4) = 0;
                }
            }
        }
        *(int*)((byte*)c + 48) = 0;
    }

    internal static void* NodePtrBlockDeletingDestroy(NodePtrBlock* c, uint flags) {
        NodePtrBlockDestroy(c);
        if ((flags & 1U) != 0U) {
            delete(c);
        }
        return c;
    }

    /// <summary>
    /// A node whose parent field at offset 4 is 0 belongs to neither tree and gets defaultTerm;
    /// otherwise the short at 20 decides, 0 giving SOURCE and anything else SINK.
    /// </summary>
    internal static Graph.termtype GraphWhatSegment(Graph* c, void* i, Graph.termtype defaultTerm) {
        Graph.termtype result;
        if (*(int*)((byte*)i + 4) == 0) {
            result = defaultTerm;
        } else {
            if (*(int*)((byte*)i + 4) != 0 && *(short*)((byte*)i + 20) == 0) {
                result = Graph.termtype.SOURCE;
            } else {
                result = Graph.termtype.SINK;
            }
        }
        return result;
    }

    /// <summary>
    /// Starts a scan of the node blocks: the block at offset 4 becomes the current block at 12, the
    /// first node begins 16 bytes into it and the cursor at 16 steps 32 bytes, one node, past it.
    /// Without a block the scan returns null.
    /// </summary>
    internal static Graph.node_st* NodeBlockScanFirst(NodeBlock* c) {
        *(byte**)((byte*)c + 12) = *(byte**)((byte*)c + 4);
        Graph.node_st* result;
        if (*(int*)((byte*)c + 12) == 0) {
            result = null;
        } else {
            *(byte**)((byte*)c + 16) = *(byte**)((byte*)c + 12) + 16;
            Graph.node_st* first = *(Graph.node_st**)((byte*)c + 16);
            *(byte**)((byte*)c + 16) = *(byte**)((byte*)c + 16) + 32;
            result = first;
        }
        return result;
    }

    /// <summary>
    /// Pushes t onto the free list whose head is at offset 8 by linking it to the old head; the
    /// memory is kept for reuse, not freed.
    /// </summary>
    internal static void NodePtrBlockDelete(NodePtrBlock* c, Graph.nodeptr_st* t) {
        *(Graph.nodeptr_st**)t = *(Graph.nodeptr_st**)((byte*)c + 8);
        *(Graph.nodeptr_st**)((byte*)c + 8) = t;
    }

    /// <summary>
    /// Because ydiff adds back to y2 and xdiff to x2, both lookups fall in row y2: the gradients at
    /// column x2 plus l2 are compared with those at column x2 plus l1. With x2 5, l1 0 and l2 1
    /// that is columns 6 and 5. Columns outside 1 to cols give a flat 10000 instead.
    /// </summary>
    internal static double GradientDiff(gradient2D* gradient, int x1, int y1, int x2, int y2, int l1, int l2) {
        Matrix* gradX = *(Matrix**)gradient;
        Matrix* gradY = *(Matrix**)((byte*)gradient + 4);
        double result = 0.0;
        int cols = MatrixCols(gradX);
        int rows = MatrixRows(gradX);
        int xdiff = x2 - x1;
        int ydiff = y2 - y1;
        if (x2 + l2 > 0 && x2 + l2 <= cols && x1 + l1 + xdiff > 0 && x1 + l1 + xdiff <= cols) {
            result = result + (pow(MatrixGet(gradX, y2, x2 + l2) - MatrixGet(gradX, y1 + ydiff, x1 + l1 + xdiff), 2) + pow(MatrixGet(gradY, y2, x2 + l2) - MatrixGet(gradY, y1 + ydiff, x1 + l1 + xdiff), 2));
        } else {
            result = result + 10000.0;
        }
        return result;
    }

    /// <summary>
    /// A reason other than uint.MaxValue means code is running inside DllMain; attach is 1 and
    /// detach is 0 by the two checks below.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInDllMain() {
        bool result;
        if (__native_dllmain_reason != uint.MaxValue) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainProcessAttach() {
        bool result;
        if (__native_dllmain_reason == 1U) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainProcessDetach() {
        bool result;
        if (__native_dllmain_reason == 0U) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Outside DllMain, or inside it for any reason other than process attach or detach, the loader
    /// lock is not assumed held.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsOutsideLoaderLock() {
        bool result;
        if (!IsInDllMain()) {
            result = true;
        } else {
            result = !IsDllMainProcessAttach() && !IsDllMainProcessDetach();
        }
        return result;
    }

    /// <summary>
    /// Raised when cleanup after a failed load throws again, carrying both the original and the
    /// later exception.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException) {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage) {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException) {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Handlers added here run when the module is unloaded; InitializeUninitializer registers
    /// OnDomainUnload this way.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler) {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads the 16 GUID bytes in field order: a uint at 0, ushorts at 4 and 6, then eight single
    /// bytes, using the machine's native byte order for the first three fields.
    /// </summary>
    [SecuritySafeCritical]
    internal static Guid ToGuid(_GUID* guid) {
        byte* bytes = (byte*)guid;
        return new Guid(*(uint*)guid, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
    }

    /// <summary>
    /// Calls GC.KeepAlive on a boxed int and returns 0; the cookie is ignored.
    /// </summary>
    [SecuritySafeCritical]
    internal static int KeepAliveCallback(void* cookie) {
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when per-process initializers exist and have not run, or native initializers exist and
    /// neither initializedNative is set nor has native start-up left the uninitialized state; false
    /// once both kinds are done or absent.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsReadyToInitialize() {
        bool result;
        if ((!HasPerProcessInitializers() || initializedPerProcess) && (!HasNativeInitializers() || initializedNative || __native_startup_state != __enative_startup_state.__uninitialized)) {
            result = false;
        } else {
            result = true;
        }
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsAppDomainInitialized() {
        return initializedPerAppDomain;
    }

    /// <summary>
    /// These Clear and Reset helpers only store the starting values; they take no lock, so
    /// concurrent callers must be prevented elsewhere.
    /// </summary>
    internal static void ClearDomainInitialized() {
        domainInitialized = 0;
    }

    internal static void ClearUninitStarted() {
        uninitStarted = 0;
    }

    internal static void ClearProcessInitialized() {
        processInitialized = false;
    }

    internal static void ResetDomainInitState() {
        domainInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetProcessInitState() {
        processInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetVtablesInitState() {
        vtablesInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetNativeInitState() {
        nativeInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    /// <summary>
    /// Updates the failure text held by the GC handle before running the default-domain
    /// initializers, so a failure here reports this stage.
    /// </summary>
    [SecurityCritical]
    internal static void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* c) {
        GcHandleSetTarget((gcroot_string*)c, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        RunDefaultDomainInitializers();
    }

    /// <summary>
    /// Sets the stage text, then registers OnDomainUnload so unloading runs the exit callbacks
    /// once.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* c) {
        EventHandler handler = null;
        GcHandleSetTarget((gcroot_string*)c, "The C++ module failed to load during registration for the unload events.\n");
        handler = new EventHandler(OnDomainUnload);
        RegisterModuleUninitializer(handler);
    }

    [SecurityCritical]
    internal static void RunAppExitCallbacks() {
        _app_exit_callback();
    }

    /// <summary>
    /// Must run in the default domain, as the assert checks. Runs the exit callbacks and clears the
    /// per-process flag; _cexit and the reset of the native start-up state happen only when native
    /// start-up was done by this module, shown by nativeStartedHere.
    /// </summary>
    [SecurityCritical]
    internal static int UninitializeDefaultDomain(void* cookie) {
        Debug.Assert(AppDomain.CurrentDomain.IsDefaultAppDomain(), "This function must be called in the default domain");
        _exit_callback();
        initializedPerProcess = false;
        if (nativeStartedHere) {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            nativeStartedHere = false;
        }
        initializedNative = false;
        return 0;
    }

    /// <summary>
    /// Runs only when the domain was initialized and this call is the first to swap uninitStarted
    /// from 0 to 1. It decrements initializedDomainCount, runs the app exit callbacks, and only the
    /// call that brings the count to 0 runs the default-domain uninitializer.
    /// </summary>
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void OnDomainUnload(object source, EventArgs arguments) {
        if (domainInitialized != 0 && Interlocked.Exchange(ref uninitStarted, 1) == 0) {
            bool finalThreadDomainContext = Interlocked.Decrement(ref initializedDomainCount) == 0;
            RunAppExitCallbacks();
            if (finalThreadDomainContext) {
                RunDefaultDomainUninitializer();
            }
        }
    }

    /// <summary>
    /// Undoes the counting done by LanguageSupportInitialize after a failed load: decrements the
    /// domain count, runs the exit callbacks and, on the last count, the default-domain
    /// uninitializer. Any exception thrown here is wrapped with innerException in a nested load
    /// exception.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void CleanupOnFailure(CrtImplementationDetails.LanguageSupport* c, Exception innerException) {
        Exception handlerException = null;
        try {
            bool finalThreadDomainContext = Interlocked.Decrement(ref initializedDomainCount) == 0;
            RunAppExitCallbacks();
            if (finalThreadDomainContext) {
                RunDefaultDomainUninitializer();
            }
        }
        catch (Exception exception) {
            handlerException = exception;
            ThrowNestedModuleLoadException(innerException, handlerException);
        }
        catch {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// LanguageSupport begins with a GC handle slot that holds the current stage's failure text.
    /// </summary>
    [SecurityCritical]
    internal static CrtImplementationDetails.LanguageSupport* LanguageSupportInit(CrtImplementationDetails.LanguageSupport* c) {
        GcHandleInit((gcroot_string*)c);
        return c;
    }

    [SecurityCritical]
    internal static void LanguageSupportDestroy(CrtImplementationDetails.LanguageSupport* c) {
        GcHandleFree((gcroot_string*)c);
    }

    /// <summary>
    /// Sets the general failure text, counts the domain, then runs the initialization, whose stages
    /// replace the text as they go. On any exception, cleanup runs only if the count was taken, and
    /// a ModuleLoadException carrying the last stage's text is thrown.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void LanguageSupportInitialize(CrtImplementationDetails.LanguageSupport* c) {
        bool exceptionHandlerComplete = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try {
            GcHandleSetTarget((gcroot_string*)c, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The empty try with the work in finally keeps the increment and the flag together: a
            // thread abort cannot split them, so cleanup decrements exactly when the count was
            // raised.
            try {
            }
            finally {
                Interlocked.Increment(ref initializedDomainCount);
                exceptionHandlerComplete = true;
            }
            LanguageSupportRunInitialization(c);
        }
        catch (Exception exception) {
            if (exceptionHandlerComplete) {
                CleanupOnFailure(c, exception);
            }
            ThrowModuleLoadException(GcHandleTarget((gcroot_string*)c), exception);
        }
        catch {
            if (exceptionHandlerComplete) {
                CleanupOnFailure(c, null);
            }
            ThrowModuleLoadException(GcHandleTarget((gcroot_string*)c), (Exception)null);
        }
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its raw value at offset 0;
    /// GcHandleFree must later release it.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static gcroot_string* GcHandleInit(gcroot_string* c) {
        IntPtr gcHandlePtr = (IntPtr)GCHandle.Alloc(null);
        *(void**)c = gcHandlePtr.ToPointer();
        return c;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot; calling any GcHandle helper on the slot afterwards is
    /// invalid.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void GcHandleFree(gcroot_string* c) {
        IntPtr self = new IntPtr(*(void**)c);
        GCHandle handle = (GCHandle)self;
        handle.Free();
        *(int*)c = 0;
    }

    /// <summary>
    /// Replaces the handle's target with t and returns c; the slot itself does not change.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static gcroot_string* GcHandleSetTarget(gcroot_string* c, string t) {
        IntPtr self = new IntPtr(*(void**)c);
        GCHandle handle = (GCHandle)self;
        handle.Target = t;
        return c;
    }

    /// <summary>
    /// Returns the target cast to string, or null when none has been set.
    /// </summary>
    [SecuritySafeCritical]
    internal static string GcHandleTarget(gcroot_string* c) {
        IntPtr self = new IntPtr(*(void**)c);
        GCHandle handle = (GCHandle)self;
        return (string)handle.Target;
    }

    /// <summary>
    /// Reads the exception code from the first field of the record; if it equals the constant
    /// compared here the process is aborted through terminate, otherwise 0 is returned, which for
    /// an exception filter means keep searching.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
    internal static int FilterNativeException(_EXCEPTION_POINTERS* pExPtrs) {
        EHExceptionRecord* pExRecord = *(EHExceptionRecord**)pExPtrs;
        if (*(int*)pExRecord == -529697949) {
            terminate();
        }
        return 0;
    }

    /// <summary>
    /// Returns the GCHandle as a boxed value, or null when lockHandle is null.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static ValueType GetLockHandle() {
        ValueType valType;
        if (lockHandle != null) {
            IntPtr gchPtr = new IntPtr(lockHandle);
            valType = (ValueType)GCHandle.FromIntPtr(gchPtr);
        } else {
            valType = null;
        }
        return valType;
    }

    /// <summary>
    /// Drops the stored handle value before SetLockObject installs the new lock object.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void SetLock(object value) {
        lockHandle = null;
        SetLockObject(value);
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized() {
        bool result;
        if (GetLockObject() != null) {
            result = true;
        } else {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// The first reference creates a fresh lock object and starts the count at 0 before the
    /// increment, so the count is 1 after the first call.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockRef() {
        if (!IsLockInitialized()) {
            SetLock(new object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }

    /// <summary>
    /// The last release frees the lock object; calling this with the count already at 0 trips the
    /// first assert.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockRef() {
        Debug.Assert(lockRefCount > 0, "Reference count must be greater than zero");
        lockRefCount = lockRefCount - 1;
        if (lockRefCount == 0) {
            Debug.Assert(IsLockInitialized(), "Lock must be initialized");
            FreeLockObject();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock() {
        Monitor.Enter(GetLockObject());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock() {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Enters the lock only when it exists and reports whether it did; callers must call
    /// TryExitLock only when this returned true.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock() {
        bool result = false;
        if (IsLockInitialized()) {
            EnterLock();
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock() {
        bool result = false;
        if (IsLockInitialized()) {
            ExitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Adds a reference, creating the lock if needed, and reports whether a lock object now exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock() {
        AddLockRef();
        return IsLockInitialized();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLock() {
        ReleaseLockRef();
    }

    /// <summary>
    /// Appends func to an at-exit table whose encoded start and end and capacity are passed by
    /// pointer, so the same code serves the process and per-domain tables. Returns 0 when func was
    /// stored and -1 for a null func, an unavailable lock or out-of-memory.
    /// </summary>
    [SecurityCritical]
    internal static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, void*** __ponexitend_e, void*** __ponexitbegin_e) {
        bool ownsLock = true;
        int result;
        delegate*<void> registered = null;
        if (func == null) {
            result = -1;
        } else {
            if (TryEnterLock() == ownsLock) {
                try {
                    try {
                        void** __onexitbase = (void**)DecodePointer((void*)*__ponexitbegin_e);
                        void** __onexittop = (void**)DecodePointer((void*)*__ponexitend_e);
                        // Entries are 4 bytes wide, so the byte span divided by 4 is the number of
                        // entries in use; the table is full when that reaches the capacity.
                        if (*__pexit_list_size - 1U < (uint)((byte*)__onexittop - (byte*)__onexitbase) / 4U) {
                            try {
                                uint a_ulSize;
                                // Grows by the current capacity, capped at 2048 bytes, 512
                                // entries. From 32 entries, 128 bytes are added and the capacity
                                // becomes 64; from 600, 2048 bytes and 512 entries are added.
                                if (*__pexit_list_size * 4U < 2048U) {
                                    a_ulSize = *__pexit_list_size * 4U;
                                } else {
                                    a_ulSize = 2048U;
                                }
                                IntPtr ptrReallocSize = new IntPtr((int)(*__pexit_list_size * 4U + a_ulSize));
                                IntPtr ptrFromFixedPtr = new IntPtr((void*)__onexitbase);
                                IntPtr ptrRealloc = Marshal.ReAllocHGlobal(ptrFromFixedPtr, ptrReallocSize);
                                // The old top is rebased onto the new block by keeping its byte
                                // offset from the old base, since reallocation may move the table.
                                __onexittop = (void**)((byte*)ptrRealloc.ToPointer() + ((byte*)__onexittop - (byte*)__onexitbase));
                                __onexitbase = (void**)ptrRealloc.ToPointer();
                                uint size_inc;
                                if (512U < *__pexit_list_size) {
                                    size_inc = 512U;
                                } else {
                                    size_inc = *__pexit_list_size;
                                }
                                *__pexit_list_size = *__pexit_list_size + size_inc;
                            }
                            catch (OutOfMemoryException) {
                                // When the larger growth runs out of memory, a second try adds
                                // only 4 entries, 16 bytes; if that fails too, the outer handler
                                // leaves func unregistered.
                                IntPtr ptrReallocSize = new IntPtr((int)(*__pexit_list_size * 4U + 16U));
                                IntPtr ptrFromFixedPtr = new IntPtr((void*)__onexitbase);
                                IntPtr ptrRealloc = Marshal.ReAllocHGlobal(ptrFromFixedPtr, ptrReallocSize);
                                __onexittop = (void**)((byte*)ptrRealloc.ToPointer() + ((byte*)__onexittop - (byte*)__onexitbase));
                                __onexitbase = (void**)ptrRealloc.ToPointer();
                                *__pexit_list_size = *__pexit_list_size + 4U;
                            }
                        }
                        *__onexittop = func;
                        // The table is written back in encoded form only after the new entry is in
                        // place, so the stored bounds always cover initialized slots.
                        __onexittop = __onexittop + 1;
                        registered = func;
                        *__ponexitbegin_e = (void**)EncodePointer((void*)__onexitbase);
                        *__ponexitend_e = (void**)EncodePointer((void*)__onexittop);
                    }
                    catch (OutOfMemoryException) {
                    }
                }
                finally {
                    // Runs on every path out of the try block, so the lock is released even when
                    // reallocation fails.
                    TryExitLock();
                }
            }
            if (registered == null) {
                result = -1;
            } else {
                result = 0;
            }
        }
        return result;
    }

    /// <summary>
    /// Sets up the process-wide table with 128 bytes, 32 four-byte entries, with start and end
    /// equal for an empty table. Returns 1 only when a lock object exists afterwards; it must run
    /// in the default domain.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static int _initatexit_m() {
        bool ownsLock = true;
        Debug.Assert(AppDomain.CurrentDomain.IsDefaultAppDomain(), "This function must be called in the default domain");
        int retVal = 0;
        if (InitializeLock() == ownsLock) {
            IntPtr ptrFromFixedPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (void**)EncodePointer(ptrFromFixedPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32U;
            retVal = 1;
        }
        return retVal;
    }

    /// <summary>
    /// Per-domain twin of _initatexit_m, except that it returns 1 even when no lock object exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_app_domain() {
        bool ownsLock = true;
        if (InitializeLock() == ownsLock) {
            IntPtr ptrFromFixedPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (void**)EncodePointer(ptrFromFixedPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32U;
        }
        return 1;
    }

    /// <summary>
    /// The module is found through a type that lives in it, so method tokens resolve against this
    /// module and not the calling assembly.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle() {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the incoming pointer value as a metadata method token, resolves it in this module and
    /// returns the real entry point; a value that is not a valid token here makes
    /// ResolveMethodHandle throw.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) {
        ModuleHandle module = GetThisModuleHandle();
        RuntimeMethodHandle methodHandle = module.ResolveMethodHandle((int)methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
