global using System.Runtime.InteropServices;
global using Xunit;

// The engine's state is global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Access.Tests;

// Each test starts on a freshly initialized runtime with repository 0 active.
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        Capi.ArtShutdown();
        Assert.True(Capi.ArtInitialize(1));
        Capi.ArtCreateRepository(0, 0);
        Assert.True(Capi.ArtSwitchRepository(0));
        Capi.ArtClearLastError();
    }

    public void Dispose() => Capi.ArtShutdown();

    protected static IntPtr Ids(params uint[] aIds) { IntPtr lNative = Marshal.AllocHGlobal(4 * aIds.Length + 4); Marshal.Copy(Array.ConvertAll(aIds, i => (int)i), 0, lNative, aIds.Length); return lNative; }
    protected static uint[] ReadIds(IntPtr aArray, uint aCount) => Enumerable.Range(0, (int)aCount).Select(i => (uint)Marshal.ReadInt32(aArray, 4 * i)).ToArray();

    protected static Native.Reference Ref(uint aId) => new Native.Reference { mObjectId = aId };
    protected delegate bool Relation(ref Native.Reference aFirst, ref Native.Reference aSecond);
    protected static bool Holds(Relation aRelation, uint aFirst, uint aSecond) { var lFirst = Ref(aFirst); var lSecond = Ref(aSecond); return aRelation(ref lFirst, ref lSecond); }

    // Registers class aId (named "C" + aId) from (name, type, array size) triples.
    protected static void Class(ushort aId, ushort aBaseId, params (string, MemberType, uint)[] aMembers)
    {
        Capi.ArtBeginClassType(aBaseId);
        foreach (var (lName, lType, lSize) in aMembers) Capi.ArtAddClassMember(lName, lType, lSize);
        Capi.ArtEndClassType("C" + aId, aId);
    }
}
