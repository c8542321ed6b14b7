/*
 * Tests the string, wide-string, vector and exit-list routines of Module1 on values built by hand
 * on the stack. Narrow strings are created with Make and read back with Text, then appended to,
 * inserted into, erased, assigned and compared. Lengths are chosen to make the strings grow, and
 * each test destroys the strings it made. The exit-list test swaps in a fresh list, registers two
 * callbacks, runs them and restores the saved globals.
 */
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class RuntimeTests {
    /// <summary>
    /// Appended to by First and Second so the exit-list test can see the order they ran in.
    /// </summary>
    static string order = "";

    static void Make(std.basic_string_char* s, string text) {
        // The bytes get an explicit terminator and are pinned only during StringInit, so the
        // string must not refer to them afterwards.
        fixed (byte* p = Encoding.ASCII.GetBytes(text + "\0")) {
            Module1.StringInit(s, (sbyte*)p);
        }
    }

    static string Text(std.basic_string_char* s) {
        return new string(Module1.StringCStr(s));
    }

    static void First() { order += "1"; }

    static void Second() { order += "2"; }

    [Fact]
    public void AppendSwitchesFromSmallBufferToHeap() {
        std.basic_string_char s, tail;
        Make(&s, "short");
        Make(&tail, " and then much longer");
        // 5 + 21 = 26 characters, so the result needs room for at least 26.
        Module1.StringAppend(&s, &tail);
        Assert.Equal("short and then much longer", Text(&s));
        Assert.True(Module1.StringCapacity(&s) >= 26U);
        Module1.StringDestroy(&s);
        Module1.StringDestroy(&tail);
    }

    [Fact]
    public void AppendOfOwnTextSurvivesGrowth() {
        std.basic_string_char s;
        Make(&s, "0123456789");
        // The source is the tail "456789" of s itself; 10 + 6 = 16 characters, so the append grows
        // s while reading from its own old text.
        Module1.StringAppend(&s, Module1.StringCStr(&s) + 4);
        Assert.Equal("0123456789456789", Text(&s));
        Module1.StringDestroy(&s);
    }

    [Fact]
    public void InsertAndEraseKeepTheRest() {
        std.basic_string_char s, middle;
        Make(&s, "head tail");
        Make(&middle, "long middle part ");
        // Inserted at 5, just after "head ", the 17-character middle lands before "tail"; erasing
        // 17 from 5 removes exactly it.
        Module1.StringInsert(&s, 5U, &middle);
        Assert.Equal("head long middle part tail", Text(&s));
        Module1.StringErase(&s, 5U, 17U);
        Assert.Equal("head tail", Text(&s));
        Module1.StringDestroy(&s);
        Module1.StringDestroy(&middle);
    }

    [Fact]
    public void AssignCopiesAndCompareOrders() {
        std.basic_string_char a, b;
        Make(&a, "abc");
        Make(&b, "a much longer text than fifteen");
        // Four characters from position 2 of b give "much".
        Module1.StringAssign(&a, &b, 2U, 4U);
        Assert.Equal("much", Text(&a));
        // npos as the count takes the whole of b, so the two compare equal.
        Module1.StringAssign(&a, &b, 0U, Module1.npos);
        Assert.Equal(0, Module1.StringCompare(&a, &b));
        // Cutting a to its first 5 characters leaves a proper prefix of b, which orders before it.
        Module1.StringErase(&a, 5U);
        Assert.True(Module1.StringCompare(&a, &b) < 0);
        Assert.True(Module1.StringCompare(&b, &a) > 0);
        Module1.StringDestroy(&a);
        Module1.StringDestroy(&b);
    }

    [Fact]
    public void PositionOutOfRangeThrows() {
        std.basic_string_char s;
        // The lambda captures p, since C# cannot take the address of a captured local.
        std.basic_string_char* p = &s;
        Make(p, "abc");
        // Position 4 lies past the end of the 3-character string.
        var e = Assert.Throws<SEHException>(() => { Module1.StringErase(p, 4U); });
        Assert.Equal("invalid string position", e.Message);
        Module1.StringDestroy(p);
    }

    [Fact]
    public void WideStringGrowsToHeapAndBack() {
        std.basic_string_wchar w;
        Module1.WideStringTidy(&w, false, 0U);
        // Room for 20 characters is made before they are written through the mutable pointer, and
        // the size is set only afterwards.
        Module1.WideStringGrow(&w, 20U, false);
        char* p = Module1.WideStringMutablePtr((std._String_val_wchar*)&w);
        for (int i = 0; i < 20; i = i + 1) {
            p[i] = (char)('a' + i);
        }
        Module1.WideStringSetSize(&w, 20U);
        // Erasing from position 3 leaves "abc", which must still read back after growing with the
        // flag set.
        Module1.WideStringErase(&w, 3U);
        Module1.WideStringGrow(&w, 3U, true);
        Assert.Equal(7U, *(uint*)((byte*)&w + 24));
        Assert.Equal("abc", new string(Module1.WideStringPtr((std._String_val_wchar*)&w)));
    }

    [Fact]
    public void VectorGrowthKeepsElements() {
        std.vector_string v;
        std.basic_string_char s;
        Module1.StringVectorInit(&v);
        for (int i = 0; i < 19; i = i + 1) {
            Make(&s, "frame " + i + new string('x', i));
            // Each source string is destroyed right after the push, so the vector's elements must
            // not depend on it.
            Module1.StringVectorPushBack(&v, &s);
            Module1.StringDestroy(&s);
        }
        // Pushes element 0 of the vector into itself, so the argument points into storage the push
        // may move; index 19 must still read "frame 0".
        Module1.StringVectorPushBack(&v, Module1.StringVectorAt(&v, 0U));
        Assert.Equal(20U, Module1.StringVectorSize(&v));
        for (int i = 0; i < 19; i = i + 1) {
            Assert.Equal("frame " + i + new string('x', i), Text(Module1.StringVectorAt(&v, (uint)i)));
        }
        Assert.Equal("frame 0", Text(Module1.StringVectorAt(&v, 19U)));
        Module1.StringVectorDestroy(&v);
    }

    [Fact]
    public void ExitListRunsLastRegisteredFirst() {
        // The three exit-list globals are saved first and written back at the end, leaving the
        // real list as it was.
        uint size = Module1.__exit_list_size_app_domain;
        var begin = Module1.__onexitbegin_app_domain;
        var end = Module1.__onexitend_app_domain;
        Module1._initatexit_app_domain();
        fixed (uint* s = &Module1.__exit_list_size_app_domain) {
            fixed (void*** e = &Module1.__onexitend_app_domain, b = &Module1.__onexitbegin_app_domain) {
                // Both calls get pinned addresses of the size and of the end and begin pointers,
                // and register First, then Second.
                Module1._atexit_helper(&First, s, e, b);
                Module1._atexit_helper(&Second, s, e, b);
            }
        }
        Module1._app_exit_callback();
        // Second ran before First: the last callback registered runs first.
        Assert.Equal("21", order);
        Module1.__exit_list_size_app_domain = size;
        Module1.__onexitbegin_app_domain = begin;
        Module1.__onexitend_app_domain = end;
    }
}
