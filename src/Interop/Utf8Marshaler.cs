/* Marshals strings as NUL-terminated UTF-8 both ways: entry point parameters and callback parameters. */
using System;
using System.Runtime.InteropServices;

namespace Access.Interop;

public class Utf8Marshaler : ICustomMarshaler
{
    private static readonly Utf8Marshaler mInstance = new Utf8Marshaler();

    public static ICustomMarshaler GetInstance(string aCookie) => mInstance;

    public IntPtr MarshalManagedToNative(object aManagedObj) => Marshal.StringToCoTaskMemUTF8((string)aManagedObj);

    public object MarshalNativeToManaged(IntPtr aNativeData) => FromNative(aNativeData);

    public void CleanUpNativeData(IntPtr aNativeData) => Marshal.FreeCoTaskMem(aNativeData);

    public void CleanUpManagedData(object aManagedObj) { }

    public int GetNativeDataSize() => -1;

    /// <summary>Decodes a NUL-terminated UTF-8 string that native code owns; a null pointer gives null.</summary>
    public static string FromNative(IntPtr aNativeData) => Marshal.PtrToStringUTF8(aNativeData);
}
