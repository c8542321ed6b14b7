/*
 * Declares the native types the program passes around as fixed-size structs without fields, plus
 * the enums and exception classes used by Module1's start-up code. Only the Size values carry
 * information: they let pointer steps and locals match the native layout. Module1 casts between
 * pointers to structs of equal size, for example from basic_string_char to _String_val_char, so
 * those sizes must stay in step.
 */
using System;
using System.Runtime.InteropServices;

// The program's native classes, as opaque value types sized to their 32-bit layout; Module1 reads their fields at byte offsets.

namespace std {
    /// <summary>
    /// Module1 uses these 28 bytes as follows: the proxy pointer at 0; 16 bytes at 4 holding either
    /// up to 15 chars plus the terminator or a heap pointer; the length at 20; and the reserve at
    /// 24. The vector code steps through its elements by this same 28.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct basic_string_char { }
    /// <summary>
    /// Same 28-byte layout as basic_string_char; the 16 inline bytes hold 7 wide chars plus the
    /// terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct basic_string_wchar { }
    /// <summary>
    /// Proxy at 0, then the first, last and end element pointers at 4, 8 and 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct vector_string { }
    /// <summary>
    /// Same size as vector_string, so a vector_string pointer is cast to this type to reach the
    /// allocator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Vector_alloc_string { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Vector_val_string { }
    /// <summary>
    /// These four types share basic_string_char's 28 bytes; Module1 casts a string pointer to them
    /// for the buffer and allocator helpers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct _String_val_char { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct _String_val_wchar { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct _String_alloc_char { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct _String_alloc_wchar { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _String_iterator_char { }
    /// <summary>
    /// 8 bytes of _Iterator012 base, followed by the word at offset 8 that the iterator copy
    /// helpers copy after the base.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _String_const_iterator_char { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Iterator012_char { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _String_iterator_wchar { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _String_const_iterator_wchar { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Iterator012_wchar { }
    /// <summary>
    /// The allocator types hold no data; Size = 1 keeps each one addressable, since Module1 takes
    /// the address of _Wrap_alloc locals and passes it on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_char { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Wrap_alloc_char { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_wchar { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Wrap_alloc_wchar { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_proxy { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Wrap_alloc_string { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_string { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct jj { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct dc { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct fpos_int { }
    /// <summary>
    /// The stream types are opaque here; only their sizes are declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 88)] internal struct basic_ostream_char { }
    [StructLayout(LayoutKind.Sequential, Size = 60)] internal struct basic_streambuf_char { }
    [StructLayout(LayoutKind.Sequential, Size = 72)] internal struct basic_ios_char { }
    /// <summary>
    /// Holds just the proxy pointer; StringVectorReallocate views a vector through this type when
    /// it releases the iterators.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Container_base12 { }
    /// <summary>
    /// Word 0 points back to the owning container, and word 4 heads the list of attached iterators.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Container_proxy { }
    /// <summary>
    /// Word 0 is the iterator's proxy, which IteratorBaseAttach and IteratorBaseDetach read and
    /// write.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Iterator_base12 { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Lockit { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Nonscalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct exception { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct exception_ptr { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct runtime_error { }
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct system_error { }
    /// <summary>
    /// Module1 holds one _Generic_error_category and one _System_error_category as statics and
    /// hands them out as pointers to this 4-byte type, so all three sizes agree.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct error_category { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct error_code { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct error_condition { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Generic_error_category { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Iostream_error_category { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _System_error_category { }

    [StructLayout(LayoutKind.Sequential, Size = 56)]
    internal struct ios_base {
        [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct failure { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct locale {
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct id { }
    }
}

/// <summary>
/// Same 4 bytes as LanguageSupport, which LanguageSupportRunInitialization views through this type
/// to store its phase messages.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_string { }
/// <summary>
/// The program's own types; the runtime code reads none of their fields, but their sizes must match
/// the native layout for pointer steps and arrays over them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 548)] internal struct Picture { }
[StructLayout(LayoutKind.Sequential, Size = 540)] internal struct PictureList { }
[StructLayout(LayoutKind.Sequential, Size = 532)] internal struct Video { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Matrix { }
[StructLayout(LayoutKind.Sequential, Size = 3)] internal struct pixelType { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct intensityType { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct imageSize { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct videoSize { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct gradient2D { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct gradient3D { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct IndexOutOfBoundsException { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct IncompatibleMatricesException { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct NotInvertibleMatrixException { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct IncompatibleDimensionsException { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct FileNotFoundException { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct FolderNotFoundException { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GCException { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct LinkedBlockList { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NodeBlock { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct ArcBlock { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NodePtrBlock { }
[StructLayout(LayoutKind.Sequential, Size = 72)] internal struct Energy { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct _iobuf { }
[StructLayout(LayoutKind.Sequential, Size = 320)] internal struct _WIN32_FIND_DATAA { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _EXCEPTION_POINTERS { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct EHExceptionRecord { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _s__ThrowInfo { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { }

/// <summary>
/// Values in order; native initialisers run only from __uninitialized, and __initializing stays set
/// if one of them throws.
/// </summary>
internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

[StructLayout(LayoutKind.Sequential, Size = 56)]
internal struct Graph {
    /// <summary>
    /// Both values are explicit, so reordering the members does not change the numbers.
    /// </summary>
    internal enum termtype { SOURCE = 0, SINK = 1 }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct node_st { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct arc_st { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct nodeptr_st { }
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct GCoptimization {
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DataCostFnFromArray { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct DataCostFnFromFunction { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DataCostFnFromFunctionExtra { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SmoothCostFnFromArray { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct SmoothCostFnFromFunction { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SmoothCostFnFromFunctionExtra { }
}

[StructLayout(LayoutKind.Sequential, Size = 148)] internal struct GCoptimizationGridGraph { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct GCoptimizationMultiGridGraph { }
[StructLayout(LayoutKind.Sequential, Size = 196)] internal struct GCoptimization3DGridGraph { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct GCoptimization2DSeamGraph { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct GCoptimizationFwdEn2DSeamGraph { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct GCoptimization3DSeamGraph { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct GCoptimizationFwdEn3DSeamGraph { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct GCoptimizationGeneralGraph { }

namespace CrtImplementationDetails {
    /// <summary>
    /// Lives on the stack in Module1's static constructor and is passed by address to the
    /// LanguageSupport calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LanguageSupport { }
    internal class ThisModule { }

    internal static class Progress {
        /// <summary>
        /// Each phase moves from Uninitialized to Started to Completed; a phase left at Started
        /// means its initialisers did not finish.
        /// </summary>
        internal enum State { Uninitialized, Started, Completed }
    }

    internal class ModuleLoadException : Exception {
        internal ModuleLoadException(string message) : base(message) { }
        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Carries a second exception in NestedException alongside InnerException, so one object
    /// reports both.
    /// </summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException {
        internal Exception NestedException;
        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) {
            NestedException = nestedException;
        }
    }
}
