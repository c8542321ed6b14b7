/*
 * Checks the picture, video, picture-list and matrix routines through Module1, handing them ANSI
 * path strings and reading pixels through raw pointers. PPM files come from MainTests' writer and
 * reader, so a load-and-save round trip can be compared pixel for pixel, and folder loads can be
 * checked for name order and size statistics. The last two tests pin down one-based matrix
 * indexing and the arithmetic of GradientDiff and DownsamplingIndex on small hand-computed inputs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class PictureTests {
    static sbyte* Text(string text) {
        // An unmanaged, null-terminated ANSI copy of the text, as the char-pointer parameters
        // take; it stays allocated.
        return (sbyte*)Marshal.StringToHGlobalAnsi(text);
    }

    static int Pixel(Picture* c, int x, int y) {
        // Packs the red, green and blue bytes as 0xRRGGBB, the layout MainTests.Picture uses, so
        // values compare directly. Arguments go x then y, while the test arrays index [y][x].
        byte* p = (byte*)Module1.PictureInputPixel(c, x, y);
        return p[0] << 16 | p[1] << 8 | p[2];
    }

    [Fact]
    public void APpmSavedAndLoadedBackIsEqual() {
        string folder = MainTests.Scratch();
        int[][] pixels = MainTests.Picture(13, 5, 0);
        MainTests.WritePpm(Path.Combine(folder, "in.ppm"), pixels);
        Picture* picture = Module1.PictureInit((Picture*)Module1.@new(548));
        // The loaded file starts with WritePpm's comment line.
        Module1.PictureLoad(picture, Text(Path.Combine(folder, "in.ppm")));
        Assert.Equal(13, Module1.PictureWidth(picture));
        Assert.Equal(pixels[4][12], Pixel(picture, 12, 4));
        Module1.PictureSave(picture, Text(Path.Combine(folder, "out.ppm")));
        // ReadPpm takes width and height from the second and third header fields, so this also
        // requires the saved header to carry no comment line.
        Assert.Equal(pixels, MainTests.ReadPpm(Path.Combine(folder, "out.ppm")));
    }

    [Fact]
    public void AFolderLoadsInNameOrder() {
        string folder = MainTests.Scratch();
        // Written out of name order, b, c, a, holding frames 1, 2, 0, so only sorting by name
        // makes frame t match Picture(6, 4, t).
        MainTests.WritePpm(Path.Combine(folder, "b.ppm"), MainTests.Picture(6, 4, 1));
        MainTests.WritePpm(Path.Combine(folder, "c.ppm"), MainTests.Picture(6, 4, 2));
        MainTests.WritePpm(Path.Combine(folder, "a.ppm"), MainTests.Picture(6, 4, 0));
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a frame");
        Video video;
        Module1.VideoInit(&video);
        Module1.VideoLoad(&video, Text(folder));
        // notes.txt is not counted as a frame.
        Assert.Equal(3, Module1.VideoTime(&video));
        Assert.Equal(6, Module1.VideoWidth(&video));
        for (int t = 0; t < 3; t++) {
            Assert.Equal(MainTests.Picture(6, 4, t)[2][3], Pixel(Module1.VideoFrame(&video, t), 3, 2));
        }
        // A fourth picture of another size, which the list accepts: widths 6 and 9, heights 2 and
        // 4.
        MainTests.WritePpm(Path.Combine(folder, "d.ppm"), MainTests.Picture(9, 2, 3));
        PictureList list;
        Module1.PictureListInit(&list);
        Module1.PictureListLoad(&list, Text(folder));
        Assert.Equal(4, Module1.PictureListLength(&list));
        Assert.Equal(new[] { 6, 9, 2, 4 }, new[] { Module1.PictureListMinWidth(&list), Module1.PictureListMaxWidth(&list), Module1.PictureListMinHeight(&list), Module1.PictureListMaxHeight(&list) });
        // Reaches the fourth picture, d.ppm, through the list's raw storage and checks its last
        // pixel, x 8 and y 1.
        Assert.Equal(MainTests.Picture(9, 2, 3)[1][8], Pixel((Picture*)(*(byte**)((byte*)&list + 536) + 3 * 548), 8, 1));
    }

    [Fact]
    public void MatrixIndicesAreOneBasedAndChecked() {
        Matrix* m = Module1.MatrixInit((Matrix*)Module1.@new(12), 2, 3);
        Module1.MatrixSet(m, 2, 3, 7.5);
        Assert.Equal(7.5, Module1.MatrixGet(m, 2, 3));
        // Row 3 is past the 2 rows and column 0 is below the one-based start; both raise an
        // SEHException.
        Assert.Throws<SEHException>(() => Module1.MatrixGet(m, 3, 1));
        Assert.Throws<SEHException>(() => Module1.MatrixGet(m, 1, 0));
    }

    [Fact]
    public void GradientDiffAndDownsamplingIndex() {
        Matrix* dx = Module1.MatrixInit((Matrix*)Module1.@new(12), 2, 3);
        Matrix* dy = Module1.MatrixInit((Matrix*)Module1.@new(12), 2, 3);
        double[] xs = { 1, 2, 5 }, ys = { 0, 3, 7 };
        for (int col = 1; col <= 3; col++) {
            Module1.MatrixSet(dx, 1, col, xs[col - 1]);
            Module1.MatrixSet(dy, 1, col, ys[col - 1]);
        }
        Matrix** gradient = stackalloc Matrix*[] { dx, dy };
        // (1,1) shifted by 0 and (2,1) shifted by 1: column 3 against column 2 of row 1
        Assert.Equal(25.0, Module1.GradientDiff((gradient2D*)gradient, 1, 1, 2, 1, 0, 1));
        // A shift of 2 reaches past the third column, and 10000 is the value expected then.
        Assert.Equal(10000.0, Module1.GradientDiff((gradient2D*)gradient, 1, 1, 2, 1, 0, 2));
        int* fine = stackalloc int[] { 4, 4 };
        int* wide = stackalloc int[] { 5, 4 };
        int* coarse = stackalloc int[] { 2, 2 };
        // In a 4 by 4 picture site 5 is (1,1) and site 15 is (3,3); halved, they fall on (0,0) and
        // (1,1) of the 2 by 2 target, sites 0 and 3.
        Assert.Equal(0, Module1.DownsamplingIndex(5, (imageSize*)fine, (imageSize*)coarse, 2.0));
        Assert.Equal(3, Module1.DownsamplingIndex(15, (imageSize*)fine, (imageSize*)coarse, 2.0));
        // A 5-wide picture that the factor does not divide evenly still maps site 4 into the four
        // coarse sites.
        Assert.Equal(1, Module1.DownsamplingIndex(4, (imageSize*)wide, (imageSize*)coarse, 2.0));
    }
}
