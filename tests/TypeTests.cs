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
        Capi.ArtAddClassMemberMetadata(Ids(10, 100, 11, 111), 2);
        Capi.ArtEndClassType("Derived", 2);
        Assert.True(Capi.ArtIsClassRegistered(2));
        Assert.Equal(20u, Capi.ArtGetClassSizeByte(2));
        IntPtr lType = Capi.ArtGetClassType(2);
        Assert.Equal("Derived", Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(lType)));
        Assert.Equal(new[] { 2, 1, 20, 3 }, new[] { Marshal.ReadInt16(lType, 8), Marshal.ReadInt16(lType, 10), Marshal.ReadInt32(lType, 12), Marshal.ReadInt32(lType, 16) });
        IntPtr lList = Marshal.AllocHGlobal(24 * 3);
        Assert.Equal(3u, Capi.ArtGetClassMemberList(2, lList, 3));
        var lMembers = Enumerable.Range(0, 3).Select(i => (Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(lList, 24 * i)), Marshal.ReadInt32(lList, 24 * i + 8), Marshal.ReadInt32(lList, 24 * i + 12), Marshal.ReadInt32(lList, 24 * i + 16)));
        Assert.Equal(new[] { ("Flag", 0, 1, 0), ("Values", 1, 3, 4), ("Label", 4, 1, 16) }, lMembers);
        Assert.Equal("Values", Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(Capi.ArtGetClassMemberByIndex(2, 12))));
        IntPtr lMeta = Marshal.AllocHGlobal(32);
        Assert.Equal(2, Capi.ArtGetClassMemberMetadata(2, "Label", lMeta, 4));
        Assert.Equal(new uint[] { 10, 100, 11, 111 }, ReadIds(lMeta, 4));
        Assert.Equal(0, Capi.ArtGetClassMemberMetadata(2, "Values", lMeta, 4));
    }

    [Fact]
    public void TemplateFeaturesInherit()
    {
        Capi.ArtBeginTemplateType(0);
        Capi.ArtAddTemplateFeature("Glow");
        Capi.ArtEndTemplateType("Base", 1);
        Capi.ArtBeginTemplateType(1);
        Capi.ArtAddTemplateFeature("Spin");
        Capi.ArtAddTemplateMember("Speed", MemberType.Float, 0);
        Capi.ArtEndTemplateType("Spinner", 2);
        Assert.True(Capi.ArtTemplateHasFeature(2, "Glow") && Capi.ArtTemplateHasFeature(2, "Spin"));
        Assert.False(Capi.ArtTemplateHasFeature(1, "Spin"));
        Assert.Equal(4u, Capi.ArtGetTemplateSizeByte(2));
    }

    [Fact]
    public void UsedOrZeroIdIsRefused()
    {
        Class(1, 0, ("A", MemberType.Int32, 1));
        Class(1, 0, ("B", MemberType.Bool, 1), ("C", MemberType.Bool, 1));
        Assert.True(Capi.ArtHasLastError());
        Assert.Equal(4u, Capi.ArtGetClassSizeByte(1));
        Capi.ArtClearLastError();
        Class(0, 0, ("A", MemberType.Int32, 1));
        Assert.True(Capi.ArtHasLastError());
        Assert.False(Capi.ArtIsClassRegistered(0));
    }
}
