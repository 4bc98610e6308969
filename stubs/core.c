/* Stand-in for the native engine (see stub.h): runtime, memory, plugins, logs, last error, tables,
 * repositories, regions, texts and blobs. */
#include "stub.h"
#include <dlfcn.h>
#include <execinfo.h>
#include <stdarg.h>
#include <syslog.h>

typedef void (*LogFn)(int aType, const char* aMessage);
typedef void* (*MallocFn)(size_t aSize);
typedef void (*FreeFn)(void* aPointer);

static bool gInitialized, gHasError, gConsoleLog, gSystemLog, gCallbackLog;
static char gError[1024];
static FILE *gFileLog, *gStackLog, *gEventLog;
static LogFn gLogFn, gLogFor[3];
static MallocFn gMalloc;
static FreeFn gFree;
static uint64_t gLimit, gOutstanding;
static Repo* gRepos[256];
static int gActive = -1;

void SetError(const char* aFormat, ...)
{
    va_list lArgs;
    va_start(lArgs, aFormat);
    vsnprintf(gError, sizeof gError, aFormat, lArgs);
    va_end(lArgs);
    gHasError = true;
}

const char* ArtGetLastError(void) { return gHasError ? gError : NULL; }
bool ArtHasLastError(void) { return gHasError; }
void ArtClearLastError(void) { gHasError = false; }

void* Alloc(size_t aSize)
{
    void* lResult = calloc(1, aSize ? aSize : 1);
    if (!lResult) abort();
    return lResult;
}

char* CopyText(const char* aText) { return aText ? strcpy(Alloc(strlen(aText) + 1), aText) : NULL; }

bool ArtInitializeDetailed(uint16_t aVersion, MallocFn aMalloc, void* aRealloc, FreeFn aFree, uint8_t aHeapFlags, uint64_t aLimit)
{
    if (aVersion != 1) FAIL(false, "version %u is not spoken, only 1", aVersion);
    if (gInitialized) FAIL(false, "already initialized");
    gInitialized = true;
    gMalloc = aMalloc;
    gFree = aFree;
    gLimit = aLimit;
    return true;
}

bool ArtInitialize(uint16_t aVersion) { return ArtInitializeDetailed(aVersion, NULL, NULL, NULL, 0, 0); }
bool ArtIsMemoryInitialized(void) { return gInitialized; }

static void MemoryEvent(const char* aWhat, void* aPointer, uint64_t aSize)
{
    void* lFrames[32];
    if (gEventLog) { fprintf(gEventLog, "%s %p %llu\n", aWhat, aPointer, (unsigned long long)aSize); fflush(gEventLog); }
    if (gStackLog) { fprintf(gStackLog, "%s %p\n", aWhat, aPointer); fflush(gStackLog); backtrace_symbols_fd(lFrames, backtrace(lFrames, 32), fileno(gStackLog)); }
}

/* Each block carries its size in front of it, so NvgFree can count it back. */
void* NvgMalloc(uint32_t aSize, int aHeap)
{
    if (gLimit && gOutstanding + aSize > gLimit) FAIL(NULL, "%u bytes would pass the limit of %llu", aSize, (unsigned long long)gLimit);
    uint64_t* lBlock = gMalloc ? gMalloc(aSize + 16) : malloc(aSize + 16);
    if (!lBlock) FAIL(NULL, "out of memory");
    lBlock[0] = aSize;
    gOutstanding += aSize;
    MemoryEvent("malloc", lBlock + 2, aSize);
    return lBlock + 2;
}

void NvgFree(void* aPointer)
{
    if (!aPointer) return;
    uint64_t* lBlock = (uint64_t*)aPointer - 2;
    gOutstanding -= lBlock[0];
    MemoryEvent("free", aPointer, lBlock[0]);
    if (gFree) gFree(lBlock); else free(lBlock);
}

void* ArtLoadPlugin(const char* aPathToDll)
{
    void* lModule = dlopen(aPathToDll, RTLD_NOW);
    if (!lModule) FAIL(NULL, "cannot load plugin: %s", dlerror());
    return lModule;
}

void ArtUnloadPlugin(void* aModule) { if (aModule) dlclose(aModule); }

