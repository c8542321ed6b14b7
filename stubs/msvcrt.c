/* Stand-in for the MSVC C runtime functions that have no C-library twin: _cexit, _time64, itoa, __security_init_cookie. */
#include <stdio.h>
#include <time.h>
#include <unistd.h>

unsigned __security_cookie;

void _cexit(void) {
    fflush(NULL);
}

long long _time64(long long* t) {
    long long now = (long long)time(NULL);
    if (t != NULL) {
        *t = now;
    }
    return now;
}

char* itoa(int value, char* buf, int radix) {
    char tmp[33];
    int i = 0, j = 0;
    unsigned u = (radix == 10 && value < 0) ? (unsigned)-value : (unsigned)value;
    do {
        int d = u % radix;
        tmp[i++] = (char)(d < 10 ? '0' + d : 'a' + d - 10);
        u /= radix;
    } while (u != 0);
    if (radix == 10 && value < 0) {
        buf[j++] = '-';
    }
    while (i > 0) {
        buf[j++] = tmp[--i];
    }
    buf[j] = 0;
    return buf;
}

void __security_init_cookie(void) {
    __security_cookie = ((unsigned)getpid() << 16) ^ (unsigned)time(NULL) ^ 0xbb40e64eU;
}
