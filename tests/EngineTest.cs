global using System.Runtime.InteropServices;
global using Xunit;

// The engine's state is global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Access.Tests;

/// <summary>
/// Each test starts on a freshly initialized runtime with repository 0 active.
/// </summary>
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

    protected static IntPtr Pin(byte[] aBytes) { IntPtr lNative = Marshal.AllocHGlobal(aBytes.Length + 1); Marshal.Copy(aBytes, 0, lNative, aBytes.Length); return lNative; }
    protected static IntPtr Ids(params uint[] aIds) => Pin(aIds.SelectMany(BitConverter.GetBytes).ToArray());
    protected static uint[] ReadIds(IntPtr aArray, uint aCount) => Enumerable.Range(0, (int)aCount).Select(i => (uint)Marshal.ReadInt32(aArray, 4 * i)).ToArray();

    /// <summary>Registers class aId (named "C" + aId) from (name, type, array size) triples.</summary>
    protected static void Class(ushort aId, ushort aBaseId, params (string, MemberType, uint)[] aMembers)
    {
        Capi.ArtBeginClassType(aBaseId);
        foreach (var (lName, lType, lSize) in aMembers) Capi.ArtAddClassMember(lName, lType, lSize);
        Capi.ArtEndClassType("C" + aId, aId);
    }
}
