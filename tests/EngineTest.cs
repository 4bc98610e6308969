using System;
using System.Runtime.InteropServices;
using Access;
using Xunit;

// The engine's state is global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Access.Tests
{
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

        protected static IntPtr Pin(byte[] aBytes) { IntPtr lNative = Marshal.AllocHGlobal(aBytes.Length); Marshal.Copy(aBytes, 0, lNative, aBytes.Length); return lNative; }
        protected static IntPtr Refs(params uint[] aIds) => Pin(Array.ConvertAll(aIds, BitConverter.GetBytes).AsSpan().ToArray() is var lParts ? Concat(lParts) : null);
        private static byte[] Concat(byte[][] aParts) { var lAll = new System.Collections.Generic.List<byte>(); foreach (var p in aParts) lAll.AddRange(p); return lAll.ToArray(); }
        protected static uint[] ReadRefs(IntPtr aArray, uint aCount) { var lIds = new uint[aCount]; for (int i = 0; i < aCount; i++) lIds[i] = (uint)Marshal.ReadInt32(aArray, 4 * i); return lIds; }
    }
}
