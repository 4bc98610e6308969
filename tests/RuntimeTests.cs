/*
 * Runtime tests: initialize and shut down, plugin loading, the three log sinks, last-error
 * handling, and a memory limit set through ArtInitializeDetailed with libc's allocator. The log
 * test redirects the process's stdout descriptor to capture the native console output.
 */
namespace Access.Tests;

public class RuntimeTests : EngineTest
{
    /// <summary>
    /// The native console log writes to file descriptor 1, not to Console.Out, so capturing it
    /// needs dup and dup2.
    /// </summary>
    [DllImport("libc")] private static extern int dup(int aFd);
    [DllImport("libc")] private static extern int dup2(int aFd, int aFd2);

    [Fact]
    public void StartAndStop()
    {
        // EngineTest has already initialized the runtime, so a second initialize fails.
        Assert.False(Capi.ArtInitialize(1));
        Assert.True(Capi.ArtShutdown());
        // After shutdown, initializing with 2 fails and leaves memory uninitialized.
        Assert.False(Capi.ArtInitialize(2) || Capi.ArtIsMemoryInitialized());
    }

    [Fact]
    public void Plugins()
    {
        Capi.ArtUnloadPlugin(Capi.ArtLoadPlugin("libc.so.6"));
        Assert.False(Capi.ArtHasLastError());
        Assert.Equal(IntPtr.Zero, Capi.ArtLoadPlugin("/no/such/plugin.so"));
        Assert.True(Capi.ArtHasLastError());
    }

    [Fact]
    public void LogsGoToFileCallbackAndConsole()
    {
        string lFile = Path.GetTempFileName(), lConsole = Path.GetTempFileName();
        var lSeen = new List<string>();
        Capi.ArtInitFileLog(lFile);
        Capi.ArtInitCallbackLog();
        Capi.ArtInitConsoleLog();
        Capi.ArtSetCallbackLogFunc((t, m) => lSeen.Add(m));
        // The Error-specific callback takes the place of the general one for errors: "engine out"
        // arrives only with the "error " prefix.
        Capi.ArtSetCallbackLogFuncFor(MessageType.Error, (t, m) => lSeen.Add("error " + m));
        int lStdout = dup(1);
        using (var lStream = File.OpenWrite(lConsole))
        {
            dup2((int)lStream.SafeFileHandle.DangerousGetHandle(), 1);
            Capi.ArtLog(MessageType.Warning, "low fuel");
            Capi.ArtLog(MessageType.Error, "engine out");
            // The original stdout is restored before the stream closes and before the asserts, so
            // later output is not lost to the file.
            dup2(lStdout, 1);
        }
        Assert.Equal(new[] { "low fuel", "error engine out" }, lSeen);
        Assert.Equal(new[] { "[Warning] low fuel", "[Error] engine out" }, File.ReadAllLines(lFile));
        Assert.Equal(File.ReadAllLines(lFile), File.ReadAllLines(lConsole));
    }

    [Fact]
    public void LastError()
    {
        Assert.Null(Capi.ArtGetText(7));
        Assert.Equal("no text 7", Capi.ArtGetLastError());
        Capi.ArtClearLastError();
        Assert.Null(Capi.ArtGetLastError());
    }

    [Fact]
    public void EngineMemoryStaysUnderItsLimit()
    {
        IntPtr lLibc = NativeLibrary.Load("libc.so.6");
        Capi.ArtShutdown();
        // With the last argument 100, two 64-byte blocks cannot be held at once even across heaps:
        // the second fails until the first is freed.
        Capi.ArtInitializeDetailed(1, NativeLibrary.GetExport(lLibc, "malloc"), IntPtr.Zero, NativeLibrary.GetExport(lLibc, "free"), 0, 100);
        IntPtr lFirst = Capi.NvgMalloc(64, Heap.Default);
        Assert.Equal(IntPtr.Zero, Capi.NvgMalloc(64, Heap.Temporary));
        Capi.NvgFree(lFirst);
        Assert.NotEqual(IntPtr.Zero, Capi.NvgMalloc(64, Heap.Temporary));
    }
}
