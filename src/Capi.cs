/*
 * Declares, as a private nested class of the partial Capi class, the raw P/Invoke entry points
 * into a native library bound under the name "__Internal", so only Capi's own wrappers can reach
 * them. Every entry point uses the C calling convention. Strings cross through a custom marshaler
 * named by its full type name, and one-byte native bools are marked I1. Native memory and handles
 * come back as IntPtr for the caller to read and release by hand. Much of the API works on state
 * the native side keeps instead of on handles, such as an active repository, an open region, and
 * class or template definitions built by Begin, Add and End calls, so call order matters. Queries,
 * parsed expressions and traversals are IntPtr handles with their own create and free entry
 * points.
 */
using System.Runtime.InteropServices;
using System;
using Access.Interop;

namespace Access
{
    public static partial class Capi
    {
        /// <summary>
        /// Private and nested, so its members can be called only from inside Capi, including Capi's
        /// other partial files; marking each member public does not widen that reach.
        /// </summary>
        private static class InternalCapi
        {
            /// <summary>
            /// Every DllImport below names this constant, so changing it rebinds every entry point
            /// at once. On Mono-based runtimes, "__Internal" resolves the symbols from the running
            /// executable itself, which is how statically linked native code is reached; a runtime
            /// that gives the name no special meaning looks for a library file with that name
            /// instead.
            /// </summary>
            public const string CapiName = "__Internal";
            /// <summary>
            /// The I1 return attribute matches a one-byte native bool. Without it the runtime would
            /// read a four-byte Win32 BOOL and could pick up stray upper bytes as true. aVersion is
            /// a 16-bit value passed unchanged.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtInitialize(UInt16 aVersion);
            /// <summary>
            /// aMalloc, aRealloc and aFree are raw function pointers. A managed allocator must be
            /// turned into one with Marshal.GetFunctionPointerForDelegate, and its delegate kept
            /// reachable for as long as native code may call it. aHeapFlags and aLimit are a byte
            /// and a 64-bit value passed unchanged.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtInitializeDetailed(UInt16 aVersion, IntPtr aMalloc, IntPtr aRealloc, IntPtr aFree, byte aHeapFlags, UInt64 aLimit);
            /// <summary>
            /// Takes no argument, so it acts on whatever state the initialize calls set up
            /// natively; the result is a one-byte bool like theirs.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtShutdown();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsMemoryInitialized();
            /// <summary>
            /// The path goes through the custom marshaler named in MarshalType. That string is
            /// resolved at call time, not at compile time, so renaming or moving
            /// Access.Interop.Utf8Marshaler breaks every string parameter in this class with no
            /// compiler error. The returned IntPtr is the type ArtUnloadPlugin takes.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtLoadPlugin([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aPathToDll);
            /// <summary>
            /// aModule is handed to native code unchanged; managed code does no check that it came
            /// from ArtLoadPlugin.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtUnloadPlugin(IntPtr aModule);
            /// <summary>
            /// Like the other ArtInit*Log entry points, it reports success as a one-byte bool.
            /// aStacks and aEvents are each converted on their own by the custom marshaler.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtInitMemoryLog([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aStacks, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aEvents);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtInitSystemLog();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtInitConsoleLog();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtInitFileLog([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aLogFile);
            /// <summary>
            /// Takes no delegate itself; of the declarations here, only ArtSetCallbackLogFunc and
            /// ArtSetCallbackLogFuncFor pass a LogDelegate.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtInitCallbackLog();
            /// <summary>
            /// Takes no argument, so it cannot name which of the log targets set up above it
            /// releases.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtReleaseLog();
            /// <summary>
            /// The runtime builds a native function pointer for aDelegate, but it keeps the
            /// delegate alive only while this call runs. If the native side keeps the pointer for
            /// later messages, the caller must hold the delegate in a field or a static. Otherwise
            /// the garbage collector may reclaim it, and a later log call would jump into freed
            /// code.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtSetCallbackLogFunc(LogDelegate aDelegate);
            /// <summary>
            /// Follows the same delegate lifetime rule as ArtSetCallbackLogFunc. aType, a
            /// MessageType enum, crosses as its underlying integer, so that integer's width must
            /// match the native parameter.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtSetCallbackLogFuncFor(MessageType aType, LogDelegate aDelegate);
            /// <summary>
            /// Returns void, so nothing tells managed code whether the message was written.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtLog(MessageType aType, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aMessage);
            /// <summary>
            /// Repository ids are bytes, so this API can name at most 256 repositories, ids 0 to
            /// 255. aFlags is a 16-bit field passed unchanged. The call returns nothing, so success
            /// can only be checked afterwards through other entry points.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtCreateRepository(UInt16 aFlags, byte aRepositoryId);
            /// <summary>
            /// ArtIsRepositoryValid, ArtReleaseRepository and ArtClearRepository take no id, so
            /// they act on whichever repository the native side holds as active. This call, with
            /// its one-byte success result, is the declared way to choose that repository.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtSwitchRepository(byte aRepositoryId);
            /// <summary>
            /// Takes no id, so it reports on the active repository. ArtIsRepositoryActive, below,
            /// asks about a specific id instead.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsRepositoryValid();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsRepositoryActive(byte aRepositoryId);
            /// <summary>
            /// Returns a byte in the same 0 to 255 range as the ids given to ArtCreateRepository
            /// and ArtSwitchRepository.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern byte ArtGetActiveRepositoryId();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtReleaseRepository();
            /// <summary>
            /// Takes no argument and returns nothing, so the native side alone decides what remains
            /// active afterwards.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtReleaseAllRepositories();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtClearRepository();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtRegisterDefaultClasses();
            /// <summary>
            /// Returns an IntPtr rather than a string. A string return type would make the
            /// marshaler free the native buffer with CoTaskMemFree after copying it. With IntPtr
            /// the memory stays with the native side, and the caller decodes the text itself, for
            /// example through Marshal or a UTF-8 decode.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetLastError();
            /// <summary>
            /// Together with ArtGetLastError and ArtClearLastError, this exposes error state kept
            /// natively between calls. Many entry points here return void or a bare bool and carry
            /// no detail of their own.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtHasLastError();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtClearLastError();
            /// <summary>
            /// aSize is 32-bit, so a single request through this binding stays below 4 GiB. aHeap
            /// is an enum passed as its underlying integer. The only release entry point declared
            /// here that takes such a pointer is NvgFree.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr NvgMalloc(UInt32 aSize, Heap aHeap);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void NvgFree(IntPtr aPtr);
            /// <summary>
            /// Returns the new region's 16-bit id, while ArtBeginRegionWithId takes an id chosen by
            /// the caller. ArtEndRegion takes no id, so the region it closes is whichever one the
            /// native side tracks as open.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt16 ArtBeginRegion();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtBeginRegionWithId(UInt16 aRegionId);
            /// <summary>
            /// Takes the caller's 16-bit id like ArtBeginRegionWithId, but no End call is declared
            /// with it.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtCreateRegion(UInt16 aRegionId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtEndRegion();
            /// <summary>
            /// Takes the same 16-bit region id that the ForEach enumerators further down use to
            /// pick what they walk.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtDropRegionData(UInt16 aRegionId);
            /// <summary>
            /// Opens a class definition. The following ArtAddClassMember and
            /// ArtAddClassMemberMetadata calls extend it, and ArtEndClassType closes it with a name
            /// and an id. No handle links these calls, so the definition in progress is held
            /// natively between them, and there is no way to say which of two interleaved
            /// definitions a member belongs to. aDeriveFromClassId names a base class by its 16-bit
            /// id.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtBeginClassType(UInt16 aDeriveFromClassId);
            /// <summary>
            /// CharSet.Ansi only affects string parameters that lack their own MarshalAs, and aName
            /// has one, so the custom marshaler decides its encoding. aMemberType crosses as its
            /// enum's underlying integer, and aArraySize as a 32-bit value.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern void ArtAddClassMember([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, MemberType aMemberType, UInt32 aArraySize);
            /// <summary>
            /// aMetadata is a bare pointer to aMetadataCount entries that the caller lays out in
            /// unmanaged memory. The entries are not marshalled, so their layout must match the
            /// native struct byte for byte. The count is 16-bit.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtAddClassMemberMetadata(IntPtr aMetadata, UInt16 aMetadataCount);
            /// <summary>
            /// The class name and 16-bit id are supplied only here, at the end of the Begin and Add
            /// sequence; ArtIsClassRegistered takes the same id.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtEndClassType([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, UInt16 aClassId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsClassRegistered(UInt16 aClassId);
            /// <summary>
            /// Returns a 32-bit byte count, the same type as the aDataSize parameter of the
            /// Store*ClassData calls.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtGetClassSizeByte(UInt16 aClassId);
            /// <summary>
            /// Returns a pointer into native memory rather than a marshalled struct, so the caller
            /// reads it with Marshal.PtrToStructure or by offsets.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetClassType(UInt16 aClassId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetClassMemberByIndex(UInt16 aClassId, UInt32 aByteOffset);
            /// <summary>
            /// aList is memory the caller allocates and aCount is the capacity passed with it. The
            /// buffer is not marshalled, so the caller both frees it, for example after
            /// Marshal.AllocHGlobal, and reads the entries back by hand.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtGetClassMemberList(UInt16 aClassId, IntPtr aList, UInt32 aCount);
            /// <summary>
            /// Uses the same caller-buffer pattern as ArtGetClassMemberList, with the member chosen
            /// by name. The 16-bit result has the same width as the metadata count in
            /// ArtAddClassMemberMetadata.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt16 ArtGetClassMemberMetadata(UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, IntPtr aArrayToCopyTo, UInt32 aArrayCount);
            /// <summary>
            /// Mirrors the class-type sequence: Begin, then features, members and metadata, then
            /// ArtEndTemplateType with a name and a 16-bit id. All of these calls are tied together
            /// by native state rather than by a handle.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtBeginTemplateType(UInt16 aDeriveFromTemplateId);
            /// <summary>
            /// A feature is named by a string only; ArtTemplateHasFeature later checks for it by
            /// template id and the same name.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern void ArtAddTemplateFeature([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern void ArtAddTemplateMember([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, MemberType aMemberType, UInt32 aArraySize);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtAddTemplateMemberMetadata(IntPtr aMetadata, UInt16 aMetadataCount);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtEndTemplateType([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, UInt16 aTemplateId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsTemplateRegistered(UInt16 aTemplateId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtTemplateHasFeature(UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtGetTemplateSizeByte(UInt16 aTemplateId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetTemplateType(UInt16 aTemplateId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetTemplateMemberByIndex(UInt16 aTemplateId, UInt32 aByteOffset);
            /// <summary>
            /// Uses the same caller-allocated buffer and capacity pattern as ArtGetClassMemberList,
            /// keyed by template id.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtGetTemplateMemberList(UInt16 aTemplateId, IntPtr aList, UInt32 aCount);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt16 ArtGetTemplateMemberMetadata(UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, IntPtr aArrayToCopyTo, UInt32 aArrayCount);
            /// <summary>
            /// The caller chooses the 32-bit prototype id. The class and template ids are the
            /// 16-bit ids given to ArtEndClassType and ArtEndTemplateType. The two Store*Data calls
            /// below take the same object id, and the returned IntPtr points into native memory.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateEmptyPrototype(UInt32 aNewPrototypeId, UInt16 aClassId, UInt16 aTemplateId);
            /// <summary>
            /// aData is a bare pointer, so the source must be unmanaged or pinned memory holding at
            /// least aDataSize bytes while the call runs. For example, if ArtGetClassSizeByte
            /// reports 24 for the class, a 24-byte block with aDataSize 24 covers it.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtStorePrototypeClassData(UInt32 aObjectId, IntPtr aData, UInt32 aDataSize);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtStorePrototypeTemplateData(UInt32 aObjectId, IntPtr aData, UInt32 aDataSize);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsPrototypeRegistered(UInt32 aPrototypeId);
            /// <summary>
            /// Returns a native pointer for the id. The object-type calls above are the declared
            /// means of interpreting what it points to.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetPrototype(UInt32 aObjectId);
            /// <summary>
            /// Looks up by class id and name and returns two results: the IntPtr, and the 32-bit id
            /// through the out parameter. ArtGetPrototypeByName and ArtGetInstanceByName, declared
            /// nearby, have the same shape.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetObjectByName(UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, out UInt32 aId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetPrototypeByName(UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, out UInt32 aId);
            /// <summary>
            /// Four instance constructors differ only in their inputs. This one takes class,
            /// template and prototype ids, and ArtCreateNewInstance drops the prototype.
            /// ArtCreateInstanceFromPrototype takes only a prototype id, and ArtCloneInstance
            /// starts from an existing instance id. In each, the caller chooses the new 32-bit id.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateEmptyInstance(UInt32 aNewInstanceId, UInt16 aClassId, UInt16 aTemplateId, UInt32 aPrototypeId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateNewInstance(UInt32 aNewInstanceId, UInt16 aClassId, UInt16 aTemplateId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateInstanceFromPrototype(UInt32 aNewInstanceId, UInt32 aPrototypeId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCloneInstance(UInt32 aNewInstanceId, UInt32 aInstanceId);
            /// <summary>
            /// Follows the same bare-pointer and size rule as ArtStorePrototypeClassData, applied
            /// to an instance id.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtStoreInstanceClassData(UInt32 aObjectId, IntPtr aData, UInt32 aDataSize);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtStoreInstanceTemplateData(UInt32 aObjectId, IntPtr aData, UInt32 aDataSize);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsInstanceRegistered(UInt32 aInstanceId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetInstance(UInt32 aObjectId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetInstanceByName(UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName, out UInt32 aId);
            /// <summary>
            /// Takes an id, not the IntPtr that the create or get calls return.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtReleaseInstance(UInt32 aInstanceId);
            /// <summary>
            /// aData is a bare pointer with a count of references. It carries no element type, so
            /// the caller lays the entries out to match the native reference layout, which
            /// Native.Reference matches for the single-reference calls.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateListPrototype(UInt32 aListId, IntPtr aData, UInt32 aNumReferences);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsListPrototypeRegistered(UInt32 aListPrototypeId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetListPrototype(UInt32 aObjectId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFreeResolvedConnection(IntPtr aResolved);
            /// <summary>
            /// aConnection goes by ref, so Native.ListReference reaches native code as a pointer
            /// that is valid only for this call. The IntPtr result holds aCount entries that the
            /// caller reads by hand. ArtFreeResolvedConnection, above, is declared with the
            /// matching IntPtr.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtResolveIndirections(ref Native.ListReference aConnection, out UInt32 aCount);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateListInstance(UInt32 aListId, IntPtr aData, UInt32 aNumReferences);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateListInstanceFromPrototype(UInt32 aNewListId, UInt32 aListPrototypeId);
            /// <summary>
            /// aReserve and aPrototypeId are both 32-bit values passed unchanged, and the caller
            /// chooses the new list id, as in the other list constructors.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateEmptyListInstance(UInt32 aNewListId, UInt32 aReserve, UInt32 aPrototypeId);
            /// <summary>
            /// Like ArtCloneInstance, it takes the new id first and the source id second; swapping
            /// them still compiles because both are UInt32.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCloneListInstance(UInt32 aNewListId, UInt32 aListId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtReleaseListInstance(UInt32 aListPrototypeId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsListInstanceRegistered(UInt32 aListPrototypeId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetListInstance(UInt32 aObjectId);
            /// <summary>
            /// These list edits take the IntPtr from the list create or get calls, not a list id,
            /// so that pointer must still refer to a live list when it is used. aReference goes by
            /// ref, and the pointer native code receives for it is valid only during the call.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtListAddReference(IntPtr aList, ref Native.Reference aReference);
            /// <summary>
            /// The array form of ArtListAddReference: aReferences is a bare pointer to aCount
            /// entries, so the caller supplies unmanaged or pinned memory laid out as
            /// Native.Reference.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtListSetReferences(IntPtr aList, IntPtr aReferences, UInt32 aCount);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtListClear(IntPtr aList);
            /// <summary>
            /// aIndex is a 32-bit position passed unchanged; managed code does no range check
            /// against the list's length.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtListInsert(IntPtr aList, ref Native.Reference aReference, UInt32 aIndex);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtListRemove(IntPtr aList, UInt32 aIndex);
            /// <summary>
            /// Has the same signature as ArtListRemove, so the compiler cannot catch a call to the
            /// wrong one.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtListRemoveKeepOrder(IntPtr aList, UInt32 aIndex);
            /// <summary>
            /// The caller chooses the 32-bit text id. ArtCalculateTextId, below, returns a UInt32
            /// derived from a string, the same type as aTextId.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtCreateText(UInt32 aTextId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aText);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsTextRegistered(UInt32 aTextId);
            /// <summary>
            /// Like ArtGetLastError, it returns a bare pointer, so the marshaler does not free the
            /// native buffer and the caller decodes the text. ArtDebug_TryGetString has the same
            /// shape.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetText(UInt32 aTextId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtDebug_TryGetString(UInt32 aTextId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtCalculateTextId([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aText);
            /// <summary>
            /// A byte array is blittable, so the runtime pins it and passes a pointer to its first
            /// element, but only for the length of the call. aSizeByte travels separately, and
            /// nothing ties it to aData.Length. A null array crosses as a null pointer.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtCreateBlob(UInt32 aBlobId, byte[] aData, UInt32 aSizeByte);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsBlobRegistered(UInt32 aBlobId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtGetBlob(UInt32 aBlobId);
            /// <summary>
            /// aFunction is turned into a function pointer for this call. The runtime keeps the
            /// delegate alive until the call returns, which is enough as long as native code calls
            /// it only while enumerating. aRegionId is the same kind of 16-bit id that
            /// ArtBeginRegion returns.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachObject(ObjectDelegate aFunction, UInt16 aRegionId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachPrototype(ObjectDelegate aFunction, UInt16 aRegionId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachInstance(ObjectDelegate aFunction, UInt16 aRegionId);
            /// <summary>
            /// ArtForEachText passes an IntPtrDelegate and ArtForEachBlob a BlobDelegate, so each
            /// callback's parameters must match what native code passes for texts and blobs.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachText(IntPtrDelegate aFunction, UInt16 aRegionId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachBlob(BlobDelegate aFunction, UInt16 aRegionId);
            /// <summary>
            /// The namespace enumerators hand out IntPtr namespaces through NamedIntPtrDelegate.
            /// ArtForEachVariableInNamespace and ArtForEachNamespaceInNamespace take an IntPtr
            /// namespace, so a walk can descend one level per call.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachPrototypeNamespace(NamedIntPtrDelegate aFunction, UInt16 aRegionId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachInstanceNamespace(NamedIntPtrDelegate aFunction, UInt16 aRegionId);
            /// <summary>
            /// The argument order differs from the region enumerators: the namespace pointer comes
            /// first and the delegate second.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachVariableInNamespace(IntPtr aNamespace, NamedWeakTypeDelegate aFunction);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachNamespaceInNamespace(IntPtr aNamespace, NamedIntPtrDelegate aFunction);
            /// <summary>
            /// Takes only the delegate, with no region id or parent namespace to narrow it.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtForEachNamespace(NamedIntPtrDelegate aFunction);
            /// <summary>
            /// Returns a query handle that each ArtQuery* call takes first and ArtFreeQuery
            /// releases. It is a bare IntPtr with no finalizer behind it, so it is freed only when
            /// managed code calls ArtFreeQuery.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateQuery();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFreeQuery(IntPtr aQuery);
            /// <summary>
            /// Join, Diff and Intersect each take the query to change first and a second query
            /// handle after it; both cross as raw pointers.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryJoin(IntPtr aQuery, IntPtr aQueryToJoin);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryDiff(IntPtr aQuery, IntPtr aQueryToDiff);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryIntersect(IntPtr aQuery, IntPtr aQueryToIntersect);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryLimit(IntPtr aQuery, UInt32 aNumElements);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryClear(IntPtr aQuery);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryInvalidate(IntPtr aQuery);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryOptimize(IntPtr aQuery);
            /// <summary>
            /// Returns nothing; ArtQueryGetResults is the declared way to read what a query
            /// produced.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryExecute(IntPtr aQuery);
            /// <summary>
            /// The IntPtr result and the out count describe a block the caller reads by hand. The
            /// call declared to take a results pointer is ArtFreeQueryResults, not ArtFreeQuery.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtQueryGetResults(IntPtr aQuery, out UInt32 aCount);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFreeQueryResults(IntPtr aResult);
            /// <summary>
            /// aArgs points to aArgCount arguments in unmanaged memory. FilterType and Compare
            /// cross as their underlying integers. FilterType is written as Access.FilterType, so
            /// it binds to that type even if the imported Access.Interop namespace declares one
            /// with the same name.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtQueryAddFilter(IntPtr aQuery, Access.FilterType aType, Compare aCompare, IntPtr aArgs, UInt32 aArgCount);
            /// <summary>
            /// Returns Native.ExportConfig by value, so the struct's managed layout must match the
            /// native one field for field. The caller can adjust the copy and pass it by ref to
            /// ArtExport or ArtExportToMemory.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.ExportConfig ArtGetDefaultExportConfig(ExchangeFormat aExportType, UInt32 aCustomId);
            /// <summary>
            /// The result is a plain int, not a bool, so its success and failure values are
            /// whatever the native side defines. The config goes by ref and may be written back.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ArtExport([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aFileName, ref Native.ExportConfig aConfig);
            /// <summary>
            /// aSize is a pointer-sized IntPtr passed by ref, so it is 32 or 64 bits wide depending
            /// on the process, and native code can write it back.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern IntPtr ArtExportToMemory(ref IntPtr aSize, ref Native.ExportConfig aConfig);
            /// <summary>
            /// ArtGetExportProgress and ArtGetExportDone take no argument, so neither can name
            /// which export it describes.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern float ArtGetExportProgress();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtGetExportDone();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsExporterRegistered([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            /// <summary>
            /// Uses the same by-value config pattern as the export side; aCustomId is passed along
            /// whatever ExchangeFormat is given.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.ImportConfig ArtGetDefaultImportConfig(ExchangeFormat aImportType, UInt32 aCustomId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ArtImport([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aFileName, ref Native.ImportConfig aConfig);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int ArtImportResource([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aFileName, ref Native.ImportConfig aConfig);
            /// <summary>
            /// The stream source for the shared ImportConfig: aData is a bare pointer that must
            /// stay valid for the call, and aStreamSize limits it to 32-bit lengths.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int ArtImportStream(IntPtr aData, UInt32 aStreamSize, ref Native.ImportConfig aConfig);
            /// <summary>
            /// The marshaler keeps the ConverterDelegate alive only during this call. If native
            /// code calls the converter later, for example while importing, the caller must keep
            /// the delegate referenced until then. ArtRegisterTemplateConverter follows the same
            /// rule.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtRegisterClassConverter(ConverterDelegate aDelegate);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtRegisterTemplateConverter(ConverterDelegate aDelegate);
            /// <summary>
            /// Like the export pair, ArtGetImportProgress and ArtGetImportDone take no argument.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern float ArtGetImportProgress();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtGetImportDone();
            /// <summary>
            /// Message and context text come back through buffers the caller allocates:
            /// aMessageBuffer and aContextBuffer are bare pointers, each passed with its own int
            /// size. The error number, line number and character index return through out
            /// parameters, and the bool gives the verdict. aFlags is a byte passed unchanged.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoValidate([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aExpression, IntPtr aMessageBuffer, int aMessageBufferSize, IntPtr aContextBuffer, int aContextBufferSize, out UInt32 aErrorNumber, out UInt32 aLineNumber, out UInt32 aCharIdx, byte aFlags);
            /// <summary>
            /// Shares ArtExpressoValidate's signature and buffer rules.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoValidateConst([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aExpression, IntPtr aMessageBuffer, int aMessageBufferSize, IntPtr aContextBuffer, int aContextBufferSize, out UInt32 aErrorNumber, out UInt32 aLineNumber, out UInt32 aCharIdx, byte aFlags);
            /// <summary>
            /// Returns an array pointer with aItemCount entries; ArtExpressoFreeCulprits is
            /// declared with the matching IntPtr.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtExpressoFindCulprits([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aExpression, out UInt32 aItemCount);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtExpressoFreeCulprits(IntPtr aArray);
            /// <summary>
            /// The node pointer it returns is the kind that ArtExpressoExecuteParsed,
            /// ArtExpressoExecuteParsedConst and ArtExpressoFreeNode take.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtExpressoParse([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aExpression);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtExpressoFreeNode(IntPtr aNode);
            /// <summary>
            /// Returns Native.WeakType by value, so, as with the config structs, its managed layout
            /// must match the native one.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.WeakType ArtExpressoExecute([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aExpression);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.WeakType ArtExpressoExecuteConst([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aExpression);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.WeakType ArtExpressoExecuteParsed(IntPtr aNode);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.WeakType ArtExpressoExecuteParsedConst(IntPtr aNode);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoVarExists([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aVarName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.WeakType ArtExpressoGetVar([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aVarName);
            /// <summary>
            /// aValue goes by ref, so native code gets a pointer to the managed struct that is
            /// valid only for this call; the result is a separate WeakType returned by value.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.WeakType ArtExpressoSetVar([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aVarName, ref Native.WeakType aValue);
            /// <summary>
            /// Names the variable by a 32-bit hash instead of a string, inside the namespace given
            /// by name, so the caller supplies an already computed UInt32 where a name would go.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.WeakType ArtExpressoSetHashedVar([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aNamespaceName, UInt32 aVarNameHash, ref Native.WeakType aValue);
            /// <summary>
            /// Both namespace getters return an IntPtr of the type that
            /// ArtForEachVariableInNamespace and ArtForEachNamespaceInNamespace take.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtExpressoGetNamespace([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aNamespaceName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtExpressoGetGlobalNamespace();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoReleaseVar([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aVarName);
            /// <summary>
            /// The three Bind*Functions calls take no arguments and report success as one-byte
            /// bools.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoBindStringFunctions();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoBindMathFunctions();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoBindStandardFunctions();
            /// <summary>
            /// The marshaler keeps aDelegate alive only during this call. If expressions call the
            /// bound function afterwards, the caller must keep the ExpressoNativeDelegate
            /// referenced until ArtExpressoUnbind is called with the same name.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoBind(ExpressoNativeDelegate aDelegate, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoUnbind([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            /// <summary>
            /// Follows the same delegate lifetime rule as ArtExpressoBind, and
            /// ArtExpressoUnbindUnknownFunctionHandler takes no argument to match.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoBindUnknownFunctionHandler(ExpressoNativeDelegate aDelegate);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoUnbindUnknownFunctionHandler();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoCreateNamespace([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aNamespace);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoCloneNamespace([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aSourceNamespace, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aNewNamespace);
            /// <summary>
            /// Namespaces tied to a prototype or an instance are addressed by the 32-bit object id
            /// instead of a name, and the id-based release calls below take the same ids.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoCreatePrototypeNamespace(UInt32 aPrototypeId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoCreateInstanceNamespace(UInt32 aInstanceId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoReleaseNamespace([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aNamespace);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoReleasePrototypeNamespace(UInt32 aPrototypeId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoReleaseInstanceNamespace(UInt32 aInstanceId);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtExpressoClearGlobalNamespace();
            /// <summary>
            /// Unlike the bool return values above, this bool parameter has no MarshalAs, so it
            /// crosses as the default four-byte Win32 BOOL. ArtExpressoSetAutoCreate is declared
            /// the same way.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtExpressoSetStrictTyping(bool aState);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtExpressoSetAutoCreate(bool aState);
            /// <summary>
            /// Push and Pop take no arguments, so the saved script states live on the native side,
            /// and nothing in managed code counts how many Pushes are outstanding.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtExpressoPushScriptState();
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtExpressoPopScriptState();
            /// <summary>
            /// aStartingPoint goes by ref and is readable by native code only during this call.
            /// aHistorySize is 16-bit, so the requested history length tops out at 65535. The
            /// returned handle is what the ArtTraverse* and ArtFlowTraverse* calls and
            /// ArtFreeTraverse take.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateFlowTraverse(ref Native.Reference aStartingPoint, UInt16 aHistorySize);
            /// <summary>
            /// Has the same shape as ArtCreateFlowTraverse. By signature its handle also fits the
            /// shared ArtTraverse* calls, while the ArtMemberTraverse* calls are the
            /// member-specific ones.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtCreateMemberTraverse(ref Native.Reference aStartingPoint, UInt16 aHistorySize);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFreeTraverse(IntPtr aHandle);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt16 ArtTraverseGetHistoryCount(IntPtr aHandle);
            /// <summary>
            /// Uses the same 16-bit width as the history size given at creation and the count
            /// returned by ArtTraverseGetHistoryCount.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtTraverseSetHistorySize(IntPtr aHandle, UInt16 aHistorySize);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtTraverseClearHistory(IntPtr aHandle);
            /// <summary>
            /// Uses the caller-buffer pattern: aBuffer is unmanaged memory sized for aBufferSize
            /// entries, and the UInt32 result comes back directly. ArtTraverseGetHistoryCount can
            /// be read first to size the buffer.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtTraverseGetHistory(IntPtr aHandle, IntPtr aBuffer, UInt32 aBufferSize);
            /// <summary>
            /// Update and next flags come back as single bytes, the same width as the aUpdateFlags
            /// and aNextFlags parameters of the *WithFlags calls.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern byte ArtTraverseGetLastUpdateFlags(IntPtr aHandle);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern byte ArtTraverseGetLastNextFlags(IntPtr aHandle);
            /// <summary>
            /// Uses ref rather than out, so the struct is also copied in. The caller passes any
            /// Native.Reference and reads the current position from it after the call.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtTraverseGetCurrentAsOut(IntPtr aHandle, ref Native.Reference aCurrentReference);
            /// <summary>
            /// ArtTraverseUpdate and ArtTraverseUpdateWithFlags return nothing.
            /// ArtTraverseGetTargetCount and ArtTraverseGetLastUpdateFlags are the declared ways to
            /// see what an update produced.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtTraverseUpdate(IntPtr aHandle);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtTraverseUpdateWithFlags(IntPtr aHandle, byte aUpdateFlags);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtTraverseGetTargetCount(IntPtr aHandle);
            /// <summary>
            /// ArtTraverseGetTargets and ArtTraverseGetUniqueTargets use the same caller-buffer
            /// pattern as ArtTraverseGetHistory, and ArtTraverseGetTargetCount can size the buffer.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtTraverseGetTargets(IntPtr aHandle, IntPtr aBuffer, UInt32 aBufferSize);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 ArtTraverseGetUniqueTargets(IntPtr aHandle, IntPtr aBuffer, UInt32 aBufferSize);
            /// <summary>
            /// Picks the next step by a 32-bit index, while ArtTraverseNext and
            /// ArtTraverseNextWithFlags take an explicit Native.Reference; all four report through
            /// a one-byte bool.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtTraverseNextIdxWithFlags(IntPtr aHandle, UInt32 aNextIdx, byte aNextFlags);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtTraverseNextIdx(IntPtr aHandle, UInt32 aNextIdx);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtTraverseNextWithFlags(IntPtr aHandle, ref Native.Reference aNext, byte aNextFlags);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtTraverseNext(IntPtr aHandle, ref Native.Reference aNext);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtTraverseGoTo(IntPtr aHandle, ref Native.Reference aTarget);
            /// <summary>
            /// aSteps is 16-bit, the same width as the history size.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtTraverseRecede(IntPtr aHandle, UInt16 aSteps);
            /// <summary>
            /// Returns Native.ResolverConfig by value for the caller to adjust and pass by ref to
            /// ArtFlowTraverseSetResolveConfig or ArtMemberTraverseSetResolveConfig.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern Native.ResolverConfig ArtTraverseGetDefaultResolverConfig();
            /// <summary>
            /// The flow-traverse bind calls attach delegates to a handle. If the traverse calls
            /// them during later ArtTraverse* calls, the caller must keep each delegate referenced
            /// until the handle is freed with ArtFreeTraverse, because the marshaler protects it
            /// only for this call.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFlowTraverseBindOnConnectionPart(IntPtr aHandle, ObjectDelegate aDelegate);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFlowTraverseBindOnVisit(IntPtr aHandle, ObjectDelegate aDelegate);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFlowTraverseBindConditionEvaluator(IntPtr aHandle, ScriptDelegate aDelegate);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFlowTraverseBindOutcomeEvaluator(IntPtr aHandle, ScriptDelegate aDelegate);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtFlowTraverseSetResolveConfig(IntPtr aHandle, ref Native.ResolverConfig aConfig);
            /// <summary>
            /// Returns a pointer to aOutCount entries that the caller reads by hand.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr ArtFlowTraverseGetConnections(IntPtr aHandle, out UInt32 aOutCount);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseUseActiveRepository(IntPtr aHandle);
            /// <summary>
            /// The same delegate lifetime rule as the flow-traverse binds applies to the two
            /// ScriptDelegate binds on a member traverse.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseBindConditionEvaluator(IntPtr aHandle, ScriptDelegate aDelegate);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseBindOutcomeEvaluator(IntPtr aHandle, ScriptDelegate aDelegate);
            /// <summary>
            /// Conditions, outcomes, includes and excludes each have add and remove calls in class
            /// and template variants, keyed by a 16-bit id and a member name, plus one clear call
            /// per group.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseAddConditionClassMember(IntPtr aHandle, UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseAddConditionTemplateMember(IntPtr aHandle, UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseRemoveConditionClassMember(IntPtr aHandle, UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseRemoveConditionTemplateMember(IntPtr aHandle, UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseClearConditions(IntPtr aHandle);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseAddOutcomeClassMember(IntPtr aHandle, UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseAddOutcomeTemplateMember(IntPtr aHandle, UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseRemoveOutcomeClassMember(IntPtr aHandle, UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseRemoveOutcomeTemplateMember(IntPtr aHandle, UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseClearOutcomes(IntPtr aHandle);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseSetResolveConfig(IntPtr aHandle, ref Native.ResolverConfig aConfig);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseIncludeClassMember(IntPtr aHandle, UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseIncludeTemplateMember(IntPtr aHandle, UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseRemoveIncludedClassMember(IntPtr aHandle, UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseRemoveIncludedTemplateMember(IntPtr aHandle, UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            /// <summary>
            /// Takes only the handle, unlike the include calls above, which name one member each.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseIncludeAllMembers(IntPtr aHandle);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseExcludeClassMember(IntPtr aHandle, UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseExcludeTemplateMember(IntPtr aHandle, UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseRemoveExcludedClassMember(IntPtr aHandle, UInt16 aClassId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseRemoveExcludedTemplateMember(IntPtr aHandle, UInt16 aTemplateId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Access.Interop.Utf8Marshaler")] string aName);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void ArtMemberTraverseClearExcludes(IntPtr aHandle);
            /// <summary>
            /// Both references go by ref, so each reaches native code as a pointer valid only for
            /// the call. ArtIsChildOf takes the same pair with the order reversed.
            /// </summary>
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsParentOf(ref Native.Reference aParent, ref Native.Reference aChild);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsChildOf(ref Native.Reference aChild, ref Native.Reference aParent);
            [DllImport(InternalCapi.CapiName, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool ArtIsSiblingOf(ref Native.Reference aSibling1, ref Native.Reference aSibling2);
        }
    }
}
