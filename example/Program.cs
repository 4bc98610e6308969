// A short tour of the library on the stand-in engine: dotnet run --project example -- <name> <number>
using System.Runtime.InteropServices;
using Access;

// Without arguments the name is "Door" and the number is 21; a second argument that is not an
// integer makes long.Parse throw before the engine starts.
string lName = args.Length > 0 ? args[0] : "Door";
long lNumber = args.Length > 1 ? long.Parse(args[1]) : 21;
Console.WriteLine($"initialize: {Capi.ArtInitialize(1)}");
// The second argument is the id of the new repository, which ArtSwitchRepository then makes
// active.
Capi.ArtCreateRepository(0, 0);
Console.WriteLine($"repository 0 active: {Capi.ArtSwitchRepository(0)}");
// Class 1 has no base (0) and two members: the text member Name at bytes 0 to 3 and the reference
// member Next at bytes 4 to 7.
Capi.ArtBeginClassType(0);
Capi.ArtAddClassMember("Name", MemberType.Text, 1);
Capi.ArtAddClassMember("Next", MemberType.Reference, 1);
Capi.ArtEndClassType("Thing", 1);

// Prototype 1, named by the first argument, leads to its instance 2.
Capi.ArtCreateText(7, lName);
IntPtr lData = Marshal.AllocHGlobal(8);
// Shift binds tighter than OR, so the low four bytes hold 7 (the id of the name text) and the high
// four hold 2 (the Next reference). On a little-endian machine these match the class layout: Name
// = text 7, Next = object 2.
Marshal.WriteInt64(lData, 7 | 2L << 32);
Capi.ArtCreateEmptyPrototype(1, 1, 0);
Capi.ArtStorePrototypeClassData(1, lData, 8);
Capi.ArtCreateInstanceFromPrototype(2, 1);
Capi.ArtGetPrototypeByName(1, lName, out uint lId);
Console.WriteLine($"'{Capi.ArtGetText(7)}' is prototype {lId}");

IntPtr lQuery = Capi.ArtCreateQuery();
// The same buffer is reused as the filter argument, and its first four bytes now hold class id 1.
Marshal.WriteInt32(lData, 1);
Capi.ArtQueryAddFilter(lQuery, FilterType.ClassId, Compare.Equal, lData, 1);
Capi.ArtQueryExecute(lQuery);
Capi.ArtQueryGetResults(lQuery, out uint lCount);
Console.WriteLine($"objects of class 1: {lCount}");

// mType 2 marks an integer, so only mInteger is read.
var lValue = new Native.WeakType { mType = 2, mInteger = lNumber };
Capi.ArtExpressoSetVar("number", ref lValue);
Console.WriteLine($"number * 2 = {Capi.ArtExpressoExecute("number * 2").mInteger}");

// The traverse writes its current position back into this struct through
// ArtTraverseGetCurrentAsOut.
var lCurrent = new Native.Reference { mObjectId = 1 };
IntPtr lTraverse = Capi.ArtCreateFlowTraverse(ref lCurrent, 4);
Capi.ArtTraverseUpdate(lTraverse);
Console.WriteLine($"traverse from 1, step to its target: {Capi.ArtTraverseNextIdx(lTraverse, 0)}");
Capi.ArtTraverseGetCurrentAsOut(lTraverse, ref lCurrent);
Console.WriteLine($"now at {lCurrent.mObjectId}; shutdown: {Capi.ArtShutdown()}");