static bool OpenLog(FILE** aFile, const char* aPath)
{
    if (*aFile) fclose(*aFile);
    *aFile = fopen(aPath, "a");
    if (!*aFile) FAIL(false, "cannot open log file %s", aPath);
    return true;
}

bool ArtInitMemoryLog(const char* aStacks, const char* aEvents) { return OpenLog(&gStackLog, aStacks) && OpenLog(&gEventLog, aEvents); }
bool ArtInitFileLog(const char* aLogFile) { return OpenLog(&gFileLog, aLogFile); }
bool ArtInitSystemLog(void) { openlog("access", 0, LOG_USER); return gSystemLog = true; }
bool ArtInitConsoleLog(void) { return gConsoleLog = true; }
bool ArtInitCallbackLog(void) { return gCallbackLog = true; }
bool ArtSetCallbackLogFunc(LogFn aDelegate) { gLogFn = aDelegate; return true; }

bool ArtSetCallbackLogFuncFor(int aType, LogFn aDelegate)
{
    if (aType < 0 || aType > 2) FAIL(false, "unknown message type %d", aType);
    gLogFor[aType] = aDelegate;
    return true;
}

bool ArtReleaseLog(void)
{
    FILE** lFiles[] = { &gFileLog, &gStackLog, &gEventLog };
    for (int i = 0; i < 3; i++) if (*lFiles[i]) { fclose(*lFiles[i]); *lFiles[i] = NULL; }
    if (gSystemLog) closelog();
    gConsoleLog = gSystemLog = gCallbackLog = false;
    gLogFn = gLogFor[0] = gLogFor[1] = gLogFor[2] = NULL;
    return true;
}

void ArtLog(int aType, const char* aMessage)
{
    static const char* lNames[] = { "Info", "Warning", "Error" };
    const char* lName = aType >= 0 && aType <= 2 ? lNames[aType] : "Info";
    if (gConsoleLog) { printf("[%s] %s\n", lName, aMessage); fflush(stdout); }
    if (gFileLog) { fprintf(gFileLog, "[%s] %s\n", lName, aMessage); fflush(gFileLog); }
    if (gSystemLog) syslog(aType == 2 ? LOG_ERR : aType == 1 ? LOG_WARNING : LOG_INFO, "%s", aMessage);
    LogFn lFn = aType >= 0 && aType <= 2 && gLogFor[aType] ? gLogFor[aType] : gLogFn;
    if (gCallbackLog && lFn) lFn(aType, aMessage);
}

/* Tables: binary search over slots kept in id order. */
static uint32_t TableFind(Table* aTable, uint32_t aId)
{
    uint32_t lLow = 0, lHigh = aTable->mCount;
    while (lLow < lHigh)
    {
        uint32_t lMid = (lLow + lHigh) / 2;
        if (aTable->mSlots[lMid].mId < aId) lLow = lMid + 1; else lHigh = lMid;
    }
    return lLow;
}

void* TableGet(Table* aTable, uint32_t aId)
{
    uint32_t i = TableFind(aTable, aId);
    return i < aTable->mCount && aTable->mSlots[i].mId == aId ? aTable->mSlots[i].mItem : NULL;
}

/* Fails when the id is used. */
bool TablePut(Table* aTable, uint32_t aId, void* aItem)
{
    uint32_t i = TableFind(aTable, aId);
    if (i < aTable->mCount && aTable->mSlots[i].mId == aId) return false;
    if (aTable->mCount == aTable->mCap)
        aTable->mSlots = realloc(aTable->mSlots, (aTable->mCap = aTable->mCap * 2 + 8) * sizeof(Slot));
    memmove(aTable->mSlots + i + 1, aTable->mSlots + i, (aTable->mCount++ - i) * sizeof(Slot));
    aTable->mSlots[i] = (Slot){ aId, aItem };
    return true;
}

void* TableRemove(Table* aTable, uint32_t aId)
{
    void* lItem = TableGet(aTable, aId);
    if (!lItem) return NULL;
    uint32_t i = TableFind(aTable, aId);
    memmove(aTable->mSlots + i, aTable->mSlots + i + 1, (--aTable->mCount - i) * sizeof(Slot));
    return lItem;
}

