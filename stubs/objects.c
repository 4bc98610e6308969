/* Stand-in for the native engine (see stub.h): prototypes, instances and lists, with hierarchy and walks. */
#include "stub.h"

static const char* gObjectKinds[] = { "prototype", "instance", "list prototype", "list instance" };

Object* FindObject(Repo* aRepo, uint32_t aId) { return aRepo ? TableGet(&aRepo->mObjects, aId) : NULL; }

void FreeObject(Object* aObject)
{
    if (!aObject) return;
    free(aObject->mReferences);
    free(aObject->mData);
    free(aObject);
}

uint32_t ClassSize(Repo* aRepo, Object* aObject) { Type* t = FindType(aRepo, 0, aObject->mClassId); return t ? t->mSizeByte : 0; }
uint32_t TemplateSize(Repo* aRepo, Object* aObject) { Type* t = FindType(aRepo, 1, aObject->mTemplateId); return t ? t->mSizeByte : 0; }

/* A list's pointer is the object; a prototype's or instance's is its data. */
static void* Pointer(Object* aObject) { return !aObject ? NULL : aObject->mKind >= KListPrototype ? (void*)aObject : aObject->mData; }

Object* NewObject(Repo* aRepo, uint32_t aId, uint8_t aKind, uint16_t aClassId, uint16_t aTemplateId)
{
    if (!aRepo) return NULL;
    if (aKind < KListPrototype && !FindType(aRepo, 0, aClassId)) FAIL(NULL, "no class type %u", aClassId);
    if (aTemplateId && !FindType(aRepo, 1, aTemplateId)) FAIL(NULL, "no template type %u", aTemplateId);
    if (FindObject(aRepo, aId)) FAIL(NULL, "object id %u is used", aId);
    Object* lObject = Alloc(sizeof(Object));
    *lObject = (Object){ .mId = aId, .mRegion = aRepo->mOpenRegion, .mClassId = aClassId, .mTemplateId = aTemplateId, .mKind = aKind };
    if (aKind < KListPrototype) lObject->mData = Alloc(ClassSize(aRepo, lObject) + TemplateSize(aRepo, lObject));
    TablePut(&aRepo->mObjects, aId, lObject);
    return lObject;
}

static Object* ObjectOfKind(uint32_t aId, uint8_t aKind)
{
    Repo* lRepo = RepoOrFail();
    Object* lObject = FindObject(lRepo, aId);
    if (lRepo && (!lObject || lObject->mKind != aKind)) FAIL(NULL, "no %s %u", gObjectKinds[aKind], aId);
    return lObject;
}

static bool IsKind(uint32_t aId, uint8_t aKind) { Object* o = FindObject(ActiveRepo(), aId); return o && o->mKind == aKind; }

static void StoreData(uint32_t aObjectId, uint8_t aKind, bool aTemplate, const void* aData, uint32_t aDataSize)
{
    Object* lObject = ObjectOfKind(aObjectId, aKind);
    if (!lObject) return;
    Repo* lRepo = ActiveRepo();
    uint32_t lClassSize = ClassSize(lRepo, lObject), lSize = aTemplate ? TemplateSize(lRepo, lObject) : lClassSize;
    if (aDataSize > lSize) FAIL(, "%u bytes are more than the type's %u", aDataSize, lSize);
    memcpy(lObject->mData + (aTemplate ? lClassSize : 0), aData, aDataSize);
}

/* An object's name is the text whose id its member "Name" holds. */
static void* ByName(uint16_t aClassId, const char* aName, uint32_t* aId, int aKind)
{
    Repo* lRepo = RepoOrFail();
    Member* lMember = FindMember(FindType(lRepo, 0, aClassId), "Name");
    *aId = 0;
    for (uint32_t i = 0; lMember && i < lRepo->mObjects.mCount; i++)
    {
        Object* o = lRepo->mObjects.mSlots[i].mItem;
        if (o->mClassId != aClassId || o->mKind > KInstance || (aKind >= 0 && o->mKind != aKind)) continue;
        Blob* lText = TableGet(&lRepo->mBlobs[0], ReadU32(o->mData + lMember->mInfo.mOffset));
        if (lText && !strcmp((char*)lText->mData, aName)) { *aId = o->mId; return o->mData; }
    }
    if (lRepo) FAIL(NULL, "no object of class %u named %s", aClassId, aName);
    return NULL;
}

