/* Stand-in for the native engine (see stub.h): class types (kind 0) and template types (kind 1). */
#include "stub.h"

static Type* gBuilding[2];
static const char* gKindNames[2] = { "class", "template" };

Type* FindType(Repo* aRepo, int aKind, uint16_t aId) { return aRepo ? TableGet(&aRepo->mTypes[aKind], aId) : NULL; }

static Type* TypeOrFail(int aKind, uint16_t aId)
{
    Repo* lRepo = RepoOrFail();
    Type* lType = FindType(lRepo, aKind, aId);
    if (lRepo && !lType) FAIL(NULL, "no %s type %u", gKindNames[aKind], aId);
    return lType;
}

void FreeType(Type* aType)
{
    if (!aType) return;
    for (uint32_t i = 0; i < aType->mMemberCount; i++) { free(aType->mMembers[i].mInfo.mName); free(aType->mMembers[i].mMeta); }
    for (uint32_t i = 0; i < aType->mFeatureCount; i++) free(aType->mFeatures[i]);
    free(aType->mMembers);
    free(aType->mFeatures);
    free(aType->mName);
    free(aType);
}

static uint32_t ElementSize(uint32_t aMemberType) { return aMemberType == MBool ? 1 : 4; }

Member* FindMember(Type* aType, const char* aName)
{
    for (uint32_t i = 0; aType && i < aType->mMemberCount; i++)
        if (!strcmp(aType->mMembers[i].mInfo.mName, aName)) return &aType->mMembers[i];
    return NULL;
}

void AddFeature(Type* aType, const char* aName)
{
    aType->mFeatures = realloc(aType->mFeatures, (aType->mFeatureCount + 1) * sizeof(char*));
    aType->mFeatures[aType->mFeatureCount++] = CopyText(aName);
}

Member* AddMember(Type* aType, const char* aName, uint32_t aMemberType, uint32_t aArraySize)
{
    uint32_t lSize = ElementSize(aMemberType), lOffset = (aType->mSizeByte + lSize - 1) / lSize * lSize;
    aType->mMembers = realloc(aType->mMembers, (aType->mMemberCount + 1) * sizeof(Member));
    Member* lMember = &aType->mMembers[aType->mMemberCount++];
    *lMember = (Member){ { CopyText(aName), aMemberType, aArraySize ? aArraySize : 1, lOffset }, NULL, 0 };
    aType->mSizeByte = lOffset + lSize * lMember->mInfo.mArraySize;
    return lMember;
}

void AddMetadata(Member* aMember, const Meta* aMetadata, uint16_t aCount)
{
    aMember->mMeta = realloc(aMember->mMeta, (aMember->mMetaCount + aCount) * sizeof(Meta));
    memcpy(aMember->mMeta + aMember->mMetaCount, aMetadata, aCount * sizeof(Meta));
    aMember->mMetaCount += aCount;
}

/* The base's members, metadata and features come first. */
static void BeginType(int aKind, uint16_t aBaseId)
{
    Type* lBase = aBaseId ? TypeOrFail(aKind, aBaseId) : NULL;
    if (aBaseId && !lBase) return;
    FreeType(gBuilding[aKind]);
    Type* lType = gBuilding[aKind] = Alloc(sizeof(Type));
    lType->mBaseId = aBaseId;
    for (uint32_t i = 0; lBase && i < lBase->mMemberCount; i++)
    {
        Member* lFrom = &lBase->mMembers[i];
        AddMetadata(AddMember(lType, lFrom->mInfo.mName, lFrom->mInfo.mType, lFrom->mInfo.mArraySize), lFrom->mMeta, lFrom->mMetaCount);
    }
    for (uint32_t i = 0; lBase && i < lBase->mFeatureCount; i++) AddFeature(lType, lBase->mFeatures[i]);
}

static Type* Building(int aKind)
{
    if (!gBuilding[aKind]) FAIL(NULL, "no %s type begun", gKindNames[aKind]);
    return gBuilding[aKind];
}

static void AddTypeMember(int aKind, const char* aName, uint32_t aMemberType, uint32_t aArraySize)
{
    Type* lType = Building(aKind);
    if (lType) AddMember(lType, aName, aMemberType, aArraySize);
}

static void AddTypeMetadata(int aKind, const Meta* aMetadata, uint16_t aCount)
{
    Type* lType = Building(aKind);
    if (lType && !lType->mMemberCount) FAIL(, "metadata needs a member first");
    if (lType) AddMetadata(&lType->mMembers[lType->mMemberCount - 1], aMetadata, aCount);
}

