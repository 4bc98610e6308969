/* Stand-in for the native engine (see stub.h): flow and member traverses. */
#include "stub.h"

typedef bool (*ScriptFn)(uint32_t aObjectId, const char* aScript);
enum { LInclude, LExclude, LCondition, LOutcome };
typedef struct { uint16_t mTypeId; uint8_t mKind; char* mName; } Key;
typedef struct { Key* mKeys; uint32_t mCount; } Keys;
typedef struct
{
    bool mMember, mUseActive, mIncludeAll;
    uint8_t mRepo, mUpdateFlags, mNextFlags, mPhase;
    uint32_t mCurrent;
    ResolverConfig mConfig;
    uint32_t* mHistory;
    uint16_t mHistoryCount, mHistorySize;
    Refs mConnections, mTargets;
    ObjectFn mOnPart, mOnVisit;
    ScriptFn mCondition, mOutcome;
    Keys mKeys[4];
} Traverse;

ResolverConfig ArtTraverseGetDefaultResolverConfig(void) { return (ResolverConfig){ 4 }; }

void ArtTraverseSetHistorySize(Traverse* aHandle, uint16_t aHistorySize)
{
    if (aHandle->mHistoryCount > aHistorySize)
    {
        memmove(aHandle->mHistory, aHandle->mHistory + aHandle->mHistoryCount - aHistorySize, aHistorySize * 4);
        aHandle->mHistoryCount = aHistorySize;
    }
    aHandle->mHistory = realloc(aHandle->mHistory, (aHandle->mHistorySize = aHistorySize) * 4 + 4);
}

static Traverse* CreateTraverse(const Reference* aStartingPoint, uint16_t aHistorySize, bool aMember)
{
    if (!RepoOrFail()) return NULL;
    Traverse* t = Alloc(sizeof(Traverse));
    *t = (Traverse){ .mMember = aMember, .mRepo = ArtGetActiveRepositoryId(), .mCurrent = aStartingPoint->mObjectId, .mConfig = { 4 } };
    ArtTraverseSetHistorySize(t, aHistorySize);
    return t;
}

Traverse* ArtCreateFlowTraverse(const Reference* aStartingPoint, uint16_t aHistorySize) { return CreateTraverse(aStartingPoint, aHistorySize, false); }
Traverse* ArtCreateMemberTraverse(const Reference* aStartingPoint, uint16_t aHistorySize) { return CreateTraverse(aStartingPoint, aHistorySize, true); }

static void ClearKeys(Traverse* aHandle, int aList)
{
    for (uint32_t i = 0; i < aHandle->mKeys[aList].mCount; i++) free(aHandle->mKeys[aList].mKeys[i].mName);
    aHandle->mKeys[aList].mCount = 0;
}

void ArtFreeTraverse(Traverse* aHandle)
{
    if (!aHandle) return;
    for (int l = 0; l < 4; l++) { ClearKeys(aHandle, l); free(aHandle->mKeys[l].mKeys); }
    free(aHandle->mHistory);
    free(aHandle->mConnections.mItems);
    free(aHandle->mTargets.mItems);
    free(aHandle);
}

static Repo* TraverseRepo(Traverse* aHandle)
{
    Repo* lRepo = aHandle->mUseActive ? ActiveRepo() : GetRepo(aHandle->mRepo);
    if (!lRepo) FAIL(NULL, "the traverse's repository is gone");
    return lRepo;
}

static Key* FindKey(Keys* aKeys, int aKind, uint16_t aTypeId, const char* aName)
{
    for (uint32_t i = 0; i < aKeys->mCount; i++)
        if (aKeys->mKeys[i].mKind == aKind && aKeys->mKeys[i].mTypeId == aTypeId && !strcmp(aKeys->mKeys[i].mName, aName)) return &aKeys->mKeys[i];
    return NULL;
}

static void AddKey(Traverse* aHandle, int aList, int aKind, uint16_t aTypeId, const char* aName)
{
    Keys* k = &aHandle->mKeys[aList];
    if (FindKey(k, aKind, aTypeId, aName)) return;
    k->mKeys = realloc(k->mKeys, (k->mCount + 1) * sizeof(Key));
    k->mKeys[k->mCount++] = (Key){ aTypeId, aKind, CopyText(aName) };
}

