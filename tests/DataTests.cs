/*
 * Check the storage layer: repositories keep their data apart, regions are dropped on their own,
 * and texts and blobs are stored and walked. Each test starts from EngineTest's fresh runtime with
 * repository 0 active, so ids can be reused across tests.
 */
namespace Access.Tests;

public class DataTests : EngineTest
{
    [Fact]
    public void RepositoriesKeepTheirDataApart()
    {
        Capi.ArtCreateRepository(0, 5);
        Capi.ArtSwitchRepository(5);
        Capi.ArtCreateText(1, "five");
        Capi.ArtSwitchRepository(0);
        // Text 1 was created while repository 5 was active, so repository 0 does not see it.
        Assert.False(Capi.ArtIsTextRegistered(1));
        // This releases the active repository, 0. After that nothing is active and repository 0
        // can no longer be switched to.
        Capi.ArtReleaseRepository();
        Assert.False(Capi.ArtIsRepositoryValid() || Capi.ArtSwitchRepository(0));
        Capi.ArtCreateText(2, "nowhere");
        // With no repository active, creation fails and records this message instead of throwing.
        Assert.Equal("no active repository", Capi.ArtGetLastError());
        Capi.ArtSwitchRepository(5);
        Assert.Equal("five", Capi.ArtGetText(1));
    }

    [Fact]
    public void DroppingARegionDropsOnlyItsData()
    {
        // Begin returns the new region's id. Because no ArtEndRegion comes between the two begins,
        // text 2 belongs to the second region and survives the drop.
        ushort lFirst = Capi.ArtBeginRegion();
        Capi.ArtCreateText(1, "first");
        Capi.ArtCreateBlob(1, new byte[] { 1 }, 1);
        Capi.ArtBeginRegion();
        Capi.ArtCreateText(2, "second");
        Capi.ArtDropRegionData(lFirst);
        Assert.False(Capi.ArtIsTextRegistered(1) || Capi.ArtIsBlobRegistered(1));
        Assert.True(Capi.ArtIsTextRegistered(2));
    }

    [Fact]
    public void Texts()
    {
        Capi.ArtCreateText(3, "alt");
        // Reusing id 3 replaces the earlier text, and the non-ASCII characters round-trip through
        // UTF-8.
        Capi.ArtCreateText(3, "Grüße");
        Assert.Equal("Grüße", Capi.ArtGetText(3));
        // Unlike ArtGetText, which records "no text 7" for a missing id, the debug lookup returns
        // null and leaves no error.
        Assert.True(Capi.ArtDebug_TryGetString(4) == null && !Capi.ArtHasLastError());
        // The text id depends only on the string, so these values are pinned. The expressions use
        // it as a hashed variable name.
        Assert.Equal(new[] { 0x811C9DC5u, 0xB8226E38u }, new[] { "", "Grüße" }.Select(Capi.ArtCalculateTextId));
    }

    [Fact]
    public void BlobsAreCopied()
    {
        byte[] lBytes = { 9, 8, 7 };
        Capi.ArtCreateBlob(4, lBytes, 3);
        // Changing the managed array after creation must not reach the stored blob.
        lBytes[0] = 0;
        IntPtr lBlob = Capi.ArtGetBlob(4);
        // The blob record holds its size at offset 4 and its data pointer at offset 8. Reading
        // four bytes and masking to 24 bits keeps 9, 8, 7 in little-endian order, giving 0x070809,
        // and drops the byte past the blob's end.
        Assert.Equal((3, 0x070809), (Marshal.ReadInt32(lBlob, 4), Marshal.ReadInt32(Marshal.ReadIntPtr(lBlob, 8)) & 0xFFFFFF));
    }

    [Fact]
    public void WalksSeeOnlyTheirRegion()
    {
        Capi.ArtCreateText(1, "outside");
        Capi.ArtCreateBlob(1, new byte[] { 1 }, 1);
        Capi.ArtBeginRegionWithId(7);
        Capi.ArtCreateText(2, "in");
        Capi.ArtCreateBlob(2, new byte[] { 2, 2 }, 2);
        var lSeen = new List<string>();
        // Only region 7 is walked, so text 1 and blob 1, created outside it, are skipped. The
        // texts come first, then "id:size" for the blobs.
        Capi.ArtForEachText(p => lSeen.Add(Marshal.PtrToStringUTF8(p)), 7);
        Capi.ArtForEachBlob((i, d, s) => lSeen.Add(i + ":" + s), 7);
        Assert.Equal(new[] { "in", "2:2" }, lSeen);
    }
}
