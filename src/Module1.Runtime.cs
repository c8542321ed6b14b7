/*
 * Runs the module's start-up and shutdown, and supplies the string, vector and error-category
 * helpers that the rest of Module1 calls on raw native objects. The static constructor drives
 * LanguageSupport. LanguageSupportRunInitialization runs the default-domain step only in the
 * default AppDomain. RunDefaultDomainInitializers runs the __xi table and then the __xc_mp table,
 * each at most once. Strings and vectors are handled as bytes through pointers: every container
 * keeps its proxy pointer at offset 0, a string keeps its length at 20 and its reserve at 24, and
 * a vector keeps its first, last and end pointers at 4, 8 and 12. Exit callbacks registered with
 * _atexit_m are run newest first by _exit_list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

unsafe internal partial class Module1
{
    /// <summary>
    /// The largest uint. Passed as a count, it means "to the end", and npos minus the current
    /// length is the headroom that StringAppend checks before growing.
    /// </summary>
    internal static uint npos = uint.MaxValue;
    /// <summary>
    /// Raised once the __xc_mp table has run, so RunDefaultDomainInitializers never runs that table
    /// twice.
    /// </summary>
    internal static bool initializedPerProcess;
    internal static bool initializedPerAppDomain;
    /// <summary>
    /// Set together with nativeStartedHere, and only after the __xi table has returned.
    /// </summary>
    internal static bool initializedNative;
    internal static int initializedDomainCount;
    internal static bool nativeStartedHere;
    /// <summary>
    /// Non-zero while the module exit list holds entries; _exit_callback walks the list only in
    /// that case and zeroes this afterwards.
    /// </summary>
    internal static uint __exit_list_size;
    /// <summary>
    /// Bounds of the module exit list, stored encoded: _exit_list decodes both before use, and
    /// _atexit_m passes their addresses to _atexit_helper.
    /// </summary>
    internal static void** __onexitbegin_m;
    internal static void** __onexitend_m;
    /// <summary>
    /// Moves from __uninitialized through __initializing to __initialized; the __xi table runs only
    /// from __uninitialized.
    /// </summary>
    internal static __enative_startup_state __native_startup_state;
    internal static uint __native_dllmain_reason = uint.MaxValue;
    /// <summary>
    /// FixedAddressValueType keeps this static at one address, so the pointer that GenericCategory
    /// returns stays valid after its fixed block ends; the same holds for _System_object.
    /// </summary>
    [FixedAddressValueType]
    internal static std._Generic_error_category _Generic_object;
    [FixedAddressValueType]
    internal static std._System_error_category _System_object;
    // Initialiser tables as void*: Mono cannot load an array of function pointers.
    internal static void*[] __xi = { (delegate*<void>)&__security_init_cookie };
    /// <summary>
    /// Per-process initialisers, run in this order; each one registers the matching category
    /// destructor on the module exit list.
    /// </summary>
    internal static void*[] __xc_mp = { (delegate*<void>)&GenericObjectInit, (delegate*<void>)&SystemObjectInit };
    /// <summary>
    /// Native zero-terminated messages, built once when the type loads; the throw helpers below
    /// pass these pointers.
    /// </summary>
    internal static sbyte* invalidStringPosition = CString("invalid string position");
    internal static sbyte* stringTooLong = CString("string too long");
    internal static sbyte* invalidVectorSubscript = CString("invalid vector<T> subscript");
    internal static sbyte* vectorTooLong = CString("vector<T> too long");

    /// <summary>
    /// Runs at type load. LanguageSupportDestroy sits in finally, so the LanguageSupport local is
    /// torn down whether or not initialisation throws, and any exception still leaves the
    /// constructor.
    /// </summary>
    static Module1() {
        CrtImplementationDetails.LanguageSupport languageSupport;
        LanguageSupportInit(&languageSupport);
        try {
            LanguageSupportInitialize(&languageSupport);
        }
        finally {
            LanguageSupportDestroy(&languageSupport);
        }
    }

    /// <summary>
    /// Stores the new length at offset 20 and writes the zero terminator at that index, so the
    /// buffer must already hold at least _Newsize + 1 chars; a size of 5, for example, puts 0 in
    /// char 5.
    /// </summary>
    internal static void StringSetSize(std.basic_string_char* c, uint _Newsize) {
        *(uint*)((byte*)c + 20) = _Newsize;
        StringMutablePtr((std._String_val_char*)c)[_Newsize] = 0;
    }

    /// <summary>
    /// Wide form of StringSetSize: the terminator lands at char index _Newsize, which is byte 2 *
    /// _Newsize of the buffer.
    /// </summary>
    internal static void WideStringSetSize(std.basic_string_wchar* c, uint _Newsize) {
        *(uint*)((byte*)c + 20) = _Newsize;
        WideStringMutablePtr((std._String_val_wchar*)c)[_Newsize] = '\0';
    }

    /// <summary>
    /// The message does not depend on c: every narrow and wide string position error throws with
    /// invalidStringPosition, and every length error with stringTooLong.
    /// </summary>
    internal static void StringThrowOutOfRange(std.basic_string_char* c) {
        ThrowOutOfRange(invalidStringPosition);
    }

    internal static void StringThrowLengthError(std.basic_string_char* c) {
        ThrowLengthError(stringTooLong);
    }

    internal static void WideStringThrowOutOfRange(std.basic_string_wchar* c) {
        ThrowOutOfRange(invalidStringPosition);
    }

    internal static void WideStringThrowLengthError(std.basic_string_wchar* c) {
        ThrowLengthError(stringTooLong);
    }

    /// <summary>
    /// The allocator's limit less one, keeping room for the terminator: a limit of 100 gives 99,
    /// and a limit of 0 or 1 still gives 1.
    /// </summary>
    internal static uint StringMaxSize(std.basic_string_char* c) {
        std._Wrap_alloc_char _Al;
        uint _Num = CharMaxSize(GetCharAllocator((std._String_alloc_char*)c, &_Al));
        return _Num <= 1U ? 1U : _Num - 1U;
    }

    internal static uint WideStringMaxSize(std.basic_string_wchar* c) {
        std._Wrap_alloc_wchar _Al;
        uint _Num = WideMaxSize(GetWideAllocator((std._String_alloc_wchar*)c, &_Al));
        return _Num <= 1U ? 1U : _Num - 1U;
    }

    /// <summary>
    /// Picks the new reserve. _Newsize | 15 rounds up to the next 16k - 1, so 20 becomes 31. If
    /// that exceeds the maximum, the exact request is used. If it is less than a third of half the
    /// old reserve, the reserve grows by half instead, capped at the maximum. For example, _Myres
    /// 63 and _Newsize 20 give 31 / 3 = 10 &lt; 63 / 2 = 31, so the reserve becomes 94.
    /// </summary>
    internal static void StringReallocate(std.basic_string_char* c, uint _Newsize, uint _Oldlen) {
        uint _Myres = *(uint*)((byte*)c + 24);
        uint _Newres = _Newsize | 15U;
        if (StringMaxSize(c) < _Newres) {
            _Newres = _Newsize;
        } else if (_Newres / 3U < _Myres / 2U) {
            _Newres = _Myres <= StringMaxSize(c) - _Myres / 2U ? _Myres + _Myres / 2U : StringMaxSize(c);
        }
        std._Wrap_alloc_char _Al;
        // One extra char is allocated for the terminator.
        sbyte* _Ptr = CharAllocate(GetCharAllocator((std._String_alloc_char*)c, &_Al), _Newres + 1U);
        // The first _Oldlen chars are copied out before StringTidy(c, true, 0) frees the old
        // block. Only then are the new pointer stored at offset 4 and the reserve at 24, and
        // StringSetSize restores the length and terminator.
        CharCopy(_Ptr, StringMutablePtr((std._String_val_char*)c), _Oldlen);
        StringTidy(c, true, 0U);
        CharAllocConstruct(&_Al, (sbyte**)((byte*)c + 4), &_Ptr);
        *(uint*)((byte*)c + 24) = _Newres;
        StringSetSize(c, _Oldlen);
    }

    /// <summary>
    /// Wide counterpart of StringReallocate, rounding with 7 because the 16 inline bytes hold eight
    /// wide chars: a _Newsize of 10 becomes a reserve of 15.
    /// </summary>
    internal static void WideStringReallocate(std.basic_string_wchar* c, uint _Newsize, uint _Oldlen) {
        uint _Myres = *(uint*)((byte*)c + 24);
        uint _Newres = _Newsize | 7U;
        if (WideStringMaxSize(c) < _Newres) {
            _Newres = _Newsize;
        } else if (_Newres / 3U < _Myres / 2U) {
            _Newres = _Myres <= WideStringMaxSize(c) - _Myres / 2U ? _Myres + _Myres / 2U : WideStringMaxSize(c);
        }
        std._Wrap_alloc_wchar _Al;
        char* _Ptr = WideAllocate(GetWideAllocator((std._String_alloc_wchar*)c, &_Al), _Newres + 1U);
        WideCopy(_Ptr, WideStringMutablePtr((std._String_val_wchar*)c), _Oldlen);
        WideStringTidy(c, true, 0U);
        WideAllocConstruct(&_Al, (char**)((byte*)c + 4), &_Ptr);
        *(uint*)((byte*)c + 24) = _Newres;
        WideStringSetSize(c, _Oldlen);
    }

    /// <summary>
    /// Returns the string to its empty inline form, keeping its first _Newsize chars. When _Built
    /// is true and the reserve is 16 or more, the chars live in a heap block whose pointer sits at
    /// offset 4. That pointer is read out first, the slot is destroyed, _Newsize chars are copied
    /// back into the 16 inline bytes, and the block is freed with size reserve + 1, so _Newsize
    /// must be at most 15. When _Built is false nothing is read or freed, which suits memory not
    /// yet constructed.
    /// </summary>
    internal static void StringTidy(std.basic_string_char* c, bool _Built, uint _Newsize) {
        if (_Built && 16U <= *(uint*)((byte*)c + 24)) {
            sbyte* _Ptr = *(sbyte**)((byte*)c + 4);
            std._Wrap_alloc_char _Al;
            CharAllocDestroy(GetCharAllocator((std._String_alloc_char*)c, &_Al), (sbyte**)((byte*)c + 4));
            CharCopy((sbyte*)((byte*)c + 4), _Ptr, _Newsize);
            CharDeallocate(&_Al, _Ptr, *(uint*)((byte*)c + 24) + 1U);
        }
        *(uint*)((byte*)c + 24) = 15U;
        StringSetSize(c, _Newsize);
    }

    /// <summary>
    /// Wide version of StringTidy: the inline area holds 8 chars, so a reserve of 8 or more means a
    /// heap block, and the empty reserve is 7.
    /// </summary>
    internal static void WideStringTidy(std.basic_string_wchar* c, bool _Built, uint _Newsize) {
        if (_Built && 8U <= *(uint*)((byte*)c + 24)) {
            char* _Ptr = *(char**)((byte*)c + 4);
            std._Wrap_alloc_wchar _Al;
            WideAllocDestroy(GetWideAllocator((std._String_alloc_wchar*)c, &_Al), (char**)((byte*)c + 4));
            WideCopy((char*)((byte*)c + 4), _Ptr, _Newsize);
            WideDeallocate(&_Al, _Ptr, *(uint*)((byte*)c + 24) + 1U);
        }
        *(uint*)((byte*)c + 24) = 7U;
        WideStringSetSize(c, _Newsize);
    }

    /// <summary>
    /// Allocates one proxy and links both ways: the proxy's first word points back to c, and c's
    /// first word points to the proxy. The constructors here call this before touching any other
    /// field.
    /// </summary>
    internal static void ContainerProxyAlloc(void* c) {
        std._Container_proxy* _Proxy = ContainerProxyInit(AllocateProxies(1U, null));
        *(void**)_Proxy = c;
        *(std._Container_proxy**)c = _Proxy;
    }

    /// <summary>
    /// Frees the proxy named by c's first word and clears that word; callers release the contents
    /// before calling this.
    /// </summary>
    internal static void ContainerProxyFree(void* c) {
        std.allocator_proxy _Alproxy;
        ProxyAllocatorDeallocate(ProxyAllocatorInit(&_Alproxy), *(std._Container_proxy**)c, 1U);
        *(int*)c = 0;
    }

    /// <summary>
    /// The buffer is released through StringTidy first, then the value part is destroyed, and the
    /// proxy at offset 0 goes last.
    /// </summary>
    internal static void StringDestroy(std.basic_string_char* c) {
        StringTidy(c, true, 0U);
        StringValDestroy((std._String_val_char*)c);
        ContainerProxyFree(c);
    }

    /// <summary>
    /// Copy-constructs into raw memory. The proxy comes first. StringTidy(c, false, 0) then sets an
    /// empty inline state without reading the uninitialised fields. Finally all of _Right is
    /// assigned, from position 0 for npos chars.
    /// </summary>
    internal static std.basic_string_char* StringCopy(std.basic_string_char* c, std.basic_string_char* _Right) {
        ContainerProxyAlloc(c);
        StringTidy(c, false, 0U);
        return StringAssign(c, _Right, 0U, npos);
    }

    /// <summary>
    /// Starts like StringCopy, then appends the zero-terminated text at _Ptr.
    /// </summary>
    internal static std.basic_string_char* StringInit(std.basic_string_char* c, sbyte* _Ptr) {
        ContainerProxyAlloc(c);
        StringTidy(c, false, 0U);
        return StringAppend(c, _Ptr);
    }

    /// <summary>
    /// If _Ptr points into c's own buffer, the call is routed to the substring overload with that
    /// offset, because growing can free the block _Ptr points at. The length check throws once
    /// length + count would reach npos: a length of npos - 5 with a count of 5 throws. Chars are
    /// copied to the old end only when the count is non-zero and StringGrow returns true, and
    /// StringSetSize then writes the new terminator.
    /// </summary>
    internal static std.basic_string_char* StringAppend(std.basic_string_char* c, sbyte* _Ptr) {
        uint _Count = CharLength(_Ptr);
        if (StringInside(c, _Ptr)) {
            return StringAppend(c, c, (uint)(_Ptr - StringMutablePtr((std._String_val_char*)c)), _Count);
        }
        if (npos - *(uint*)((byte*)c + 20) <= _Count) {
            StringThrowLengthError(c);
        }
        uint _Num = *(uint*)((byte*)c + 20) + _Count;
        if (0U < _Count && StringGrow(c, _Num, false)) {
            CharCopy(StringMutablePtr((std._String_val_char*)c) + *(int*)((byte*)c + 20), _Ptr, _Count);
            StringSetSize(c, _Num);
        }
        return c;
    }

    /// <summary>
    /// Compares up to _N0 chars of c from _Off with _Count chars at _Ptr. An _Off past the length
    /// throws, and _N0 is clipped to what remains. When the common prefix matches, the shorter side
    /// orders first: "abc" with _N0 3 against "ab" with _Count 2 finds two equal chars and returns
    /// 1.
    /// </summary>
    internal static int StringCompare(std.basic_string_char* c, uint _Off, uint _N0, sbyte* _Ptr, uint _Count) {
        uint _Mysize = *(uint*)((byte*)c + 20);
        if (_Mysize < _Off) {
            StringThrowOutOfRange(c);
        }
        if (_Mysize - _Off < _N0) {
            _N0 = _Mysize - _Off;
        }
        int _Ans = CharCompare(StringPtr((std._String_val_char*)c) + _Off, _Ptr, _N0 < _Count ? _N0 : _Count);
        return _Ans != 0 ? _Ans : _N0 < _Count ? -1 : _N0 == _Count ? 0 : 1;
    }

    /// <summary>
    /// An iterator's first word is its proxy, and the proxy's word at offset 4 heads a singly
    /// linked list of its iterators. Attaching to _Right's proxy first unlinks c from any other
    /// proxy and then pushes c at the head of the list. Nothing changes if c already has that
    /// proxy, and a null proxy leaves c detached.
    /// </summary>
    internal static void IteratorBaseAttach(std._Iterator_base12* c, std._Iterator_base12* _Right) {
        std._Container_proxy* _Proxy = *(std._Container_proxy**)_Right;
        if (*(std._Container_proxy**)c != _Proxy) {
            IteratorBaseDetach(c);
            if (_Proxy != null) {
                *IteratorBaseNext(c) = *(std._Iterator_base12**)((byte*)_Proxy + 4);
                *(std._Iterator_base12**)((byte*)_Proxy + 4) = c;
                *(std._Container_proxy**)c = _Proxy;
            }
        }
    }

    /// <summary>
    /// Walks the proxy's list from its head slot to the link that points at c, splices c out by
    /// copying c's next link into that slot, and then clears c's proxy.
    /// </summary>
    internal static void IteratorBaseDetach(std._Iterator_base12* c) {
        std._Container_proxy* _Proxy = *(std._Container_proxy**)c;
        if (_Proxy != null) {
            std._Iterator_base12** _Pnext = (std._Iterator_base12**)((byte*)_Proxy + 4);
            while (*_Pnext != null && *_Pnext != c) {
                _Pnext = IteratorBaseNext(*_Pnext);
            }
            *_Pnext = *IteratorBaseNext(c);
            IteratorBaseClearProxy(c);
        }
    }

    /// <summary>
    /// Copies the base part through StringIteratorBaseCopy, which keeps the proxy linkage, and then
    /// copies the remaining word at offset 8 directly.
    /// </summary>
    internal static std._String_const_iterator_char* StringConstIteratorCopy(std._String_const_iterator_char* c, std._String_const_iterator_char* _Right) {
        StringIteratorBaseCopy((std._Iterator012_char*)c, (std._Iterator012_char*)_Right);
        *(int*)((byte*)c + 8) = *(int*)((byte*)_Right + 8);
        return c;
    }

    internal static std._String_const_iterator_wchar* WideConstIteratorCopy(std._String_const_iterator_wchar* c, std._String_const_iterator_wchar* _Right) {
        WideIteratorBaseCopy((std._Iterator012_wchar*)c, (std._Iterator012_wchar*)_Right);
        *(int*)((byte*)c + 8) = *(int*)((byte*)_Right + 8);
        return c;
    }

    /// <summary>
    /// Writes the pointer value *_V0 into *_Ptr; the allocator c is not read.
    /// </summary>
    internal static void CharPtrConstruct(std.allocator_char* c, sbyte** _Ptr, sbyte** _V0) {
        *_Ptr = *_V0;
    }

    internal static void WidePtrConstruct(std.allocator_wchar* c, char** _Ptr, char** _V0) {
        *_Ptr = *_V0;
    }

    internal static void StringVectorThrowOutOfRange(std.vector_string* c) {
        ThrowOutOfRange(invalidVectorSubscript);
    }

    internal static uint StringVectorMaxSize(std.vector_string* c) {
        std._Wrap_alloc_string _Al;
        return StringVectorMaxSize(GetStringAllocator((std._Vector_alloc_string*)c, &_Al));
    }

    internal static void StringVectorThrowLengthError(std.vector_string* c) {
        ThrowLengthError(vectorTooLong);
    }

    /// <summary>
    /// Moves the vector's elements into a new block of _Count strings. The elements are
    /// copy-constructed into it, and then the old ones are destroyed and their block freed.
    /// StringVectorCapacity(c) is read while the old pointers are still in place, so the old block
    /// is freed with its own size. The three pointers are written last; end is _Ptr + _Count * 28
    /// because each string takes 28 bytes, so 4 strings end 112 bytes in.
    /// </summary>
    internal static void StringVectorReallocate(std.vector_string* c, uint _Count) {
        std._Wrap_alloc_string _Al;
        std.basic_string_char* _Ptr = StringVectorAllocate(GetStringAllocator((std._Vector_alloc_string*)c, &_Al), _Count);
        std.basic_string_char* _First = *(std.basic_string_char**)((byte*)c + 4);
        std.basic_string_char* _Last = *(std.basic_string_char**)((byte*)c + 8);
        std.basic_string_char* _Newlast = UninitializedCopyStrings(_First, _Last, _Ptr, &_Al);
        // An empty vector has a null first pointer and no block to free.
        if (_First != null) {
            DestroyStringRange(_First, _Last, &_Al);
            StringVectorDeallocate(&_Al, _First, StringVectorCapacity(c));
        }
        // orphans the iterators, as _Orphan_all (ContainerBaseOrphanAll has no stand-in)
        ContainerBaseRelease((std._Container_base12*)c);
        *(byte**)((byte*)c + 12) = (byte*)_Ptr + _Count * 28U;
        *(std.basic_string_char**)((byte*)c + 8) = _Newlast;
        *(std.basic_string_char**)((byte*)c + 4) = _Ptr;
    }

    internal static void StringElementConstruct(std.allocator_string* c, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        StringCopy(_Ptr, _V0);
    }

    /// <summary>
    /// Moves instead of copying. The destination gets its own proxy, and the 24 bytes after the
    /// source's proxy (inline chars or heap pointer, length, reserve) are copied across.
    /// StringTidy(_V0, false, 0) then resets the source to empty without freeing, so the heap block
    /// belongs to _Ptr alone.
    /// </summary>
    internal static void StringElementConstructMove(std.allocator_string* c, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        ContainerProxyAlloc(_Ptr);
        memcpy((byte*)_Ptr + 4, (byte*)_V0 + 4, 24U);
        StringTidy(_V0, false, 0U);
    }

    internal static void StringElementConstructCopy(std.allocator_string* c, std.basic_string_char* _Ptr, std.basic_string_char* _V0) {
        StringCopy(_Ptr, _V0);
    }

    /// <summary>
    /// Constructs a copy of each string in [_First, _Last) at _Dest, stepping 28 bytes on both
    /// sides, and returns the position just past the last string built; an empty range returns
    /// _Dest unchanged.
    /// </summary>
    internal static std.basic_string_char* UninitializedCopyStrings(std.basic_string_char* _First, std.basic_string_char* _Last, std.basic_string_char* _Dest, std._Wrap_alloc_string* _Al, std.basic_string_char* _Type, std._Nonscalar_ptr_iterator_tag _Tag) {
        for (; _First != _Last; _First = (std.basic_string_char*)((byte*)_First + 28)) {
            StringAllocConstruct(_Al, _Dest, _First);
            _Dest = (std.basic_string_char*)((byte*)_Dest + 28);
        }
        return _Dest;
    }

    /// <summary>
    /// The proxy is allocated first, then first, last and end are all zeroed; StringVectorDestroy
    /// and StringVectorReallocate read a null first pointer as "no storage".
    /// </summary>
    internal static std.vector_string* StringVectorInit(std.vector_string* c) {
        ContainerProxyAlloc(c);
        memset((byte*)c + 4, 0, 12U);
        return c;
    }

    /// <summary>
    /// If _Val lies inside this vector, StringVectorReserveExtra may move the elements. Its byte
    /// offset from first is therefore taken before the reserve and used to find the value again
    /// afterwards. The new string is built at last, and last then advances by 28 bytes.
    /// </summary>
    internal static void StringVectorPushBack(std.vector_string* c, std.basic_string_char* _Val) {
        bool _Inside = StringVectorInside(c, _Val);
        int _Idx = (int)((byte*)_Val - *(byte**)((byte*)c + 4));
        StringVectorReserveExtra(c, 1U);
        if (_Inside) {
            _Val = (std.basic_string_char*)(*(byte**)((byte*)c + 4) + _Idx);
        }
        std._Wrap_alloc_string _Al;
        StringAllocConstruct(GetStringAllocator((std._Vector_alloc_string*)c, &_Al), *(std.basic_string_char**)((byte*)c + 8), _Val);
        *(byte**)((byte*)c + 8) = *(byte**)((byte*)c + 8) + 28;
    }

    /// <summary>
    /// Destroys the elements, frees the block and zeroes the three pointers, then tears down the
    /// value part and the proxy; an unallocated vector goes straight to those last two steps.
    /// </summary>
    internal static void StringVectorDestroy(std.vector_string* c) {
        std.basic_string_char* _First = *(std.basic_string_char**)((byte*)c + 4);
        if (_First != null) {
            std._Wrap_alloc_string _Al;
            DestroyStringRange(_First, *(std.basic_string_char**)((byte*)c + 8), GetStringAllocator((std._Vector_alloc_string*)c, &_Al));
            StringVectorDeallocate(&_Al, _First, StringVectorCapacity(c));
            memset((byte*)c + 4, 0, 12U);
        }
        StringVectorValDestroy((std._Vector_val_string*)c);
        ContainerProxyFree(c);
    }

    internal static void ErrorCategoryDestroy(std.error_category* c) {
    }

    internal static std.error_category* GenericCategory() {
        fixed (std._Generic_error_category* _Obj = &_Generic_object) {
            return (std.error_category*)_Obj;
        }
    }

    internal static std.error_category* SystemCategory() {
        fixed (std._System_error_category* _Obj = &_System_object) {
            return (std.error_category*)_Obj;
        }
    }

    // The categories have no v-table here: constructing one is registering its destructor.
    internal static void GenericObjectInit() {
        // Once registered, the destructor runs from the module exit list, after every callback
        // registered later.
        _atexit_m(&GenericObjectDestroy);
    }

    internal static void SystemObjectInit() {
        _atexit_m(&SystemObjectDestroy);
    }

    internal static void GenericObjectDestroy() {
        GenericCategoryDestroy((std._Generic_error_category*)GenericCategory());
    }

    internal static void SystemObjectDestroy() {
        SystemCategoryDestroy((std._System_error_category*)SystemCategory());
    }

    /// <summary>
    /// Passes the addresses of the module list's size and bounds, so _atexit_helper updates them in
    /// place, and returns its result.
    /// </summary>
    internal static int _atexit_m(delegate*<void> func) {
        fixed (uint* _Size = &__exit_list_size) {
            fixed (void*** _End = &__onexitend_m, _Begin = &__onexitbegin_m) {
                return _atexit_helper(func, _Size, _End, _Begin);
            }
        }
    }

    /// <summary>
    /// Calls each entry in table order; each void* is cast back to a no-argument function pointer,
    /// so every entry must really be one.
    /// </summary>
    internal static void _initterm_m(void*[] _Table) {
        for (int i = 0; i < _Table.Length; i = i + 1) {
            ((delegate*<void>)_Table[i])();
        }
    }

    /// <summary>
    /// Before each phase, the handle viewed through c is given that phase's message. The
    /// default-domain step runs only in the default AppDomain and only when IsReadyToInitialize
    /// agrees. The per-domain exit list is set up in every domain, and both per-domain flags are
    /// raised after it, before InitializeUninitializer is called.
    /// </summary>
    internal static void LanguageSupportRunInitialization(CrtImplementationDetails.LanguageSupport* c) {
        GcHandleSetTarget((gcroot_string*)c, "The C++ module failed to load during vtable initialization.\n");
        vtablesInitState = CrtImplementationDetails.Progress.State.Started;
        // no v-tables to fix up in this module
        vtablesInitState = CrtImplementationDetails.Progress.State.Completed;
        if (AppDomain.CurrentDomain.IsDefaultAppDomain() && IsReadyToInitialize()) {
            InitializeDefaultDomain(c);
        }
        GcHandleSetTarget((gcroot_string*)c, "The C++ module failed to load during appdomain initialization.\n");
        domainInitState = CrtImplementationDetails.Progress.State.Started;
        _initatexit_app_domain();
        initializedPerAppDomain = true;
        domainInitState = CrtImplementationDetails.Progress.State.Completed;
        domainInitialized = 1;
        InitializeUninitializer(c);
    }

    /// <summary>
    /// _initatexit_m runs first because the per-process table registers the category destructors
    /// through _atexit_m. The __xi table is guarded by __native_startup_state, which is set to
    /// __initializing before the calls. The __xc_mp table is guarded by initializedPerProcess. Each
    /// flag and Completed state is set only after its table returns, so a throwing initialiser
    /// leaves its phase at Started.
    /// </summary>
    internal static void RunDefaultDomainInitializers() {
        _initatexit_m();
        if (HasNativeInitializers() && __native_startup_state == __enative_startup_state.__uninitialized) {
            nativeInitState = CrtImplementationDetails.Progress.State.Started;
            __native_startup_state = __enative_startup_state.__initializing;
            _initterm_m(__xi);
            __native_startup_state = __enative_startup_state.__initialized;
            nativeStartedHere = true;
            initializedNative = true;
            nativeInitState = CrtImplementationDetails.Progress.State.Completed;
        }
        if (HasPerProcessInitializers() && !initializedPerProcess) {
            processInitState = CrtImplementationDetails.Progress.State.Started;
            _initterm_m(__xc_mp);
            initializedPerProcess = true;
            processInitState = CrtImplementationDetails.Progress.State.Completed;
            processInitialized = true;
        }
    }

    internal static bool HasPerProcessInitializers() {
        return __xc_mp.Length != 0;
    }

    internal static bool HasNativeInitializers() {
        return __xi.Length != 0;
    }

    internal static void RunDefaultDomainUninitializer() {
        UninitializeDefaultDomain(null);
    }

    /// <summary>
    /// The lock handle is a GCHandle stored as a raw pointer; with no handle the result is null.
    /// </summary>
    internal static object GetLockObject() {
        object _Handle = GetLockHandle();
        return _Handle != null ? ((GCHandle)_Handle).Target : null;
    }

    /// <summary>
    /// An existing handle is retargeted instead of a second one being allocated; only the first
    /// call allocates, storing GCHandle.ToIntPtr as a pointer in lockHandle.
    /// </summary>
    internal static void SetLockObject(object value) {
        object _Handle = GetLockHandle();
        if (_Handle != null) {
            GCHandle _Existing = (GCHandle)_Handle;
            _Existing.Target = value;
        } else {
            lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
        }
    }

    /// <summary>
    /// Frees the handle and nulls lockHandle, so a later SetLockObject allocates afresh; with no
    /// handle it does nothing.
    /// </summary>
    internal static void FreeLockObject() {
        object _Handle = GetLockHandle();
        if (_Handle != null) {
            ((GCHandle)_Handle).Free();
            lockHandle = null;
        }
    }

    /// <summary>
    /// Both bounds arrive encoded and are decoded first. Entries run from the last registered to
    /// the first, and null slots are skipped. Each slot is nulled before its call, so it no longer
    /// holds that entry while the entry runs. Afterwards the block at _Begin is freed with
    /// Marshal.FreeHGlobal.
    /// </summary>
    internal static void _exit_list(void** _Begin, void** _End) {
        _Begin = (void**)DecodePointer(_Begin);
        _End = (void**)DecodePointer(_End);
        while (--_End >= _Begin) {
            delegate*<void> _Func = (delegate*<void>)*_End;
            *_End = null;
            if (_Func != null) {
                _Func();
            }
        }
        Marshal.FreeHGlobal((IntPtr)_Begin);
    }

    /// <summary>
    /// Walks the module list only when it holds entries, then clears the size and both bounds, so a
    /// second call does nothing, and releases the lock.
    /// </summary>
    internal static void _exit_callback() {
        if (__exit_list_size != 0U) {
            _exit_list(__onexitbegin_m, __onexitend_m);
            __exit_list_size = 0U;
            __onexitbegin_m = null;
            __onexitend_m = null;
            ReleaseLock();
        }
    }

    /// <summary>
    /// Does the same as _exit_callback for the per-domain exit list.
    /// </summary>
    internal static void _app_exit_callback() {
        if (__exit_list_size_app_domain != 0U) {
            _exit_list(__onexitbegin_app_domain, __onexitend_app_domain);
            __exit_list_size_app_domain = 0U;
            __onexitbegin_app_domain = null;
            __onexitend_app_domain = null;
            ReleaseLock();
        }
    }
}

namespace CrtImplementationDetails {
    internal class ModuleUninitializer {
        /// <summary>
        /// Created when the class is first used; its constructor subscribes the instance to
        /// AppDomain.ProcessExit.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        /// <summary>
        /// Held as a stack, so enumeration runs the handlers newest first.
        /// </summary>
        private Stack<EventHandler> handlers = new Stack<EventHandler>();

        private ModuleUninitializer() {
            AppDomain.CurrentDomain.ProcessExit += SingletonDomainUnload;
        }

        internal void AddHandler(EventHandler handler) {
            lock (handlers) {
                handlers.Push(handler);
            }
        }

        /// <summary>
        /// Runs every handler under the same lock that AddHandler takes, so no handler is pushed
        /// during a run; the handlers stay on the stack afterwards.
        /// </summary>
        private void SingletonDomainUnload(object source, EventArgs arguments) {
            lock (handlers) {
                foreach (EventHandler handler in handlers) {
                    handler(source, arguments);
                }
            }
        }
    }
}