static void RemoveKey(Traverse* aHandle, int aList, int aKind, uint16_t aTypeId, const char* aName)
{
    Keys* k = &aHandle->mKeys[aList];
    Key* lKey = FindKey(k, aKind, aTypeId, aName);
    if (!lKey) return;
    free(lKey->mName);
    *lKey = k->mKeys[--k->mCount];
}

static bool Listed(Traverse* aHandle, int aList, Object* aObject, int aKind, const char* aName)
{
    return FindKey(&aHandle->mKeys[aList], aKind, aKind ? aObject->mTemplateId : aObject->mClassId, aName) != NULL;
}

/* Calls aVisit with each 4-byte member value of aObject, class members first; false if any call was. */
typedef bool (*ValueFn)(Traverse* aHandle, Repo* aRepo, Object* aObject, int aKind, Member* aMember, uint32_t aValue);
static bool ForEachValue(Traverse* aHandle, Repo* aRepo, Object* aObject, ValueFn aVisit)
{
    bool lAll = true;
    for (int k = 0, lBase = 0; k < 2 && aObject && aObject->mKind < KListPrototype; k++)
    {
        Type* lType = FindType(aRepo, k, k ? aObject->mTemplateId : aObject->mClassId);
        for (uint32_t m = 0; lType && m < lType->mMemberCount; m++)
        {
            MemberInfo* lInfo = &lType->mMembers[m].mInfo;
            for (uint32_t e = 0; lInfo->mType != MBool && e < lInfo->mArraySize; e++)
                lAll &= aVisit(aHandle, aRepo, aObject, k, &lType->mMembers[m], ReadU32(aObject->mData + lBase + lInfo->mOffset + e * 4));
        }
        lBase = lType ? lType->mSizeByte : 0;
    }
    return lAll;
}

static bool Connect(Traverse* aHandle, Repo* aRepo, Object* aObject, int aKind, Member* aMember, uint32_t aValue)
{
    uint32_t lType = aMember->mInfo.mType;
    const char* lName = aMember->mInfo.mName;
    if ((lType != MReference && lType != MList) || !aValue) return true;
    if (aHandle->mMember && (!(aHandle->mIncludeAll || Listed(aHandle, LInclude, aObject, aKind, lName)) || Listed(aHandle, LExclude, aObject, aKind, lName))) return true;
    if (lType == MReference) RefsAdd(&aHandle->mConnections, aValue);
    else Resolve(aRepo, aValue, aHandle->mConfig.mMaxDepth, &aHandle->mConnections, aHandle->mOnPart);
    return true;
}

/* Runs the evaluator of the current phase on a script member: by type for a flow traverse, by name for a member traverse. */
static bool Script(Traverse* aHandle, Repo* aRepo, Object* aObject, int aKind, Member* aMember, uint32_t aValue)
{
    bool lCondition = aHandle->mPhase == LCondition;
    if (aHandle->mMember ? !Listed(aHandle, aHandle->mPhase, aObject, aKind, aMember->mInfo.mName) : aMember->mInfo.mType != (lCondition ? MCondition : MOutcome)) return true;
    Blob* lText = TableGet(&aRepo->mBlobs[0], aValue);
    return (lCondition ? aHandle->mCondition : aHandle->mOutcome)(aObject->mId, lText ? (char*)lText->mData : "");
}

void ArtTraverseUpdateWithFlags(Traverse* aHandle, uint8_t aUpdateFlags)
{
    Repo* lRepo = TraverseRepo(aHandle);
    aHandle->mUpdateFlags = aUpdateFlags;
    aHandle->mConnections.mCount = aHandle->mTargets.mCount = 0;
    Object* lObject = FindObject(lRepo, aHandle->mCurrent);
    if (lObject && lObject->mKind >= KListPrototype && !aHandle->mMember) Resolve(lRepo, lObject->mId, aHandle->mConfig.mMaxDepth, &aHandle->mConnections, aHandle->mOnPart);
    else ForEachValue(aHandle, lRepo, lObject, Connect);
    bool lCheck = aHandle->mCondition && !(aUpdateFlags & 1);
    aHandle->mPhase = LCondition;
    if (lCheck && aHandle->mMember && !ForEachValue(aHandle, lRepo, lObject, Script)) return;
    for (uint32_t i = 0; i < aHandle->mConnections.mCount; i++)
    {
        uint32_t lId = aHandle->mConnections.mItems[i].mObjectId;
        if (!lCheck || aHandle->mMember || ForEachValue(aHandle, lRepo, FindObject(lRepo, lId), Script)) RefsAdd(&aHandle->mTargets, lId);
    }
}

