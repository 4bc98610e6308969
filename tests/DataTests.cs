namespace Access.Tests;

public class DataTests : EngineTest
{
    [Fact]
    public void RepositoriesKeepTheirDataApart()
    {
        Capi.ArtCreateText(1, "zero");
        Capi.ArtCreateRepository(0, 5);
        Assert.True(Capi.ArtIsRepositoryActive(0));
        Assert.True(Capi.ArtSwitchRepository(5));
        Assert.Equal(5, Capi.ArtGetActiveRepositoryId());
        Assert.False(Capi.ArtIsTextRegistered(1));
        Capi.ArtCreateText(1, "five");
        Capi.ArtSwitchRepository(0);
        Assert.Equal("zero", Capi.ArtGetText(1));
        Capi.ArtClearRepository();
        Assert.False(Capi.ArtIsTextRegistered(1));
        Capi.ArtReleaseRepository();
        Assert.False(Capi.ArtIsRepositoryValid());
        Capi.ArtCreateText(2, "nowhere");
        Assert.Equal("no active repository", Capi.ArtGetLastError());
        Assert.False(Capi.ArtSwitchRepository(0));
        Assert.True(Capi.ArtSwitchRepository(5));
        Assert.Equal("five", Capi.ArtGetText(1));
    }

    [Fact]
    public void DroppingARegionDropsOnlyItsData()
    {
        ushort lFirst = Capi.ArtBeginRegion();
        Capi.ArtCreateText(1, "first");
        Capi.ArtCreateBlob(1, new byte[] { 1 }, 1);
        Capi.ArtEndRegion();
        ushort lSecond = Capi.ArtBeginRegion();
        Capi.ArtCreateText(2, "second");
        Capi.ArtCreateBlob(2, new byte[] { 2 }, 1);
        Capi.ArtEndRegion();
        Assert.Equal(lFirst + 1, lSecond);
        Capi.ArtDropRegionData(lFirst);
        Assert.False(Capi.ArtIsTextRegistered(1) || Capi.ArtIsBlobRegistered(1));
        Assert.True(Capi.ArtIsTextRegistered(2) && Capi.ArtIsBlobRegistered(2));
    }

    [Fact]
    public void Texts()
    {
        Capi.ArtCreateText(3, "alt");
        Capi.ArtCreateText(3, "Grüße");
        Assert.Equal("Grüße", Capi.ArtGetText(3));
        Assert.Null(Capi.ArtDebug_TryGetString(4));
        Assert.False(Capi.ArtHasLastError());
        Assert.Null(Capi.ArtGetText(4));
        Assert.True(Capi.ArtHasLastError());
        Assert.Equal(0x811C9DC5u, Capi.ArtCalculateTextId(""));
        Assert.Equal(0xE40C292Cu, Capi.ArtCalculateTextId("a"));
        Assert.Equal(0xB8226E38u, Capi.ArtCalculateTextId("Grüße"));
    }

    [Fact]
    public void BlobsAreCopied()
    {
        byte[] lBytes = { 9, 8, 7 };
        Capi.ArtCreateBlob(4, lBytes, 3);
        lBytes[0] = 0;
        IntPtr lBlob = Capi.ArtGetBlob(4);
        Assert.Equal(new[] { 4, 3 }, new[] { Marshal.ReadInt32(lBlob), Marshal.ReadInt32(lBlob, 4) });
        byte[] lRead = new byte[3];
        Marshal.Copy(Marshal.ReadIntPtr(lBlob, 8), lRead, 0, 3);
        Assert.Equal(new byte[] { 9, 8, 7 }, lRead);
        Assert.Equal(IntPtr.Zero, Capi.ArtGetBlob(5));
    }

    [Fact]
    public void WalksSeeOnlyTheirRegion()
    {
        Capi.ArtCreateText(1, "outside");
        Capi.ArtCreateBlob(1, new byte[] { 1 }, 1);
        Capi.ArtBeginRegionWithId(7);
        Capi.ArtCreateText(2, "in");
        Capi.ArtCreateText(3, "also in");
        Capi.ArtCreateBlob(2, new byte[] { 2, 2 }, 2);
        Capi.ArtEndRegion();
        var lTexts = new List<string>();
        var lBlobs = new List<(uint, uint)>();
        Capi.ArtForEachText(p => lTexts.Add(Marshal.PtrToStringUTF8(p)), 7);
        Capi.ArtForEachBlob((i, d, s) => lBlobs.Add((i, s)), 7);
        Assert.Equal(new[] { "in", "also in" }, lTexts);
        Assert.Equal(new[] { (2u, 2u) }, lBlobs);
    }
}