uint32_t ReadU32(const uint8_t* aData) { uint32_t v; memcpy(&v, aData, 4); return v; }

/* The prototype and instance entry points that differ only by kind. */
#define OBJECT_CALLS(aKindName, aKind) \
    void ArtStore##aKindName##ClassData(uint32_t aObjectId, const void* aData, uint32_t aDataSize) { StoreData(aObjectId, aKind, false, aData, aDataSize); } \
    void ArtStore##aKindName##TemplateData(uint32_t aObjectId, const void* aData, uint32_t aDataSize) { StoreData(aObjectId, aKind, true, aData, aDataSize); } \
    bool ArtIs##aKindName##Registered(uint32_t a##aKindName##Id) { return IsKind(a##aKindName##Id, aKind); } \
    void* ArtGet##aKindName(uint32_t aObjectId) { return Pointer(ObjectOfKind(aObjectId, aKind)); } \
    void* ArtGet##aKindName##ByName(uint16_t aClassId, const char* aName, uint32_t* aId) { return ByName(aClassId, aName, aId, aKind); }
OBJECT_CALLS(Prototype, KPrototype)
OBJECT_CALLS(Instance, KInstance)
void* ArtCreateEmptyPrototype(uint32_t aNewPrototypeId, uint16_t aClassId, uint16_t aTemplateId) { return Pointer(NewObject(RepoOrFail(), aNewPrototypeId, KPrototype, aClassId, aTemplateId)); }
void* ArtGetObjectByName(uint16_t aClassId, const char* aName, uint32_t* aId) { return ByName(aClassId, aName, aId, -1); }

void* ArtCreateEmptyInstance(uint32_t aNewInstanceId, uint16_t aClassId, uint16_t aTemplateId, uint32_t aPrototypeId)
{
    Object* lObject = NewObject(RepoOrFail(), aNewInstanceId, KInstance, aClassId, aTemplateId);
    if (lObject) lObject->mParent = aPrototypeId;
    return Pointer(lObject);
}

void* ArtCreateNewInstance(uint32_t aNewInstanceId, uint16_t aClassId, uint16_t aTemplateId) { return ArtCreateEmptyInstance(aNewInstanceId, aClassId, aTemplateId, 0); }

/* A copy of aFrom's types and data under a new id, as an instance. */
static Object* CopyObject(uint32_t aNewId, Object* aFrom, uint8_t aKind)
{
    Repo* lRepo = ActiveRepo();
    Object* lObject = aFrom ? NewObject(lRepo, aNewId, aKind, aFrom->mClassId, aFrom->mTemplateId) : NULL;
    if (!lObject) return NULL;
    if (aKind < KListPrototype) memcpy(lObject->mData, aFrom->mData, ClassSize(lRepo, aFrom) + TemplateSize(lRepo, aFrom));
    lObject->mParent = aFrom->mParent;
    return lObject;
}

void* ArtCreateInstanceFromPrototype(uint32_t aNewInstanceId, uint32_t aPrototypeId)
{
    Object* lObject = CopyObject(aNewInstanceId, ObjectOfKind(aPrototypeId, KPrototype), KInstance);
    if (lObject) lObject->mParent = aPrototypeId;
    return Pointer(lObject);
}

void* ArtCloneInstance(uint32_t aNewInstanceId, uint32_t aInstanceId) { return Pointer(CopyObject(aNewInstanceId, ObjectOfKind(aInstanceId, KInstance), KInstance)); }

static void Release(uint32_t aId, uint8_t aKind) { if (ObjectOfKind(aId, aKind)) FreeObject(TableRemove(&ActiveRepo()->mObjects, aId)); }
void ArtReleaseInstance(uint32_t aInstanceId) { Release(aInstanceId, KInstance); }

