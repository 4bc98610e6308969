namespace Access.Tests;

public class ObjectTests : EngineTest
{
    private static Native.Reference Ref(uint aId) => new Native.Reference { mObjectId = aId };
    private delegate bool Relation(ref Native.Reference aFirst, ref Native.Reference aSecond);
    private static bool Holds(Relation aRelation, uint aFirst, uint aSecond) { var lFirst = Ref(aFirst); var lSecond = Ref(aSecond); return aRelation(ref lFirst, ref lSecond); }

    /// <summary>Class 1 "Object" (Name) and template 2 (Hp); prototype 10 named "Door" with Hp 42.</summary>
    private static IntPtr Door()
    {
        Capi.ArtRegisterDefaultClasses();
        Capi.ArtBeginTemplateType(0);
        Capi.ArtAddTemplateMember("Hp", MemberType.Int32, 1);
        Capi.ArtEndTemplateType("Health", 2);
        Capi.ArtCreateText(100, "Door");
        IntPtr lDoor = Capi.ArtCreateEmptyPrototype(10, 1, 2);
        Capi.ArtStorePrototypeClassData(10, Ids(100), 4);
        Capi.ArtStorePrototypeTemplateData(10, Ids(42), 4);
        return lDoor;
    }

    [Fact]
    public void PrototypeDataAndName()
    {
        IntPtr lDoor = Door();
        Assert.Equal(new uint[] { 100, 42 }, ReadIds(lDoor, 2));
        Assert.Equal(lDoor, Capi.ArtGetPrototypeByName(1, "Door", out uint lId));
        Assert.Equal(10u, lId);
        Assert.Equal(lDoor, Capi.ArtGetObjectByName(1, "Door", out _));
        Capi.ArtStorePrototypeTemplateData(10, Ids(1, 2), 8);
        Assert.True(Capi.ArtHasLastError());
        Assert.Equal(IntPtr.Zero, Capi.ArtCreateEmptyPrototype(10, 1, 0));
        Assert.Equal("object id 10 is used", Capi.ArtGetLastError());
    }

    [Fact]
    public void InstancesCarryTheirPrototypesData()
    {
        Door();
        IntPtr lFirst = Capi.ArtCreateInstanceFromPrototype(20, 10);
        Assert.Equal(new uint[] { 100, 42 }, ReadIds(lFirst, 2));
        Assert.True(Holds(Capi.ArtIsParentOf, 10, 20) && Capi.ArtIsInstanceRegistered(20));
        IntPtr lClone = Capi.ArtCloneInstance(21, 20);
        Capi.ArtCreateText(101, "Gate");
        Capi.ArtStoreInstanceClassData(21, Ids(101), 4);
        Assert.Equal(100u, ReadIds(lFirst, 1)[0]);
        Assert.Equal(lClone, Capi.ArtGetInstanceByName(1, "Gate", out uint lId));
        Assert.Equal(IntPtr.Zero, Capi.ArtGetPrototypeByName(1, "Gate", out _));
        Assert.Equal(new uint[] { 0, 0 }, ReadIds(Capi.ArtCreateEmptyInstance(22, 1, 2, 10), 2));
        Capi.ArtReleaseInstance(20);
        Assert.False(Capi.ArtIsInstanceRegistered(20));
    }

    private static uint[] Read(IntPtr aList) => ReadIds(Marshal.ReadIntPtr(aList, 8), (uint)Marshal.ReadInt32(aList, 4));

    [Fact]
    public void ListEdits()
    {
        IntPtr lList = Capi.ArtCreateListInstance(30, Ids(1, 2, 3, 4), 4);
        var lFive = Ref(5);
        Capi.ArtListInsert(lList, ref lFive, 4);
        Capi.ArtListInsert(lList, ref lFive, 6);
        Assert.True(Capi.ArtHasLastError());
        Assert.Equal(new uint[] { 1, 2, 3, 4, 5 }, Read(lList));
        Capi.ArtListRemove(lList, 0);
        Assert.Equal(new uint[] { 5, 2, 3, 4 }, Read(lList));
        Capi.ArtListRemoveKeepOrder(lList, 1);
        Assert.Equal(new uint[] { 5, 3, 4 }, Read(lList));
        Assert.Equal(new uint[] { 5, 3, 4 }, Read(Capi.ArtCloneListInstance(31, 30)));
        Capi.ArtListClear(lList);
        Assert.Empty(Read(Capi.ArtGetListInstance(30)));
    }

    [Fact]
    public void ResolveNestedLists()
    {
        Capi.ArtCreateListPrototype(41, Ids(2, 3), 2);
        Capi.ArtCreateListInstance(40, Ids(1, 41), 2);
        var lNested = new Native.ListReference { mListId = 40, mIndex = 1 };
        IntPtr lResolved = Capi.ArtResolveIndirections(ref lNested, out uint lCount);
        Assert.Equal(new uint[] { 2, 3 }, ReadIds(lResolved, lCount));
        Capi.ArtFreeResolvedConnection(lResolved);
        lNested.mIndex = 2;
        Assert.Equal(IntPtr.Zero, Capi.ArtResolveIndirections(ref lNested, out lCount));
    }

    [Fact]
    public void Hierarchy()
    {
        Door();
        Capi.ArtCreateInstanceFromPrototype(20, 10);
        Capi.ArtCreateInstanceFromPrototype(21, 10);
        Capi.ArtCreateNewInstance(22, 1, 0);
        Capi.ArtCreateListPrototype(50, Ids(20), 1);
        Capi.ArtCreateListInstanceFromPrototype(51, 50);
        Assert.True(Holds(Capi.ArtIsSiblingOf, 20, 21) && Holds(Capi.ArtIsChildOf, 51, 50));
        Assert.False(Holds(Capi.ArtIsSiblingOf, 20, 20) || Holds(Capi.ArtIsSiblingOf, 20, 22) || Holds(Capi.ArtIsParentOf, 50, 20));
    }

    [Fact]
    public void WalksSeeOnlyTheirRegion()
    {
        Door();
        Capi.ArtBeginRegionWithId(3);
        Capi.ArtCreateInstanceFromPrototype(20, 10);
        Capi.ArtCreateEmptyPrototype(11, 1, 0);
        Capi.ArtCreateListInstance(30, Ids(20), 1);
        Capi.ArtEndRegion();
        var lSeen = new List<uint>();
        Capi.ArtForEachObject((i, p) => lSeen.Add(i), 3);
        Capi.ArtForEachPrototype((i, p) => lSeen.Add(i), 3);
        Capi.ArtForEachInstance((i, p) => lSeen.Add(i), 3);
        Assert.Equal(new uint[] { 11, 20, 30, 11, 20 }, lSeen);
        Capi.ArtDropRegionData(3);
        Assert.False(Capi.ArtIsInstanceRegistered(20) || Capi.ArtIsListInstanceRegistered(30));
        Assert.True(Capi.ArtIsPrototypeRegistered(10));
    }
}
