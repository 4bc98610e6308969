/*
 * Drive the expression engine: arithmetic and comparisons, parsed nodes, validation positions,
 * built-in and bound functions, and namespaced variables with clone, push/pop and region-filtered
 * walks. Value turns each returned WeakType into a boxed managed value, so a failure (type 0)
 * shows up as null. Variables persist within a test, so later lines see what earlier ones
 * assigned.
 */
namespace Access.Tests;

public class ExpressoTests : EngineTest
{
    /// <summary>
    /// Bool is kept in mInteger as nonzero or zero. Strings are decoded from UTF-8, and type 0 or
    /// any unknown type gives null.
    /// </summary>
    private static object Value(Native.WeakType aValue) => aValue.mType switch
    {
        1 => aValue.mInteger != 0, 2 => aValue.mInteger, 3 => aValue.mFloat, 4 => Marshal.PtrToStringUTF8(aValue.mString), _ => null
    };

    private static object Run(string aExpression) => Value(Capi.ArtExpressoExecute(aExpression));
    private static Native.WeakType Int(long aValue) => new Native.WeakType { mType = 2, mInteger = aValue };

    [Fact]
    public void Expressions()
    {
        // Statements run in order and the last one's value is returned. (2 + 2) * 4 = 16, and
        // adding that to a string concatenates, giving "n=16".
        Assert.Equal("n=16", Run("a = 2; n = \"n=\" + (a + 2) * 4; n = n"));
        Assert.Equal(true, Run("\"abc\" < \"abd\" && !(1.5 < 1) || false"));
        // Division by zero yields no value rather than an exception.
        Assert.Null(Run("1 / 0"));
        Capi.ArtExpressoSetStrictTyping(true);
        Assert.Null(Run("\"a\" + 1"));
        // Strict typing is switched back off, or later lines in this test would run with it on.
        Capi.ArtExpressoSetStrictTyping(false);
        IntPtr lNode = Capi.ArtExpressoParse("b = a + 1; a = b");
        Capi.ArtExpressoExecuteParsed(lNode);
        // a is still 2 from the first expression. The first run makes b = 3 and a = 3, and the
        // second makes b = 4 and a = 4.
        Assert.Equal(4L, Value(Capi.ArtExpressoExecuteParsed(lNode)));
        // The const variant returns no value for this node that assigns.
        Assert.Null(Value(Capi.ArtExpressoExecuteParsedConst(lNode)));
        Capi.ArtExpressoFreeNode(lNode);
        IntPtr lMessage = Marshal.AllocHGlobal(64), lContext = Marshal.AllocHGlobal(64);
        Assert.False(Capi.ArtExpressoValidate("1 +\n  (2 * )", lMessage, 64, lContext, 64, out uint lNumber, out uint lLine, out uint lChar, 0));
        // Line is 1-based and char is 0-based: index 7 of "  (2 * )" is the ")" with no operand
        // before it. The context is the offending line.
        Assert.Equal((1u, 2u, 7u, "  (2 * )"), (lNumber, lLine, lChar, Marshal.PtrToStringUTF8(lContext)));
        Assert.False(Capi.ArtExpressoValidateConst("1;\nx = 1", lMessage, 64, lContext, 64, out lNumber, out lLine, out lChar, 0));
        Assert.Equal((2u, 2u, 0u), (lNumber, lLine, lChar));
        IntPtr lCulprits = Capi.ArtExpressoFindCulprits("a + foo(bar, a, bar)", out uint lCount);
        // The result is an array of 8-byte pointers to UTF-8 names. Unknown names appear once each
        // in first-seen order, and the variable a is not among them.
        Assert.Equal(new[] { "foo", "bar" }, Enumerable.Range(0, (int)lCount).Select(i => Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(lCulprits, 8 * i))));
        Capi.ArtExpressoFreeCulprits(lCulprits);
    }

    [Fact]
    public void Functions()
    {
        Capi.ArtExpressoBindStringFunctions();
        // Only the string functions are bound so far, so abs is unknown.
        Assert.Null(Run("abs(1)"));
        Capi.ArtExpressoBindMathFunctions();
        Capi.ArtExpressoBindStandardFunctions();
        // lower("ABC") has length 3 and str gives "3", so the result is "ABC" + "3".
        Assert.Equal("ABC3", Run("upper(\"abc\") + str(len(lower(\"ABC\")))"));
        Assert.Equal((0, "len takes a string"), (Capi.ArtExpressoExecute("len(5)").mType, Capi.ArtGetLastError()));
        // max(4, 1) = 4, and sqrt(4) = 2.0 as a float.
        Assert.Equal(2.0, Run("sqrt(max(abs(-4), min(1, 2)))"));
        // Arguments are consecutive 32-byte WeakType values, so offset 8 is the first argument's
        // mInteger: 21 doubles to 42.
        Capi.ArtExpressoBind((n, a, c) => Int(2 * Marshal.ReadInt64(a, 8)), "twice");
        Assert.Equal(42L, Run("twice(21)"));
        Assert.True(Capi.ArtExpressoUnbind("twice"));
        Assert.Null(Run("twice(1)"));
        // The handler receives the unknown name and the argument count: "anything" has 8 letters,
        // so 8 × 10 + 2 = 82.
        Capi.ArtExpressoBindUnknownFunctionHandler((n, a, c) => Int(n.Length * 10 + c));
        Assert.Equal(82L, Run("anything(1, 2)"));
    }

    [Fact]
    public void VariablesInNamespaces()
    {
        Capi.ArtExpressoCreateNamespace("game");
        // A parent namespace is created before its child.
        Capi.ArtExpressoCreateNamespace("game.level");
        var lValue = Int(5);
        Capi.ArtExpressoSetVar("game.level.hp", ref lValue);
        Run("game.level.hp = game.level.hp * 2");
        Assert.Equal(10L, Value(Capi.ArtExpressoGetVar("game.level.hp")));
        // Setting by hash writes "hp" in game.level back to 5, the value still held in lValue.
        Capi.ArtExpressoSetHashedVar("game.level", Capi.ArtCalculateTextId("hp"), ref lValue);
        // With auto-create off, setting a variable that does not exist creates nothing.
        Capi.ArtExpressoSetAutoCreate(false);
        Capi.ArtExpressoSetVar("game.mp", ref lValue);
        Assert.False(Capi.ArtExpressoVarExists("game.mp"));
        Capi.ArtExpressoCloneNamespace("game", "copy");
        Capi.ArtExpressoPushScriptState();
        Run("game.level.hp = 0");
        // Popping restores the state pushed before the run, so game.level.hp is 5 again
        // afterwards.
        Capi.ArtExpressoPopScriptState();
        Assert.Equal(5L, Value(Capi.ArtExpressoGetVar("copy.level.hp")));
        Assert.True(Capi.ArtExpressoReleaseNamespace("copy"));
        Assert.Equal(5L, Value(Capi.ArtExpressoGetVar("game.level.hp")));
    }

    [Fact]
    public void NamespaceWalks()
    {
        Class(1, 0, ("A", MemberType.Int32, 1));
        Capi.ArtBeginRegionWithId(2);
        Capi.ArtCreateEmptyPrototype(10, 1, 0);
        Capi.ArtCreateNewInstance(11, 1, 0);
        Capi.ArtEndRegion();
        Capi.ArtCreateEmptyPrototype(12, 1, 0);
        // Namespaces created for prototypes and instances are named by their ids.
        Capi.ArtExpressoCreatePrototypeNamespace(10);
        Capi.ArtExpressoCreatePrototypeNamespace(12);
        Capi.ArtExpressoCreateInstanceNamespace(11);
        Capi.ArtExpressoCreateNamespace("a");
        Capi.ArtExpressoCreateNamespace("a.b");
        Run("a.x = 1");
        var lSeen = new List<string>();
        Capi.ArtForEachNamespace((n, p) => lSeen.Add(n));
        // The walk also lists nested namespaces by their short names. Its order is not fixed, so
        // the test sorts it.
        Assert.Equal(new[] { "10", "11", "12", "a", "b" }, lSeen.Order());
        IntPtr lA = Capi.ArtExpressoGetNamespace("a");
        Capi.ArtForEachNamespaceInNamespace(lA, (n, p) => lSeen.Add(n));
        Capi.ArtForEachVariableInNamespace(lA, (n, v) => lSeen.Add(n + "=" + Value(v)));
        Capi.ArtForEachPrototypeNamespace((n, p) => lSeen.Add(n), 2);
        Capi.ArtForEachInstanceNamespace((n, p) => lSeen.Add(n), 2);
        // Within "a" the walks find b and x = 1. Region 2 limits the prototype walk to 10
        // (prototype 12 is outside) and the instance walk to 11.
        Assert.Equal(new[] { "b", "x=1", "10", "11" }, lSeen.Skip(5));
    }
}
