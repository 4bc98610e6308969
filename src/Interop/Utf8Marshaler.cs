/*
 * Marshals strings as NUL-terminated UTF-8 in both directions, for the entry points' string
 * parameters and for the string parameters of the delegates that native code calls back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Access.Interop;

public class Utf8Marshaler : ICustomMarshaler
{
    private static readonly Utf8Marshaler mInstance = new Utf8Marshaler();

    public static ICustomMarshaler GetInstance(string aCookie) => mInstance;

    public IntPtr MarshalManagedToNative(object aManagedObj)
    {
        if (aManagedObj == null)
            return IntPtr.Zero;
        byte[] lBytes = Encoding.UTF8.GetBytes((string)aManagedObj);
        IntPtr lNative = Marshal.AllocHGlobal(lBytes.Length + 1);
        Marshal.Copy(lBytes, 0, lNative, lBytes.Length);
        Marshal.WriteByte(lNative, lBytes.Length, 0);
        return lNative;
    }

    public object MarshalNativeToManaged(IntPtr aNativeData) => FromNative(aNativeData);

    public void CleanUpNativeData(IntPtr aNativeData) => Marshal.FreeHGlobal(aNativeData);

    public void CleanUpManagedData(object aManagedObj) { }

    public int GetNativeDataSize() => -1;

    /// <summary>
    /// Decodes a NUL-terminated UTF-8 string that native code owns; a null pointer gives null.
    /// </summary>
    public static string FromNative(IntPtr aNativeData) => aNativeData == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(aNativeData);
}