/* Lists */
static void Reserve(Object* aList, uint32_t aCount)
{
    if (aCount > aList->mCap) aList->mReferences = realloc(aList->mReferences, (aList->mCap = aCount * 2) * sizeof(Reference));
}

void ArtListSetReferences(Object* aList, const Reference* aReferences, uint32_t aCount)
{
    Reserve(aList, aCount);
    if (aCount) memcpy(aList->mReferences, aReferences, aCount * sizeof(Reference));
    aList->mCount = aCount;
}

static Object* NewList(uint32_t aId, uint8_t aKind, const Reference* aData, uint32_t aCount)
{
    Object* lList = NewObject(RepoOrFail(), aId, aKind, 0, 0);
    if (lList) ArtListSetReferences(lList, aData, aCount);
    return lList;
}

Object* ArtCreateListPrototype(uint32_t aListId, const Reference* aData, uint32_t aNumReferences) { return NewList(aListId, KListPrototype, aData, aNumReferences); }
bool ArtIsListPrototypeRegistered(uint32_t aListPrototypeId) { return IsKind(aListPrototypeId, KListPrototype); }
Object* ArtGetListPrototype(uint32_t aObjectId) { return ObjectOfKind(aObjectId, KListPrototype); }
Object* ArtCreateListInstance(uint32_t aListId, const Reference* aData, uint32_t aNumReferences) { return NewList(aListId, KListInstance, aData, aNumReferences); }

Object* ArtCreateListInstanceFromPrototype(uint32_t aNewListId, uint32_t aListPrototypeId)
{
    Object* lFrom = ObjectOfKind(aListPrototypeId, KListPrototype);
    Object* lList = lFrom ? NewList(aNewListId, KListInstance, lFrom->mReferences, lFrom->mCount) : NULL;
    if (lList) lList->mParent = aListPrototypeId;
    return lList;
}

Object* ArtCreateEmptyListInstance(uint32_t aNewListId, uint32_t aReserve, uint32_t aPrototypeId)
{
    Object* lList = NewList(aNewListId, KListInstance, NULL, 0);
    if (lList) { Reserve(lList, aReserve); lList->mParent = aPrototypeId; }
    return lList;
}

Object* ArtCloneListInstance(uint32_t aNewListId, uint32_t aListId)
{
    Object* lFrom = ObjectOfKind(aListId, KListInstance);
    Object* lList = CopyObject(aNewListId, lFrom, KListInstance);
    if (lList) ArtListSetReferences(lList, lFrom->mReferences, lFrom->mCount);
    return lList;
}

void ArtReleaseListInstance(uint32_t aListPrototypeId) { Release(aListPrototypeId, KListInstance); }
bool ArtIsListInstanceRegistered(uint32_t aListPrototypeId) { return IsKind(aListPrototypeId, KListInstance); }
Object* ArtGetListInstance(uint32_t aObjectId) { return ObjectOfKind(aObjectId, KListInstance); }
void ArtListClear(Object* aList) { aList->mCount = 0; }

void ArtListInsert(Object* aList, const Reference* aReference, uint32_t aIndex)
{
    if (aIndex > aList->mCount) FAIL(, "index %u is past the list's %u", aIndex, aList->mCount);
    Reserve(aList, aList->mCount + 1);
    memmove(aList->mReferences + aIndex + 1, aList->mReferences + aIndex, (aList->mCount++ - aIndex) * sizeof(Reference));
    aList->mReferences[aIndex] = *aReference;
}

void ArtListAddReference(Object* aList, const Reference* aReference) { ArtListInsert(aList, aReference, aList->mCount); }

/* Without aKeepOrder the last element moves into the hole. */
static void Remove(Object* aList, uint32_t aIndex, bool aKeepOrder)
{
    if (aIndex >= aList->mCount) FAIL(, "index %u is past the list's %u", aIndex, aList->mCount);
    if (aKeepOrder) memmove(aList->mReferences + aIndex, aList->mReferences + aIndex + 1, (--aList->mCount - aIndex) * sizeof(Reference));
    else aList->mReferences[aIndex] = aList->mReferences[--aList->mCount];
}

