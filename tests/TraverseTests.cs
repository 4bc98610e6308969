/*
 * Traverse tests over four instances of one class, joined by a reference, nested lists and
 * condition and outcome scripts. The flow traverse flattens lists into targets, asks the bound
 * evaluator about gates and effects in a fixed order, and keeps a history. The member traverse
 * picks targets from members included or excluded by name. mCalls records every callback in order
 * across the bound delegates.
 */
namespace Access.Tests;

public class TraverseTests : EngineTest
{
    private readonly List<string> mCalls = new List<string>();
    /// <summary>
    /// Every script is recorded, and only "locked" is rejected.
    /// </summary>
    private bool Accept(uint aObjectId, string aScript) { mCalls.Add(aObjectId + ":" + aScript); return aScript != "locked"; }

    // Instance 1: Next 2, Links list 10 = [3, list 11 = [4]], Gate "locked"; 2: Gate "locked"; 3: Effect "score".
    public TraverseTests()
    {
        // Each member is a 4-byte id, so Next, Links, Gate and Effect sit at offsets 0, 4, 8 and
        // 12.
        Class(1, 0, ("Next", MemberType.Reference, 1), ("Links", MemberType.List, 1), ("Gate", MemberType.Condition, 1), ("Effect", MemberType.Outcome, 1));
        Capi.ArtCreateText(100, "locked");
        Capi.ArtCreateText(101, "score");
        for (uint i = 1; i <= 4; i++) Capi.ArtCreateNewInstance(i, 1, 0);
        Capi.ArtStoreInstanceClassData(1, Ids(2, 10, 100), 12);
        Capi.ArtStoreInstanceClassData(2, Ids(0, 0, 100), 12);
        Capi.ArtStoreInstanceClassData(3, Ids(0, 0, 0, 101), 16);
        Capi.ArtCreateListInstance(10, Ids(3, 11), 2);
        Capi.ArtCreateListInstance(11, Ids(4), 1);
    }

    private static uint[] Targets(IntPtr aTraverse)
    {
        IntPtr lBuffer = Marshal.AllocHGlobal(64);
        // The 64-byte buffer holds at most 16 ids, and the call returns how many it wrote.
        return ReadIds(lBuffer, Capi.ArtTraverseGetTargets(aTraverse, lBuffer, 16));
    }

    [Fact]
    public void FlowTraverse()
    {
        var lStart = Ref(1);
        IntPtr lFlow = Capi.ArtCreateFlowTraverse(ref lStart, 4);
        Capi.ArtFlowTraverseBindOnConnectionPart(lFlow, (i, p) => mCalls.Add("part " + i));
        Capi.ArtFlowTraverseBindOnVisit(lFlow, (i, p) => mCalls.Add("visit " + i));
        Capi.ArtFlowTraverseBindConditionEvaluator(lFlow, Accept);
        Capi.ArtFlowTraverseBindOutcomeEvaluator(lFlow, Accept);
        Capi.ArtTraverseUpdate(lFlow);
        // List 10 and its nested list 11 are flattened to 3 and 4. Next 2 is dropped because its
        // gate is "locked".
        Assert.Equal(new uint[] { 3, 4 }, Targets(lFlow));
        // Index 2 is past the two targets, so the step fails and the position does not move.
        Assert.False(Capi.ArtTraverseNextIdx(lFlow, 2));
        Assert.True(Capi.ArtTraverseNextIdx(lFlow, 0));
        // Connection parts come first, then each candidate's gate. Stepping to 3 fires the visit
        // and then the outcome evaluator on 3's "score".
        Assert.Equal(new[] { "part 10", "part 11", "2:locked", "3:", "4:", "visit 3", "3:score" }, mCalls);
        var lResolve = new Native.ResolverConfig { mMaxDepth = 1 };
        Capi.ArtFlowTraverseSetResolveConfig(lFlow, ref lResolve);
        Capi.ArtTraverseGoTo(lFlow, ref lStart);
        Capi.ArtTraverseUpdateWithFlags(lFlow, 1);
        // A depth of 1 stops resolution at list 11, which becomes a target itself. With flag 1,
        // instance 2 is also kept.
        Assert.Equal(new uint[] { 2, 3, 11 }, Targets(lFlow));
        Capi.ArtTraverseRecede(lFlow, 1);
        Capi.ArtTraverseGetCurrentAsOut(lFlow, ref lStart);
        // Receding one step from the GoTo returns to 3, leaving one history entry.
        Assert.Equal((3u, 1), (lStart.mObjectId, Capi.ArtTraverseGetHistoryCount(lFlow)));
        Capi.ArtFreeTraverse(lFlow);
    }

    [Fact]
    public void MemberTraverse()
    {
        var lStart = Ref(1);
        IntPtr lMember = Capi.ArtCreateMemberTraverse(ref lStart, 4);
        Capi.ArtMemberTraverseBindConditionEvaluator(lMember, Accept);
        // Only the Next member is followed, giving 2.
        Capi.ArtMemberTraverseIncludeClassMember(lMember, 1, "Next");
        Capi.ArtTraverseUpdate(lMember);
        Assert.Equal(new uint[] { 2 }, Targets(lMember));
        Capi.ArtMemberTraverseIncludeAllMembers(lMember);
        Capi.ArtMemberTraverseExcludeClassMember(lMember, 1, "Next");
        Capi.ArtTraverseUpdate(lMember);
        // Every member but Next is followed, so the Links lists give 3 and 4.
        Assert.Equal(new uint[] { 3, 4 }, Targets(lMember));
        Capi.ArtMemberTraverseAddConditionClassMember(lMember, 1, "Gate");
        Capi.ArtTraverseUpdate(lMember);
        // Once Gate is a condition member, no target remains.
        Assert.Empty(Targets(lMember));
        Capi.ArtFreeTraverse(lMember);
    }
}