/* Repositories */
Repo* GetRepo(uint8_t aId) { return gRepos[aId]; }
Repo* ActiveRepo(void) { return gActive < 0 ? NULL : gRepos[gActive]; }

Repo* RepoOrFail(void)
{
    Repo* lRepo = ActiveRepo();
    if (!lRepo) FAIL(NULL, "no active repository");
    return lRepo;
}

void ArtCreateRepository(uint16_t aFlags, uint8_t aRepositoryId)
{
    if (gRepos[aRepositoryId]) FAIL(, "repository %u exists", aRepositoryId);
    gRepos[aRepositoryId] = Alloc(sizeof(Repo));
}

bool ArtSwitchRepository(uint8_t aRepositoryId)
{
    if (!gRepos[aRepositoryId]) FAIL(false, "no repository %u", aRepositoryId);
    gActive = aRepositoryId;
    return true;
}

bool ArtIsRepositoryValid(void) { return ActiveRepo() != NULL; }
bool ArtIsRepositoryActive(uint8_t aRepositoryId) { return gActive == aRepositoryId; }
uint8_t ArtGetActiveRepositoryId(void) { return gActive < 0 ? 0 : gActive; }

/* Drops the texts or blobs of one region, or all of them for -1. */
static void DropBlobs(Table* aTable, int aRegionId)
{
    for (uint32_t i = aTable->mCount; i-- > 0;)
    {
        Blob* b = aTable->mSlots[i].mItem;
        if (aRegionId < 0 || b->mRegion == aRegionId) { TableRemove(aTable, b->mId); free(b->mData); free(b); }
    }
}

static void FreeRepoData(Repo* aRepo)
{
    for (int k = 0; k < 2; k++)
    {
        for (uint32_t i = 0; i < aRepo->mTypes[k].mCount; i++) FreeType(aRepo->mTypes[k].mSlots[i].mItem);
        free(aRepo->mTypes[k].mSlots);
    }
    for (uint32_t i = 0; i < aRepo->mObjects.mCount; i++) FreeObject(aRepo->mObjects.mSlots[i].mItem);
    for (int k = 0; k < 2; k++) { DropBlobs(&aRepo->mBlobs[k], -1); free(aRepo->mBlobs[k].mSlots); }
    free(aRepo->mObjects.mSlots);
    memset(aRepo, 0, sizeof(Repo));
}

void ArtClearRepository(void) { Repo* lRepo = RepoOrFail(); if (lRepo) FreeRepoData(lRepo); }

void ArtReleaseRepository(void)
{
    Repo* lRepo = RepoOrFail();
    if (!lRepo) return;
    FreeRepoData(lRepo);
    free(lRepo);
    gRepos[gActive] = NULL;
    gActive = -1;
}

void ArtReleaseAllRepositories(void)
{
    for (int i = 0; i < 256; i++) if (gRepos[i]) { gActive = i; ArtReleaseRepository(); }
}

bool ArtShutdown(void)
{
    if (!gInitialized) FAIL(false, "not initialized");
    ArtReleaseAllRepositories();
    ArtShutdownExpresso();
    ArtReleaseLog();
    gInitialized = false;
    gMalloc = NULL, gFree = NULL, gLimit = 0;
    return true;
}

/* Regions */
void KnowRegion(Repo* aRepo, uint16_t aRegionId)
{
    aRepo->mRegions[aRegionId / 8] |= 1 << aRegionId % 8;
    if (aRegionId > aRepo->mMaxRegion) aRepo->mMaxRegion = aRegionId;
}

void ArtCreateRegion(uint16_t aRegionId) { Repo* lRepo = RepoOrFail(); if (lRepo) KnowRegion(lRepo, aRegionId); }
void ArtBeginRegionWithId(uint16_t aRegionId) { Repo* lRepo = RepoOrFail(); if (lRepo) KnowRegion(lRepo, lRepo->mOpenRegion = aRegionId); }
void ArtEndRegion(void) { Repo* lRepo = RepoOrFail(); if (lRepo) lRepo->mOpenRegion = 0; }

uint16_t ArtBeginRegion(void)
{
    Repo* lRepo = RepoOrFail();
    if (!lRepo) return 0;
    ArtBeginRegionWithId(lRepo->mMaxRegion + 1);
    return lRepo->mOpenRegion;
}