void ArtListRemove(Object* aList, uint32_t aIndex) { Remove(aList, aIndex, false); }
void ArtListRemoveKeepOrder(Object* aList, uint32_t aIndex) { Remove(aList, aIndex, true); }

void RefsAdd(Refs* aRefs, uint32_t aId)
{
    if (aRefs->mCount == aRefs->mCap) aRefs->mItems = realloc(aRefs->mItems, (aRefs->mCap = aRefs->mCap * 2 + 8) * sizeof(Reference));
    aRefs->mItems[aRefs->mCount++].mObjectId = aId;
}

/* An object stays as it is; a list gives its elements, resolved up to aDepth levels. */
void Resolve(Repo* aRepo, uint32_t aId, uint32_t aDepth, Refs* aOut, ObjectFn aOnList)
{
    Object* lObject = FindObject(aRepo, aId);
    if (!lObject || lObject->mKind < KListPrototype || !aDepth) { RefsAdd(aOut, aId); return; }
    if (aOnList) aOnList(aId, lObject);
    for (uint32_t i = 0; i < lObject->mCount; i++) Resolve(aRepo, lObject->mReferences[i].mObjectId, aDepth - 1, aOut, aOnList);
}

Reference* ArtResolveIndirections(const ListReference* aConnection, uint32_t* aCount)
{
    Repo* lRepo = RepoOrFail();
    Object* lList = FindObject(lRepo, aConnection->mListId);
    Refs lOut = { 0 };
    *aCount = 0;
    if (lRepo && (!lList || lList->mKind < KListPrototype || aConnection->mIndex >= lList->mCount)) FAIL(NULL, "no element %u in list %u", aConnection->mIndex, aConnection->mListId);
    if (!lRepo) return NULL;
    Resolve(lRepo, lList->mReferences[aConnection->mIndex].mObjectId, 64, &lOut, NULL);
    *aCount = lOut.mCount;
    return lOut.mItems;
}

void ArtFreeResolvedConnection(Reference* aResolved) { free(aResolved); }

/* Hierarchy: an instance's parent is its prototype, a list instance's its list prototype. */
static uint32_t ParentOf(const Reference* aReference) { Object* o = FindObject(ActiveRepo(), aReference->mObjectId); return o ? o->mParent : 0; }
bool ArtIsParentOf(const Reference* aParent, const Reference* aChild) { return aParent->mObjectId && ParentOf(aChild) == aParent->mObjectId; }
bool ArtIsChildOf(const Reference* aChild, const Reference* aParent) { return ArtIsParentOf(aParent, aChild); }
bool ArtIsSiblingOf(const Reference* aSibling1, const Reference* aSibling2) { return aSibling1->mObjectId != aSibling2->mObjectId && ParentOf(aSibling1) && ParentOf(aSibling1) == ParentOf(aSibling2); }

/* Walks: aKind -1 visits every object of the region. */
static void ForEach(ObjectFn aFunction, uint16_t aRegionId, int aKind)
{
    Repo* lRepo = RepoOrFail();
    for (uint32_t i = 0; lRepo && i < lRepo->mObjects.mCount; i++)
    {
        Object* o = lRepo->mObjects.mSlots[i].mItem;
        if (o->mRegion == aRegionId && (aKind < 0 || o->mKind == aKind)) aFunction(o->mId, Pointer(o));
    }
}

void ArtForEachObject(ObjectFn aFunction, uint16_t aRegionId) { ForEach(aFunction, aRegionId, -1); }
void ArtForEachPrototype(ObjectFn aFunction, uint16_t aRegionId) { ForEach(aFunction, aRegionId, KPrototype); }
void ArtForEachInstance(ObjectFn aFunction, uint16_t aRegionId) { ForEach(aFunction, aRegionId, KInstance); }
