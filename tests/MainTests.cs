/*
 * Drives the program end to end through Module1.Main. Each test writes PPM pictures built by
 * Picture into a fresh temp folder, runs the image or video command with a method number and a
 * column count, then reads the results back. RemovedColumns and AssertInOrder turn an input and an
 * output picture into a verdict: either one pixel goes from each row, with its column drifting at
 * most one between rows or frames, or every row keeps its pixels in their old order. Both checks
 * rely on Picture giving every pixel of a row its own value. The last test captures standard error
 * to check exit codes and messages for bad command lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class MainTests {
    internal static string Scratch() {
        // The GUID in "N" form makes every call a new folder, so tests never see each other's
        // files.
        string folder = Path.Combine(Path.GetTempPath(), "retarget-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    // Pixels as [y][x] = 0xRRGGBB.
    internal static void WritePpm(string file, int[][] pixels) {
        var bytes = new MemoryStream();
        // Width is the length of row 0 and height the row count, so every row must be as long as
        // the first. The header carries a comment line, so whatever loads these files has to
        // accept PPM comments.
        byte[] header = Encoding.ASCII.GetBytes("P6\n# made by a test\n" + pixels[0].Length + " " + pixels.Length + "\n255\n");
        bytes.Write(header, 0, header.Length);
        foreach (int[] row in pixels) {
            foreach (int p in row) {
                // Shifting and casting to byte keeps the low 8 bits of each channel, written red,
                // green, blue in that order.
                bytes.Write(new[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p }, 0, 3);
            }
        }
        File.WriteAllBytes(file, bytes.ToArray());
    }

    internal static int[][] ReadPpm(string file) {
        byte[] bytes = File.ReadAllBytes(file);
        // Only the first 20 bytes are split on spaces and newlines into at most 5 parts, so fields
        // 1 and 2 are width and height only when the header has no comment line, unlike
        // WritePpm's.
        string[] header = Encoding.ASCII.GetString(bytes, 0, 20).Split(new[] { ' ', '\n' }, 5);
        int width = int.Parse(header[1]), height = int.Parse(header[2]);
        // Pixel data is taken from the end of the file, so the header's length never has to be
        // parsed: a 20 by 12 picture is the last 720 bytes.
        int start = bytes.Length - width * height * 3;
        return Enumerable.Range(0, height).Select(y => Enumerable.Range(0, width).Select(x => {
            int i = start + (y * width + x) * 3;
            return bytes[i] << 16 | bytes[i + 1] << 8 | bytes[i + 2];
        }).ToArray()).ToArray();
    }

    // Distinct pixels along each row, and a white column at x = 11 that stands out from everything.
    internal static int[][] Picture(int width, int height, int frame) {
        // Channels never spill into each other: for the sizes and frames used, red is at most
        // 23·5+3·3=124, green below 97, blue at most 15·9+2=137. Red rises by 5 per column, so a
        // row's pixels all differ, and no other pixel reaches 0xFF in red. Example: x=2, y=1,
        // frame 0 gives 0x0A1B0B.
        return Enumerable.Range(0, height).Select(y => Enumerable.Range(0, width).Select(x =>
            x == 11 ? 0xFFFFFF : (x * 5 + frame * 3) << 16 | ((x * 7 + y * 13) % 97) << 8 | (y * 9 + x % 3)).ToArray()).ToArray();
    }

    // The column removed from each row, checking that the row is the input row less that one pixel.
    static int[] RemovedColumns(int[][] input, int[][] output) {
        return input.Select((row, y) => {
            // r is the first x where the rows disagree, or the output length when none do, meaning
            // the last pixel went; distinct row pixels make that x the removed one. Example:
            // [a,b,c,d] against [a,c,d] gives r=1.
            int r = Enumerable.Range(0, output[y].Length).Where(x => row[x] != output[y][x]).DefaultIfEmpty(output[y].Length).First();
            // Fails unless the output row is exactly the input row with index r dropped.
            Assert.Equal(row.Take(r).Concat(row.Skip(r + 1)), output[y]);
            return r;
        }).ToArray();
    }

    static int Run(params string[] args) {
        // Returns the program's exit code; these tests expect 0 on success and 1 on every failure.
        return Module1.Main(args);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void ImageSeamRemoval(int method) {
        string folder = Scratch();
        WritePpm(Path.Combine(folder, "in.ppm"), Picture(20, 12, 0));
        // Arguments are command, input, output, method and the number of columns to remove.
        Assert.Equal(0, Run("image", Path.Combine(folder, "in.ppm"), Path.Combine(folder, "one.ppm"), method.ToString(), "1"));
        int[] removed = RemovedColumns(Picture(20, 12, 0), ReadPpm(Path.Combine(folder, "one.ppm")));
        for (int y = 1; y < removed.Length; y++) {
            // Neighbouring rows may differ by at most one column, so the removed pixels form a
            // connected seam.
            Assert.InRange(removed[y] - removed[y - 1], -1, 1);
        }
        // At least one row removes something other than column 0.
        Assert.Contains(removed, x => x != 0);
        Assert.Equal(0, Run("image", Path.Combine(folder, "in.ppm"), Path.Combine(folder, "out.ppm"), method.ToString(), "6"));
        int[][] output = ReadPpm(Path.Combine(folder, "out.ppm"));
        Assert.Equal(12, output.Length);
        // Six removals take the width from 20 to 14 and leave the height at 12.
        Assert.All(output, row => Assert.Equal(14, row.Length));
        // The white column survives in every row.
        Assert.All(output, row => Assert.Contains(0xFFFFFF, row));
    }

    // Each output row keeps the first and last pixel of its input row and shows its pixels in order.
    static void AssertInOrder(int[][] input, int[][] output, int columns) {
        Assert.Equal(input.Length, output.Length);
        for (int y = 0; y < input.Length; y++) {
            Assert.Equal(input[y].Length - columns, output[y].Length);
            Assert.Equal(input[y][0], output[y][0]);
            Assert.Equal(input[y].Last(), output[y].Last());
            // Array.IndexOf locates each output pixel in its input row, which is exact only
            // because Picture's row pixels are distinct; strictly rising positions mean nothing
            // was reordered or repeated.
            int[] positions = output[y].Select(p => Array.IndexOf(input[y], p)).ToArray();
            Assert.True(positions.Zip(positions.Skip(1), (a, b) => a < b).All(ordered => ordered), "row " + y + " out of order");
        }
    }

    [Fact]
    public void ImageShiftMapKeepsTheContentInOrder() {
        string folder = Scratch();
        WritePpm(Path.Combine(folder, "in.ppm"), Picture(24, 16, 0));
        // Method 2 removes 5 columns, 24 to 19, and is checked only for order, not for one removed
        // pixel per row.
        Assert.Equal(0, Run("image", Path.Combine(folder, "in.ppm"), Path.Combine(folder, "out.ppm"), "2", "5"));
        AssertInOrder(Picture(24, 16, 0), ReadPpm(Path.Combine(folder, "out.ppm")), 5);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void VideoMethods(int method) {
        string input = Scratch(), output = Scratch();
        for (int t = 0; t < 3; t++) {
            WritePpm(Path.Combine(input, "frame" + t + ".ppm"), Picture(20, 10, t));
        }
        // Methods 0 and 1 remove one column; method 2 removes 4.
        Assert.Equal(0, Run("video", input, output, method.ToString(), method < 2 ? "1" : "4"));
        // Output frames are named by their index alone, whatever the input names were.
        Assert.Equal(new[] { "0.ppm", "1.ppm", "2.ppm" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
        for (int t = 0; t < 3 && method == 2; t++) {
            AssertInOrder(Picture(20, 10, t), ReadPpm(Path.Combine(output, t + ".ppm")), 4);
        }
        // The range is empty for method 2, which skips the seam checks below; each frame is
        // compared with its own input picture, since red depends on the frame.
        int[][] removed = Enumerable.Range(0, method < 2 ? 3 : 0).Select(t => RemovedColumns(Picture(20, 10, t), ReadPpm(Path.Combine(output, t + ".ppm")))).ToArray();
        for (int t = 0; t < removed.Length; t++) {
            for (int y = 0; y < 10; y++) {
                Assert.True(y == 0 || Math.Abs(removed[t][y] - removed[t][y - 1]) <= 1, "rows of frame " + t);
                // The removed column may also move by at most one between the same row of
                // consecutive frames.
                Assert.True(t == 0 || Math.Abs(removed[t][y] - removed[t - 1][y]) <= 1, "frames at row " + y);
            }
        }
    }

    [Fact]
    public void WrongCommandLinesAndMissingInputsFail() {
        var errors = new StringWriter();
        TextWriter saved = Console.Error;
        // Redirected so messages can be checked; the finally puts the real stream back for later
        // tests.
        Console.SetError(errors);
        try {
            // Four arguments are too few, resize is an unknown mode and method 3 is out of range;
            // since errors accumulates, the usage check only shows that at least one of these
            // three printed it.
            Assert.Equal(1, Run("image", "a.ppm", "b.ppm", "0"));
            Assert.Equal(1, Run("resize", "a.ppm", "b.ppm", "0", "1"));
            Assert.Equal(1, Run("image", "a.ppm", "b.ppm", "3", "1"));
            Assert.Contains("usage: retarget image", errors.ToString());
            Assert.Equal(1, Run("image", "/nonexistent/a.ppm", "b.ppm", "0", "1"));
            Assert.Contains("File not found: /nonexistent/a.ppm", errors.ToString());
            Assert.Equal(1, Run("video", "/nonexistent/frames", "out", "0", "1"));
            Assert.Contains("Folder not found or without PPM frames: /nonexistent/frames", errors.ToString());
        } finally {
            Console.SetError(saved);
        }
    }
}