static void EndType(int aKind, const char* aName, uint16_t aId)
{
    Repo* lRepo = RepoOrFail();
    Type* lType = Building(aKind);
    if (!lRepo || !lType) return;
    gBuilding[aKind] = NULL;
    lType->mId = aId;
    lType->mName = CopyText(aName);
    if (!aId || !TablePut(&lRepo->mTypes[aKind], aId, lType)) { FreeType(lType); FAIL(, "%s type id %u is zero or used", gKindNames[aKind], aId); }
}

static MemberInfo* MemberAt(int aKind, uint16_t aId, uint32_t aByteOffset)
{
    Type* lType = TypeOrFail(aKind, aId);
    for (uint32_t i = 0; lType && i < lType->mMemberCount; i++)
    {
        MemberInfo* m = &lType->mMembers[i].mInfo;
        if (aByteOffset >= m->mOffset && aByteOffset < m->mOffset + ElementSize(m->mType) * m->mArraySize) return m;
    }
    if (lType) FAIL(NULL, "no member at byte %u", aByteOffset);
    return NULL;
}

static uint32_t MemberList(int aKind, uint16_t aId, MemberInfo* aList, uint32_t aCount)
{
    Type* lType = TypeOrFail(aKind, aId);
    for (uint32_t i = 0; lType && i < lType->mMemberCount && i < aCount; i++) aList[i] = lType->mMembers[i].mInfo;
    return lType ? lType->mMemberCount : 0;
}

static uint16_t MemberMetadata(int aKind, uint16_t aId, const char* aName, Meta* aArray, uint32_t aArrayCount)
{
    Type* lType = TypeOrFail(aKind, aId);
    Member* lMember = FindMember(lType, aName);
    if (lType && !lMember) FAIL(0, "no member %s", aName);
    uint16_t lCount = !lMember ? 0 : lMember->mMetaCount < aArrayCount ? lMember->mMetaCount : aArrayCount;
    if (lCount) memcpy(aArray, lMember->mMeta, lCount * sizeof(Meta));
    return lCount;
}

#define TYPE_CALLS(aKind, aType) \
    void ArtBegin##aType##Type(uint16_t aDeriveFrom##aType##Id) { BeginType(aKind, aDeriveFrom##aType##Id); } \
    void ArtAdd##aType##Member(const char* aName, uint32_t aMemberType, uint32_t aArraySize) { AddTypeMember(aKind, aName, aMemberType, aArraySize); } \
    void ArtAdd##aType##MemberMetadata(const Meta* aMetadata, uint16_t aMetadataCount) { AddTypeMetadata(aKind, aMetadata, aMetadataCount); } \
    void ArtEnd##aType##Type(const char* aName, uint16_t a##aType##Id) { EndType(aKind, aName, a##aType##Id); } \
    bool ArtIs##aType##Registered(uint16_t a##aType##Id) { return FindType(ActiveRepo(), aKind, a##aType##Id) != NULL; } \
    uint32_t ArtGet##aType##SizeByte(uint16_t a##aType##Id) { Type* t = TypeOrFail(aKind, a##aType##Id); return t ? t->mSizeByte : 0; } \
    Type* ArtGet##aType##Type(uint16_t a##aType##Id) { return TypeOrFail(aKind, a##aType##Id); } \
    MemberInfo* ArtGet##aType##MemberByIndex(uint16_t a##aType##Id, uint32_t aByteOffset) { return MemberAt(aKind, a##aType##Id, aByteOffset); } \
    uint32_t ArtGet##aType##MemberList(uint16_t a##aType##Id, MemberInfo* aList, uint32_t aCount) { return MemberList(aKind, a##aType##Id, aList, aCount); } \
    uint16_t ArtGet##aType##MemberMetadata(uint16_t a##aType##Id, const char* aName, Meta* aArrayToCopyTo, uint32_t aArrayCount) { return MemberMetadata(aKind, a##aType##Id, aName, aArrayToCopyTo, aArrayCount); }
TYPE_CALLS(0, Class)
TYPE_CALLS(1, Template)

void ArtAddTemplateFeature(const char* aName) { Type* lType = Building(1); if (lType) AddFeature(lType, aName); }

bool ArtTemplateHasFeature(uint16_t aTemplateId, const char* aName)
{
    Type* lType = TypeOrFail(1, aTemplateId);
    for (uint32_t i = 0; lType && i < lType->mFeatureCount; i++) if (!strcmp(lType->mFeatures[i], aName)) return true;
    return false;
}

/* Class 1 "Object" with one Text member "Name". */
void ArtRegisterDefaultClasses(void)
{
    ArtBeginClassType(0);
    ArtAddClassMember("Name", MText, 1);
    ArtEndClassType("Object", 1);
}