void ArtTraverseUpdate(Traverse* aHandle) { ArtTraverseUpdateWithFlags(aHandle, 0); }

/* The old current goes to the history, the oldest entry out when it is full. */
static void Move(Traverse* aHandle, uint32_t aObjectId)
{
    if (aHandle->mHistorySize && aHandle->mHistoryCount == aHandle->mHistorySize)
        memmove(aHandle->mHistory, aHandle->mHistory + 1, --aHandle->mHistoryCount * 4);
    if (aHandle->mHistorySize) aHandle->mHistory[aHandle->mHistoryCount++] = aHandle->mCurrent;
    aHandle->mCurrent = aObjectId;
    aHandle->mConnections.mCount = aHandle->mTargets.mCount = 0;
}

bool ArtTraverseNextIdxWithFlags(Traverse* aHandle, uint32_t aNextIdx, uint8_t aNextFlags)
{
    if (aNextIdx >= aHandle->mTargets.mCount) FAIL(false, "no target %u of %u", aNextIdx, aHandle->mTargets.mCount);
    Repo* lRepo = TraverseRepo(aHandle);
    Move(aHandle, aHandle->mTargets.mItems[aNextIdx].mObjectId);
    aHandle->mNextFlags = aNextFlags;
    Object* lObject = FindObject(lRepo, aHandle->mCurrent);
    if (aHandle->mOnVisit && lObject) aHandle->mOnVisit(lObject->mId, lObject->mKind >= KListPrototype ? (void*)lObject : lObject->mData);
    aHandle->mPhase = LOutcome;
    if (aHandle->mOutcome && !(aNextFlags & 1)) ForEachValue(aHandle, lRepo, lObject, Script);
    return true;
}

bool ArtTraverseNextIdx(Traverse* aHandle, uint32_t aNextIdx) { return ArtTraverseNextIdxWithFlags(aHandle, aNextIdx, 0); }

bool ArtTraverseNextWithFlags(Traverse* aHandle, const Reference* aNext, uint8_t aNextFlags)
{
    for (uint32_t i = 0; i < aHandle->mTargets.mCount; i++)
        if (aHandle->mTargets.mItems[i].mObjectId == aNext->mObjectId) return ArtTraverseNextIdxWithFlags(aHandle, i, aNextFlags);
    FAIL(false, "object %u is not a target", aNext->mObjectId);
}

bool ArtTraverseNext(Traverse* aHandle, const Reference* aNext) { return ArtTraverseNextWithFlags(aHandle, aNext, 0); }
void ArtTraverseGoTo(Traverse* aHandle, const Reference* aTarget) { Move(aHandle, aTarget->mObjectId); }

void ArtTraverseRecede(Traverse* aHandle, uint16_t aSteps)
{
    for (; aSteps && aHandle->mHistoryCount; aSteps--) aHandle->mCurrent = aHandle->mHistory[--aHandle->mHistoryCount];
    aHandle->mConnections.mCount = aHandle->mTargets.mCount = 0;
}

static uint32_t CopyOut(const void* aItems, uint32_t aCount, Reference* aBuffer, uint32_t aBufferSize)
{
    uint32_t lCount = aCount < aBufferSize ? aCount : aBufferSize;
    if (lCount) memcpy(aBuffer, aItems, lCount * sizeof(Reference));
    return lCount;
}

uint16_t ArtTraverseGetHistoryCount(Traverse* aHandle) { return aHandle->mHistoryCount; }
void ArtTraverseClearHistory(Traverse* aHandle) { aHandle->mHistoryCount = 0; }
uint32_t ArtTraverseGetHistory(Traverse* aHandle, Reference* aBuffer, uint32_t aBufferSize) { return CopyOut(aHandle->mHistory, aHandle->mHistoryCount, aBuffer, aBufferSize); }
uint32_t ArtTraverseGetTargetCount(Traverse* aHandle) { return aHandle->mTargets.mCount; }
uint32_t ArtTraverseGetTargets(Traverse* aHandle, Reference* aBuffer, uint32_t aBufferSize) { return CopyOut(aHandle->mTargets.mItems, aHandle->mTargets.mCount, aBuffer, aBufferSize); }

