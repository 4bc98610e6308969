namespace Access.Tests;

public class RuntimeTests : EngineTest
{
    [DllImport("libc")] private static extern int dup(int aFd);
    [DllImport("libc")] private static extern int dup2(int aFd, int aFd2);

    [Fact]
    public void StartAndStop()
    {
        Assert.False(Capi.ArtInitialize(1));
        Assert.True(Capi.ArtShutdown());
        Assert.False(Capi.ArtIsMemoryInitialized());
        Assert.False(Capi.ArtInitialize(2));
        Assert.True(Capi.ArtInitialize(1));
        Assert.True(Capi.ArtIsMemoryInitialized());
    }

    [Fact]
    public void Plugins()
    {
        IntPtr lModule = Capi.ArtLoadPlugin("libc.so.6");
        Assert.NotEqual(IntPtr.Zero, lModule);
        Capi.ArtUnloadPlugin(lModule);
        Assert.Equal(IntPtr.Zero, Capi.ArtLoadPlugin("/no/such/plugin.so"));
        Assert.Contains("plugin.so", Capi.ArtGetLastError());
    }

    [Fact]
    public void LogsGoToFileCallbackAndConsole()
    {
        string lFile = Path.GetTempFileName(), lConsole = Path.GetTempFileName();
        var lGeneral = new List<string>();
        var lErrors = new List<string>();
        Assert.True(Capi.ArtInitFileLog(lFile) && Capi.ArtInitCallbackLog() && Capi.ArtInitConsoleLog());
        Capi.ArtSetCallbackLogFunc((t, m) => lGeneral.Add(m));
        Capi.ArtSetCallbackLogFuncFor(MessageType.Error, (t, m) => lErrors.Add(m));
        int lStdout = dup(1);
        using (var lStream = File.OpenWrite(lConsole))
        {
            dup2((int)lStream.SafeFileHandle.DangerousGetHandle(), 1);
            Capi.ArtLog(MessageType.Warning, "low fuel");
            Capi.ArtLog(MessageType.Error, "engine out");
            dup2(lStdout, 1);
        }
        Capi.ArtReleaseLog();
        Capi.ArtLog(MessageType.Info, "not logged");
        Assert.Equal(new[] { "low fuel" }, lGeneral);
        Assert.Equal(new[] { "engine out" }, lErrors);
        Assert.Equal(new[] { "[Warning] low fuel", "[Error] engine out" }, File.ReadAllLines(lFile));
        Assert.Equal(File.ReadAllLines(lFile), File.ReadAllLines(lConsole));
    }

    [Fact]
    public void LastError()
    {
        Assert.False(Capi.ArtHasLastError());
        Assert.Null(Capi.ArtGetText(7));
        Assert.True(Capi.ArtHasLastError());
        Assert.Equal("no text 7", Capi.ArtGetLastError());
        Capi.ArtClearLastError();
        Assert.Null(Capi.ArtGetLastError());
    }

    [Fact]
    public void EngineMemoryStaysUnderItsLimit()
    {
        IntPtr lLibc = NativeLibrary.Load("libc.so.6");
        Capi.ArtShutdown();
        Assert.True(Capi.ArtInitializeDetailed(1, NativeLibrary.GetExport(lLibc, "malloc"), NativeLibrary.GetExport(lLibc, "realloc"), NativeLibrary.GetExport(lLibc, "free"), 0, 100));
        IntPtr lFirst = Capi.NvgMalloc(64, Heap.Default);
        Assert.NotEqual(IntPtr.Zero, lFirst);
        Marshal.WriteInt64(lFirst, 56, -1);
        Assert.Equal(IntPtr.Zero, Capi.NvgMalloc(64, Heap.Temporary));
        Assert.True(Capi.ArtHasLastError());
        Capi.NvgFree(lFirst);
        IntPtr lSecond = Capi.NvgMalloc(64, Heap.Temporary);
        Assert.NotEqual(IntPtr.Zero, lSecond);
        Capi.NvgFree(lSecond);
    }
}
