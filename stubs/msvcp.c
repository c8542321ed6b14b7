/* Stand-in for the MSVC C++ library functions that retarget calls: container proxies of the debug
   iterators, std::exception, error names, and the throws of std::out_of_range, std::length_error and
   std::bad_alloc. A C++ exception that reaches managed code arrives there as an SEHException, so the
   throws raise one, with the library's message, through the Mono runtime that hosts the program. */
#define _GNU_SOURCE
#include <stdlib.h>
#include <string.h>

void* mono_get_corlib(void);
void* mono_exception_from_name_msg(void* image, const char* space, const char* name, const char* msg);
void mono_raise_exception(void* ex);

static void raise_native(const char* what) {
    mono_raise_exception(mono_exception_from_name_msg(mono_get_corlib(), "System.Runtime.InteropServices", "SEHException", what));
}

void ThrowOutOfRange(const char* what) { raise_native(what); }
void ThrowLengthError(const char* what) { raise_native(what); }
void ThrowBadAlloc(void) { raise_native("bad allocation"); }

/* _Container_proxy: container at 0, first iterator at 4; _Iterator_base12: proxy at 0, next at 4. */
void ContainerBaseRelease(void** base) {
    void** proxy = *base;
    if (proxy != NULL) {
        void** it;
        for (it = proxy[1]; it != NULL; it = it[1]) {
            it[0] = NULL;
        }
        proxy[1] = NULL;
    }
}

void ContainerBaseSwap(void** left, void** right) {
    void** proxy = *left;
    *left = *right;
    *right = proxy;
    if (*left != NULL) {
        ((void**)*left)[0] = left;
    }
    if (*right != NULL) {
        ((void**)*right)[0] = right;
    }
}

/* std::exception: v-table at 0, message at 4, owns-message flag at 8. */
void ExceptionDestroy(char* e) {
    if (e[8] != 0) {
        free(*(char**)(e + 4));
    }
    *(char**)(e + 4) = NULL;
}

void __ExceptionPtrCopy(void* dest, const void* src) {
    memcpy(dest, src, 8);
}

const char* GenericErrorName(int err) {
    return strerrordesc_np(err);
}
