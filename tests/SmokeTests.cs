using Xunit;

public unsafe class SmokeTests {
    [Fact]
    public void PointersAreFourBytes() {
        Assert.Equal(4, sizeof(void*));
    }
}