void ArtDropRegionData(uint16_t aRegionId)
{
    Repo* lRepo = RepoOrFail();
    if (!lRepo) return;
    for (uint32_t i = lRepo->mObjects.mCount; i-- > 0;)
    {
        Object* o = lRepo->mObjects.mSlots[i].mItem;
        if (o->mRegion == aRegionId) FreeObject(TableRemove(&lRepo->mObjects, o->mId));
    }
    DropBlobs(&lRepo->mBlobs[0], aRegionId);
    DropBlobs(&lRepo->mBlobs[1], aRegionId);
}

/* Texts and blobs: one kind of item each (0 text, 1 blob); a text's bytes end in its NUL. */
static void PutBlob(int aKind, uint32_t aId, const void* aData, uint32_t aSizeByte)
{
    Repo* lRepo = RepoOrFail();
    if (!lRepo) return;
    Blob* lBlob = TableGet(&lRepo->mBlobs[aKind], aId);
    if (!lBlob) TablePut(&lRepo->mBlobs[aKind], aId, lBlob = Alloc(sizeof(Blob)));
    free(lBlob->mData);
    *lBlob = (Blob){ aId, aSizeByte, memcpy(Alloc(aSizeByte), aData, aData ? aSizeByte : 0), lRepo->mOpenRegion };
}

static Blob* FindBlob(int aKind, uint32_t aId) { Repo* lRepo = ActiveRepo(); return lRepo ? TableGet(&lRepo->mBlobs[aKind], aId) : NULL; }

static Blob* BlobOrFail(int aKind, uint32_t aId)
{
    if (!RepoOrFail()) return NULL;
    Blob* lBlob = FindBlob(aKind, aId);
    if (!lBlob) FAIL(NULL, "no %s %u", aKind ? "blob" : "text", aId);
    return lBlob;
}

void ArtCreateText(uint32_t aTextId, const char* aText) { PutBlob(0, aTextId, aText ? aText : "", aText ? strlen(aText) + 1 : 1); }
bool ArtIsTextRegistered(uint32_t aTextId) { return FindBlob(0, aTextId) != NULL; }
const char* ArtDebug_TryGetString(uint32_t aTextId) { Blob* b = FindBlob(0, aTextId); return b ? (char*)b->mData : NULL; }
const char* ArtGetText(uint32_t aTextId) { Blob* b = BlobOrFail(0, aTextId); return b ? (char*)b->mData : NULL; }

/* 32-bit FNV-1a of the UTF-8 bytes. */
uint32_t ArtCalculateTextId(const char* aText)
{
    uint32_t lHash = 2166136261u;
    for (const unsigned char* p = (const unsigned char*)aText; p && *p; p++) lHash = (lHash ^ *p) * 16777619u;
    return lHash;
}

void ArtCreateBlob(uint32_t aBlobId, const uint8_t* aData, uint32_t aSizeByte) { PutBlob(1, aBlobId, aData, aSizeByte); }
bool ArtIsBlobRegistered(uint32_t aBlobId) { return FindBlob(1, aBlobId) != NULL; }
Blob* ArtGetBlob(uint32_t aBlobId) { return BlobOrFail(1, aBlobId); }

void ArtForEachText(void (*aFunction)(const char*), uint16_t aRegionId)
{
    Repo* lRepo = RepoOrFail();
    for (uint32_t i = 0; lRepo && i < lRepo->mBlobs[0].mCount; i++)
    {
        Blob* b = lRepo->mBlobs[0].mSlots[i].mItem;
        if (b->mRegion == aRegionId) aFunction((char*)b->mData);
    }
}

void ArtForEachBlob(void (*aFunction)(uint32_t, uint8_t*, uint32_t), uint16_t aRegionId)
{
    Repo* lRepo = RepoOrFail();
    for (uint32_t i = 0; lRepo && i < lRepo->mBlobs[1].mCount; i++)
    {
        Blob* b = lRepo->mBlobs[1].mSlots[i].mItem;
        if (b->mRegion == aRegionId) aFunction(b->mId, b->mData, b->mSizeByte);
    }
}
