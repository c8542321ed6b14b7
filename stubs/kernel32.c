/* Stand-in for the KERNEL32 functions that retarget calls (Windows API):
   pointer encoding for the module's exit lists and the folder listing of the video command. */
#include <dirent.h>
#include <fnmatch.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

static unsigned long cookie;

void* EncodePointer(void* ptr) {
    if (cookie == 0) {
        cookie = ((unsigned long)getpid() << 16) ^ (unsigned long)time(NULL) ^ 0x5a5a5a5aUL;
    }
    return (void*)((unsigned long)ptr ^ cookie);
}

void* DecodePointer(void* ptr) {
    return EncodePointer(ptr);
}

/* WIN32_FIND_DATAA: attributes at 0, file size at 28 and 32, cFileName[260] at 44. */
struct find { DIR* dir; char pattern[260]; };

int FindNextFileA(void* handle, char* data) {
    struct find* f = handle;
    struct dirent* e;
    while ((e = readdir(f->dir)) != NULL) {
        if (fnmatch(f->pattern, e->d_name, 0) == 0) {
            memset(data, 0, 320);
            *(unsigned*)data = e->d_type == DT_DIR ? 0x10 : 0x80;
            strncpy(data + 44, e->d_name, 259);
            return 1;
        }
    }
    closedir(f->dir);
    f->dir = NULL;
    return 0;
}

void* FindFirstFileA(const char* path, char* data) {
    char dir[4096];
    struct find* f = malloc(sizeof(struct find));
    const char* slash = strrchr(path, '/');
    const char* back = strrchr(path, '\\');
    if (back > slash) {
        slash = back;
    }
    if (slash == NULL) {
        strcpy(dir, ".");
        slash = path - 1;
    } else {
        memcpy(dir, path, slash - path);
        dir[slash - path] = 0;
    }
    strncpy(f->pattern, slash + 1, 259);
    f->pattern[259] = 0;
    f->dir = opendir(dir);
    if (f->dir == NULL || !FindNextFileA(f, data)) {
        if (f->dir != NULL) {
            closedir(f->dir);
        }
        free(f);
        return (void*)-1;
    }
    return f;
}
