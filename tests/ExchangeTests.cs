/*
 * Exchange tests: the constructor fills repository 0 with typed objects, a list, a text and a
 * blob. The first test exports them to a file and to memory, then imports the file into repository
 * 1 while converters watch the data blocks go by. The second test loads a raw file as a blob
 * resource and checks that streams and formats the importer cannot read make it fail.
 */
namespace Access.Tests;

public class ExchangeTests : EngineTest
{
    // Class 1, template 2 with a feature and metadata, prototype 10 and instance 11, list 12, a text and a blob.
    public ExchangeTests()
    {
        Capi.ArtRegisterDefaultClasses();
        Capi.ArtBeginTemplateType(0);
        Capi.ArtAddTemplateFeature("Glow");
        Capi.ArtAddTemplateMember("Hp", MemberType.Int32, 1);
        // The metadata goes to the last added member, Hp. A count of 1 means one 8-byte entry of
        // two uints.
        Capi.ArtAddTemplateMemberMetadata(Ids(7, 8), 1);
        Capi.ArtEndTemplateType("Health", 2);
        Capi.ArtCreateText(100, "Door");
        // Prototype 10 uses class 1 and template 2. Its class data is text id 100, its name, and
        // its template data is Hp = 42.
        Capi.ArtCreateEmptyPrototype(10, 1, 2);
        Capi.ArtStorePrototypeClassData(10, Ids(100), 4);
        Capi.ArtStorePrototypeTemplateData(10, Ids(42), 4);
        Capi.ArtCreateInstanceFromPrototype(11, 10);
        Capi.ArtCreateListInstance(12, Ids(10, 11), 2);
        Capi.ArtCreateBlob(5, new byte[] { 1, 2, 3 }, 3);
    }

    [Fact]
    public void RoundTripThroughAFile()
    {
        string lFile = Path.GetTempFileName();
        var lExport = Capi.ArtGetDefaultExportConfig(ExchangeFormat.Binary, 0);
        // A return of 0 means success.
        Assert.Equal(0, Capi.ArtExport(lFile, ref lExport));
        Assert.True(Capi.ArtGetExportDone() && Capi.ArtIsExporterRegistered("Binary"));
        IntPtr lSize = IntPtr.Zero;
        // The memory export writes its size into lSize. It must be freed with NvgFree, and its
        // size equals the file's size.
        Capi.NvgFree(Capi.ArtExportToMemory(ref lSize, ref lExport));
        Assert.Equal(new FileInfo(lFile).Length, (long)lSize);
        // Importing into a new repository 1 keeps the imported ids from meeting the ones already
        // in repository 0.
        Capi.ArtCreateRepository(0, 1);
        Capi.ArtSwitchRepository(1);
        var lConverted = new List<int>();
        // Each entry is type id × 1000 + first data word. Class 1 with text 100 gives 1100 and
        // template 2 with Hp 42 gives 2042. Each pair appears once for prototype 10 and once for
        // instance 11.
        Capi.ArtRegisterClassConverter((t, d, s) => lConverted.Add(t * 1000 + Marshal.ReadInt32(d)));
        Capi.ArtRegisterTemplateConverter((t, d, s) => lConverted.Add(t * 1000 + Marshal.ReadInt32(d)));
        var lImport = Capi.ArtGetDefaultImportConfig(ExchangeFormat.Binary, 0);
        Assert.Equal(0, Capi.ArtImport(lFile, ref lImport));
        Assert.True(Capi.ArtGetImportDone() && Capi.ArtGetImportProgress() == 1);
        Assert.Equal(new[] { 1100, 2042, 1100, 2042 }, lConverted);
        Assert.True(Capi.ArtTemplateHasFeature(2, "Glow") && Holds(Capi.ArtIsParentOf, 10, 11));
        Assert.Equal(1, Capi.ArtGetTemplateMemberMetadata(2, "Hp", Marshal.AllocHGlobal(8), 1));
        // A list record keeps its items pointer at offset 8.
        Assert.Equal(new uint[] { 10, 11 }, ReadIds(Marshal.ReadIntPtr(Capi.ArtGetListInstance(12), 8), 2));
        Assert.Equal(3, Marshal.ReadInt32(Capi.ArtGetBlob(5), 4));
    }

    [Fact]
    public void ImportResourceAndBrokenStreams()
    {
        string lFile = Path.GetTempFileName();
        File.WriteAllBytes(lFile, new byte[] { 4, 5, 6, 7 });
        // 9 becomes the id of the blob that ImportResource stores. The file's four bytes go in
        // unchanged, reading 0x07060504 little-endian.
        var lConfig = Capi.ArtGetDefaultImportConfig(ExchangeFormat.Binary, 9);
        Assert.Equal(0, Capi.ArtImportResource(lFile, ref lConfig));
        IntPtr lBlob = Capi.ArtGetBlob(9);
        Assert.Equal((4, 0x07060504), (Marshal.ReadInt32(lBlob, 4), Marshal.ReadInt32(Marshal.ReadIntPtr(lBlob, 8))));
        // These raw bytes are not an export, so importing them as a stream fails and the import is
        // not done.
        Assert.NotEqual(0, Capi.ArtImportStream(Marshal.ReadIntPtr(lBlob, 8), 4, ref lConfig));
        Assert.False(Capi.ArtGetImportDone());
        lConfig.mFormat = ExchangeFormat.Custom;
        // With mFormat switched to Custom, importing the same file fails.
        Assert.NotEqual(0, Capi.ArtImport(lFile, ref lConfig));
    }
}
