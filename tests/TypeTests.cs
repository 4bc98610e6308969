/*
 * Type tests: a derived class's size, member offsets, member records, byte-offset lookup and
 * metadata, a rejected duplicate class id, and template features passed from base to derived.
 */
namespace Access.Tests;

public class TypeTests : EngineTest
{
    [Fact]
    public void DerivedClassLayout()
    {
        Class(1, 0, ("Flag", MemberType.Bool, 0));
        Capi.ArtBeginClassType(1);
        Capi.ArtAddClassMember("Values", MemberType.Int32, 3);
        Capi.ArtAddClassMember("Label", MemberType.Text, 1);
        Capi.ArtAddClassMemberMetadata(Ids(10, 100), 1);
        Capi.ArtEndClassType("Derived", 2);
        // Flag takes bytes 0 to 3 even with array size 0. Values[3] takes 4 to 15 and Label 16 to
        // 19, so the size is 20.
        Assert.Equal(20u, Capi.ArtGetClassSizeByte(2));
        Assert.Equal(1, Marshal.ReadInt16(Capi.ArtGetClassType(2), 10));
        IntPtr lList = Marshal.AllocHGlobal(24 * 3);
        // Member records are 24 bytes, with the name pointer at 0 and the byte offset at 16. The
        // inherited Flag is listed first.
        Assert.Equal(3u, Capi.ArtGetClassMemberList(2, lList, 3));
        var lMembers = Enumerable.Range(0, 3).Select(i => (Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(lList, 24 * i)), Marshal.ReadInt32(lList, 24 * i + 16)));
        Assert.Equal(new[] { ("Flag", 0), ("Values", 4), ("Label", 16) }, lMembers);
        // 12 falls inside Values' bytes 4 to 15, and the test expects Values.
        Assert.Equal("Values", Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(Capi.ArtGetClassMemberByIndex(2, 12))));
        // One metadata entry returns both uints, 10 and 100.
        Assert.Equal(1, Capi.ArtGetClassMemberMetadata(2, "Label", lList, 3));
        Assert.Equal(new uint[] { 10, 100 }, ReadIds(lList, 2));
        Class(2, 0, ("Other", MemberType.Int32, 1));
        // Class id 2 is already registered, so the second registration records an error and the
        // size stays 20.
        Assert.True(Capi.ArtHasLastError() && Capi.ArtGetClassSizeByte(2) == 20);
    }

    [Fact]
    public void TemplateFeaturesInherit()
    {
        Capi.ArtBeginTemplateType(0);
        Capi.ArtAddTemplateFeature("Glow");
        Capi.ArtEndTemplateType("Base", 1);
        Capi.ArtBeginTemplateType(1);
        Capi.ArtAddTemplateFeature("Spin");
        Capi.ArtEndTemplateType("Spinner", 2);
        Assert.True(Capi.ArtTemplateHasFeature(2, "Glow") && Capi.ArtTemplateHasFeature(2, "Spin"));
        // Features pass from base to derived only.
        Assert.False(Capi.ArtTemplateHasFeature(1, "Spin"));
    }
}
