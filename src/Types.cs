/*
 * The enums, callback delegates and blittable structs that the entry points in Capi.cs take and
 * return. Their orders and layouts match the native side field for field.
 */
using System;
using System.Runtime.InteropServices;
using Access.Interop;

namespace Access;

/// <summary>
/// These are the severities passed to ArtLog. The file and console logs print the names in
/// brackets, for example "[Warning] low fuel".
/// </summary>
public enum MessageType { Info, Warning, Error }
public enum Heap { Default, Temporary }
/// <summary>
/// The order sets the numeric ids that native code receives. In class data, Reference, List,
/// Condition and Outcome members each hold a 4-byte id of an object, list or text.
/// </summary>
public enum MemberType { Bool, Int32, UInt32, Float, Text, Reference, List, Condition, Outcome }
/// <summary>
/// Each filter takes an array of uint arguments. In the query tests, Equal with several arguments
/// matches any of them, and NotEqual excludes all of them.
/// </summary>
public enum FilterType { ObjectId, ClassId, TemplateId, PrototypeId, Region }
public enum Compare { Equal, NotEqual, Less, LessOrEqual, Greater, GreaterOrEqual }
/// <summary>
/// Custom selects the importer or exporter named by the config's mCustomId.
/// </summary>
public enum ExchangeFormat { Binary, Custom }

/// <summary>
/// Cdecl must match the native caller. The message arrives as a UTF-8 pointer and is decoded by
/// Utf8Marshaler.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void LogDelegate(MessageType aType, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string aMessage);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void ObjectDelegate(UInt32 aObjectId, IntPtr aObject);
/// <summary>
/// In text walks the pointer is the text's NUL-terminated UTF-8 bytes.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void IntPtrDelegate(IntPtr aPointer);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void BlobDelegate(UInt32 aBlobId, IntPtr aData, UInt32 aSizeByte);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void NamedIntPtrDelegate([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string aName, IntPtr aPointer);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void NamedWeakTypeDelegate([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string aName, Native.WeakType aValue);
/// <summary>
/// I1 makes the return value a single byte. Without it, bool would be marshaled as a 4-byte BOOL.
/// Returning false rejects the condition or outcome that was evaluated.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
[return: MarshalAs(UnmanagedType.I1)]
public delegate bool ScriptDelegate(UInt32 aObjectId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string aScript);
/// <summary>
/// Import calls this once per stored class or template data block, with its type id.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void ConverterDelegate(UInt16 aTypeId, IntPtr aData, UInt32 aSizeByte);
/// <summary>aArgs: aArgCount Native.WeakType values, owned by native code for the call.</summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate Native.WeakType ExpressoNativeDelegate([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string aName, IntPtr aArgs, UInt32 aArgCount);

public static class Native
{
    /// <summary>
    /// Sequential layout keeps the field order and packing that native code expects; these structs
    /// are passed by ref or by value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Reference { public UInt32 mObjectId; }
    [StructLayout(LayoutKind.Sequential)]
    public struct ListReference { public UInt32 mListId; public UInt32 mIndex; }
    [StructLayout(LayoutKind.Sequential)]
    public struct ResolverConfig { public UInt32 mMaxDepth; }
    /// <summary>
    /// The enum field is int-sized, so each config is two 32-bit fields. ImportResource uses
    /// mCustomId as the id of the blob it creates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ExportConfig { public ExchangeFormat mFormat; public UInt32 mCustomId; }
    [StructLayout(LayoutKind.Sequential)]
    public struct ImportConfig { public ExchangeFormat mFormat; public UInt32 mCustomId; }
    /// <summary>mType: 0 none, 1 bool (in mInteger), 2 int, 3 float, 4 string (UTF-8 in mString).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WeakType { public Int32 mType; public Int64 mInteger; public Double mFloat; public IntPtr mString; }
}