uint32_t ArtTraverseGetUniqueTargets(Traverse* aHandle, Reference* aBuffer, uint32_t aBufferSize)
{
    uint32_t lCount = 0;
    for (uint32_t i = 0; i < aHandle->mTargets.mCount && lCount < aBufferSize; i++)
    {
        uint32_t lId = aHandle->mTargets.mItems[i].mObjectId, j = 0;
        while (j < lCount && aBuffer[j].mObjectId != lId) j++;
        if (j == lCount) aBuffer[lCount++].mObjectId = lId;
    }
    return lCount;
}

uint8_t ArtTraverseGetLastUpdateFlags(Traverse* aHandle) { return aHandle->mUpdateFlags; }
uint8_t ArtTraverseGetLastNextFlags(Traverse* aHandle) { return aHandle->mNextFlags; }
void ArtTraverseGetCurrentAsOut(Traverse* aHandle, Reference* aCurrentReference) { aCurrentReference->mObjectId = aHandle->mCurrent; }

void ArtFlowTraverseBindOnConnectionPart(Traverse* aHandle, ObjectFn aDelegate) { aHandle->mOnPart = aDelegate; }
void ArtFlowTraverseBindOnVisit(Traverse* aHandle, ObjectFn aDelegate) { aHandle->mOnVisit = aDelegate; }
/* The evaluators and resolve config, alike for Flow and Member traverses. */
#define KIND_CALLS(aKind) \
    void Art##aKind##TraverseBindConditionEvaluator(Traverse* aHandle, ScriptFn aDelegate) { aHandle->mCondition = aDelegate; } \
    void Art##aKind##TraverseBindOutcomeEvaluator(Traverse* aHandle, ScriptFn aDelegate) { aHandle->mOutcome = aDelegate; } \
    void Art##aKind##TraverseSetResolveConfig(Traverse* aHandle, const ResolverConfig* aConfig) { aHandle->mConfig = *aConfig; }
KIND_CALLS(Flow)
KIND_CALLS(Member)
Reference* ArtFlowTraverseGetConnections(Traverse* aHandle, uint32_t* aOutCount) { *aOutCount = aHandle->mConnections.mCount; return aHandle->mConnections.mItems; }

void ArtMemberTraverseUseActiveRepository(Traverse* aHandle) { aHandle->mUseActive = true; }
/* Each <Verb>ClassMember / <Verb>TemplateMember pair adds a key to or removes one from one list. */
#define MEMBER_CALLS(aVerb, aFunction, aList) \
    void ArtMemberTraverse##aVerb##ClassMember(Traverse* aHandle, uint16_t aClassId, const char* aName) { aFunction(aHandle, aList, 0, aClassId, aName); } \
    void ArtMemberTraverse##aVerb##TemplateMember(Traverse* aHandle, uint16_t aTemplateId, const char* aName) { aFunction(aHandle, aList, 1, aTemplateId, aName); }
MEMBER_CALLS(AddCondition, AddKey, LCondition)
MEMBER_CALLS(RemoveCondition, RemoveKey, LCondition)
MEMBER_CALLS(AddOutcome, AddKey, LOutcome)
MEMBER_CALLS(RemoveOutcome, RemoveKey, LOutcome)
MEMBER_CALLS(Include, AddKey, LInclude)
MEMBER_CALLS(RemoveIncluded, RemoveKey, LInclude)
MEMBER_CALLS(Exclude, AddKey, LExclude)
MEMBER_CALLS(RemoveExcluded, RemoveKey, LExclude)
void ArtMemberTraverseClearConditions(Traverse* aHandle) { ClearKeys(aHandle, LCondition); }
void ArtMemberTraverseClearOutcomes(Traverse* aHandle) { ClearKeys(aHandle, LOutcome); }
void ArtMemberTraverseIncludeAllMembers(Traverse* aHandle) { aHandle->mIncludeAll = true; }
void ArtMemberTraverseClearExcludes(Traverse* aHandle) { ClearKeys(aHandle, LExclude); }
