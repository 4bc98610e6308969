/*
 * Object tests: the constructor builds prototype 10 from the default class 1 and template 2. The
 * tests cover name lookup, duplicate ids, instances and clones copying data, list edits and
 * resolution, family relations, and region-scoped walks and drops. Object data is read back as raw
 * uints through EngineTest's helpers.
 */
namespace Access.Tests;

public class ObjectTests : EngineTest
{
    // Class 1 "Object" (Name) and template 2 (Hp); prototype 10 named "Door" with Hp 42.
    public ObjectTests()
    {
        Capi.ArtRegisterDefaultClasses();
        Capi.ArtBeginTemplateType(0);
        Capi.ArtAddTemplateMember("Hp", MemberType.Int32, 1);
        Capi.ArtEndTemplateType("Health", 2);
        Capi.ArtCreateText(100, "Door");
        Capi.ArtCreateEmptyPrototype(10, 1, 2);
        Capi.ArtStorePrototypeClassData(10, Ids(100), 4);
        Capi.ArtStorePrototypeTemplateData(10, Ids(42), 4);
    }

    [Fact]
    public void PrototypeDataAndName()
    {
        // The returned data pointer holds the class data followed by the template data: 100 (the
        // name text), then 42. The out parameter gives id 10.
        Assert.Equal(new uint[] { 100, 42, 10 }, ReadIds(Capi.ArtGetPrototypeByName(1, "Door", out uint lId), 2).Append(lId));
        Capi.ArtStorePrototypeTemplateData(10, Ids(1, 2), 8);
        // Id 10 is already taken, so creation returns a null pointer.
        Assert.Equal(IntPtr.Zero, Capi.ArtCreateEmptyPrototype(10, 1, 0));
    }

    [Fact]
    public void InstancesCarryTheirPrototypesData()
    {
        IntPtr lFirst = Capi.ArtCreateInstanceFromPrototype(20, 10);
        // A prototype counts as the parent of each instance made from it.
        Assert.True(Holds(Capi.ArtIsParentOf, 10, 20));
        IntPtr lClone = Capi.ArtCloneInstance(21, 20);
        // Only clone 21 gets the new name id. Instance 20 keeps 100, and both keep Hp 42.
        Capi.ArtStoreInstanceClassData(21, Ids(101), 4);
        Assert.Equal(new uint[] { 100, 42, 101, 42 }, ReadIds(lFirst, 2).Concat(ReadIds(lClone, 2)));
    }

    [Fact]
    public void ListEdits()
    {
        IntPtr lList = Capi.ArtCreateListInstance(30, Ids(1, 2, 3, 4), 4);
        var lFive = Ref(5);
        Capi.ArtListInsert(lList, ref lFive, 4);
        // Index 4 appends to [1,2,3,4]. Index 6 is past the end of [1,2,3,4,5], so the list is
        // unchanged and an error is recorded.
        Capi.ArtListInsert(lList, ref lFive, 6);
        Assert.True(Capi.ArtHasLastError());
        // The plain remove moves the last item into the gap, [5,2,3,4], while the ordered remove
        // then shifts the rest, [5,3,4]. The count is at offset 4 and the items pointer at offset
        // 8.
        Capi.ArtListRemove(lList, 0);
        Capi.ArtListRemoveKeepOrder(lList, 1);
        Assert.Equal(new uint[] { 5, 3, 4 }, ReadIds(Marshal.ReadIntPtr(lList, 8), (uint)Marshal.ReadInt32(lList, 4)));
    }

    [Fact]
    public void ResolveNestedLists()
    {
        Capi.ArtCreateListPrototype(41, Ids(2, 3), 2);
        Capi.ArtCreateListInstance(40, Ids(1, 41), 2);
        var lNested = new Native.ListReference { mListId = 40, mIndex = 1 };
        // Index 1 of list 40 is list 41, which is resolved into its items 2 and 3. The result is
        // freed with ArtFreeResolvedConnection.
        IntPtr lResolved = Capi.ArtResolveIndirections(ref lNested, out uint lCount);
        Assert.Equal(new uint[] { 2, 3 }, ReadIds(lResolved, lCount));
        Capi.ArtFreeResolvedConnection(lResolved);
    }

    [Fact]
    public void Hierarchy()
    {
        Capi.ArtCreateInstanceFromPrototype(20, 10);
        Capi.ArtCreateInstanceFromPrototype(21, 10);
        Capi.ArtCreateNewInstance(22, 1, 0);
        Capi.ArtCreateListPrototype(50, Ids(20), 1);
        Capi.ArtCreateListInstanceFromPrototype(51, 50);
        Assert.True(Holds(Capi.ArtIsSiblingOf, 20, 21) && Holds(Capi.ArtIsChildOf, 51, 50));
        // An object is not its own sibling, and instance 22, which has no prototype, is not a
        // sibling of 20.
        Assert.False(Holds(Capi.ArtIsSiblingOf, 20, 20) || Holds(Capi.ArtIsSiblingOf, 20, 22));
    }

    [Fact]
    public void WalksSeeOnlyTheirRegion()
    {
        Capi.ArtBeginRegionWithId(3);
        Capi.ArtCreateInstanceFromPrototype(20, 10);
        Capi.ArtCreateEmptyPrototype(11, 1, 0);
        Capi.ArtCreateListInstance(30, Ids(20), 1);
        var lSeen = new List<uint>();
        Capi.ArtForEachObject((i, p) => lSeen.Add(i), 3);
        Capi.ArtForEachPrototype((i, p) => lSeen.Add(i), 3);
        Capi.ArtForEachInstance((i, p) => lSeen.Add(i), 3);
        // The object walk visits 11, 20 and list 30. The prototype walk visits only 11 and the
        // instance walk only 20, so lists count as objects but not as instances.
        Assert.Equal(new uint[] { 11, 20, 30, 11, 20 }, lSeen);
        Capi.ArtDropRegionData(3);
        // The drop removes only region 3's data, so prototype 10 survives.
        Assert.True(Capi.ArtIsPrototypeRegistered(10) && !Capi.ArtIsListInstanceRegistered(30));
    }
}
