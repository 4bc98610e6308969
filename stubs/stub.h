/*
 * Stand-in for the native engine that src/Capi.cs binds as "__Internal": the engine itself can't
 * be had, so this small C library does the same work in plain memory. Shared types and helpers.
 */
#ifndef STUB_H
#define STUB_H
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The blittable structs of Native in src/Types.cs. */
typedef struct { uint32_t mObjectId; } Reference;
typedef struct { uint32_t mListId; uint32_t mIndex; } ListReference;
typedef struct { uint32_t mMaxDepth; } ResolverConfig;
typedef struct { int32_t mFormat; uint32_t mCustomId; } ExchangeConfig;
typedef struct { int32_t mType; int64_t mInteger; double mFloat; char* mString; } WeakType;
enum { WNone, WBool, WInt, WFloat, WString };
enum { MBool, MInt32, MUInt32, MFloat, MText, MReference, MList, MCondition, MOutcome };
enum { KPrototype, KInstance, KListPrototype, KListInstance };

/* A table of items kept in id order. */
typedef struct { uint32_t mId; void* mItem; } Slot;
typedef struct { Slot* mSlots; uint32_t mCount, mCap; } Table;

typedef struct { uint32_t mKey, mValue; } Meta;
typedef struct { char* mName; uint32_t mType, mArraySize, mOffset; } MemberInfo;
typedef struct { MemberInfo mInfo; Meta* mMeta; uint16_t mMetaCount; } Member;
/* The head up to mMemberCount is what ArtGetClassType and ArtGetTemplateType hand out. */
typedef struct { char* mName; uint16_t mId, mBaseId; uint32_t mSizeByte, mMemberCount; Member* mMembers; char** mFeatures; uint32_t mFeatureCount; } Type;
/* A list's pointer is the object itself: {mId; mCount; mReferences}. */
typedef struct { uint32_t mId, mCount; Reference* mReferences; uint32_t mCap, mParent; uint16_t mRegion, mClassId, mTemplateId; uint8_t mKind; uint8_t* mData; } Object;
typedef struct { uint32_t mId, mSizeByte; uint8_t* mData; uint16_t mRegion; } Blob;
typedef struct { Table mTypes[2], mObjects, mBlobs[2]; uint16_t mOpenRegion, mMaxRegion; uint8_t mRegions[8192]; } Repo;

/* Sets the last error and returns aResult from the calling function. */
#define FAIL(aResult, ...) do { SetError(__VA_ARGS__); return aResult; } while (0)
void SetError(const char* aFormat, ...);
void* Alloc(size_t aSize);
char* CopyText(const char* aText);

void* TableGet(Table* aTable, uint32_t aId);
bool TablePut(Table* aTable, uint32_t aId, void* aItem);
void* TableRemove(Table* aTable, uint32_t aId);

Repo* ActiveRepo(void);
Repo* RepoOrFail(void);
Repo* GetRepo(uint8_t aId);
void KnowRegion(Repo* aRepo, uint16_t aRegionId);
void FreeType(Type* aType);
void FreeObject(Object* aObject);
Type* FindType(Repo* aRepo, int aKind, uint16_t aId);
Object* FindObject(Repo* aRepo, uint32_t aId);
Object* NewObject(Repo* aRepo, uint32_t aId, uint8_t aKind, uint16_t aClassId, uint16_t aTemplateId);
uint32_t ClassSize(Repo* aRepo, Object* aObject);
uint32_t TemplateSize(Repo* aRepo, Object* aObject);
Member* FindMember(Type* aType, const char* aName);
Member* AddMember(Type* aType, const char* aName, uint32_t aMemberType, uint32_t aArraySize);
void AddMetadata(Member* aMember, const Meta* aMetadata, uint16_t aCount);
void AddFeature(Type* aType, const char* aName);
uint32_t ReadU32(const uint8_t* aData);
typedef struct { Reference* mItems; uint32_t mCount, mCap; } Refs;
void RefsAdd(Refs* aRefs, uint32_t aId);
typedef void (*ObjectFn)(uint32_t aObjectId, void* aObject);
void Resolve(Repo* aRepo, uint32_t aId, uint32_t aDepth, Refs* aOut, ObjectFn aOnList);
uint32_t ArtCalculateTextId(const char* aText);
void ArtCreateText(uint32_t aTextId, const char* aText);
void ArtCreateBlob(uint32_t aBlobId, const uint8_t* aData, uint32_t aSizeByte);
void ArtListSetReferences(Object* aList, const Reference* aReferences, uint32_t aCount);
void* NvgMalloc(uint32_t aSize, int aHeap);
uint8_t ArtGetActiveRepositoryId(void);
bool ArtHasLastError(void);
void ArtClearLastError(void);
void ArtShutdownExpresso(void);
#endif
