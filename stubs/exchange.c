/*
 * Stand-in for the native engine (see stub.h): export and import of the active repository in this
 * stand-in's own binary layout ("ASTB", version 1, then regions, types, objects, texts and blobs,
 * each a UInt32 count and its items; a text keeps its NUL), import of a file as one blob, and the import converters.
 */
#include "stub.h"

enum { EOk, ENoRepository, ENoFormat, EFile, EData };
typedef void (*ConverterFn)(uint16_t aTypeId, void* aData, uint32_t aSizeByte);
typedef struct { uint8_t* mData; uint32_t mSize, mCap; } Buffer;
typedef struct { const uint8_t* mData; uint32_t mSize, mAt; bool mBad; } Reader;

static ConverterFn gConverters[2];
static float gExportProgress, gImportProgress;
static bool gExportDone, gImportDone;

ExchangeConfig ArtGetDefaultExportConfig(int32_t aExportType, uint32_t aCustomId) { return (ExchangeConfig){ aExportType, aCustomId }; }
ExchangeConfig ArtGetDefaultImportConfig(int32_t aImportType, uint32_t aCustomId) { return (ExchangeConfig){ aImportType, aCustomId }; }
bool ArtIsExporterRegistered(const char* aName) { return aName && !strcmp(aName, "Binary"); }
float ArtGetExportProgress(void) { return gExportProgress; }
bool ArtGetExportDone(void) { return gExportDone; }
float ArtGetImportProgress(void) { return gImportProgress; }
bool ArtGetImportDone(void) { return gImportDone; }
void ArtRegisterClassConverter(ConverterFn aDelegate) { gConverters[0] = aDelegate; }
void ArtRegisterTemplateConverter(ConverterFn aDelegate) { gConverters[1] = aDelegate; }

static void Put(Buffer* aBuffer, const void* aData, uint32_t aSize)
{
    if (aBuffer->mSize + aSize > aBuffer->mCap) aBuffer->mData = realloc(aBuffer->mData, aBuffer->mCap = (aBuffer->mSize + aSize) * 2);
    if (aSize) memcpy(aBuffer->mData + aBuffer->mSize, aData, aSize);
    aBuffer->mSize += aSize;
}

static void Put32(Buffer* aBuffer, uint32_t aValue) { Put(aBuffer, &aValue, 4); }
static void PutText(Buffer* aBuffer, const char* aText) { Put32(aBuffer, strlen(aText) + 1); Put(aBuffer, aText, strlen(aText) + 1); }

static int Export(ExchangeConfig* aConfig, Buffer* aOut)
{
    gExportDone = false;
    gExportProgress = 0;
    if (aConfig->mFormat) FAIL(ENoFormat, "no exporter for format %d (custom id %u)", aConfig->mFormat, aConfig->mCustomId);
    Repo* lRepo = RepoOrFail();
    if (!lRepo) return ENoRepository;
    uint32_t lDone = 0, lTotal = lRepo->mTypes[0].mCount + lRepo->mTypes[1].mCount + lRepo->mObjects.mCount + lRepo->mBlobs[0].mCount + lRepo->mBlobs[1].mCount;
    Put(aOut, "ASTB", 4);
    Put32(aOut, 1);
    Put32(aOut, lRepo->mMaxRegion / 8 + 1);
    Put(aOut, lRepo->mRegions, lRepo->mMaxRegion / 8 + 1);
    for (int k = 0; k < 2; k++)
    {
        Put32(aOut, lRepo->mTypes[k].mCount);
        for (uint32_t i = 0; i < lRepo->mTypes[k].mCount; i++, gExportProgress = (float)++lDone / lTotal)
        {
            Type* t = lRepo->mTypes[k].mSlots[i].mItem;
            Put(aOut, (uint32_t[]){ t->mId, t->mBaseId, t->mMemberCount }, 12);
            PutText(aOut, t->mName);
            for (Member* m = t->mMembers; m < t->mMembers + t->mMemberCount; m++)
            {
                Put(aOut, (uint32_t[]){ m->mInfo.mType, m->mInfo.mArraySize, m->mMetaCount }, 12);
                PutText(aOut, m->mInfo.mName);
                Put(aOut, m->mMeta, m->mMetaCount * sizeof(Meta));
            }
            Put32(aOut, t->mFeatureCount);
            for (uint32_t f = 0; f < t->mFeatureCount; f++) PutText(aOut, t->mFeatures[f]);
        }
    }
    Put32(aOut, lRepo->mObjects.mCount);
    for (uint32_t i = 0; i < lRepo->mObjects.mCount; i++, gExportProgress = (float)++lDone / lTotal)
    {
        Object* o = lRepo->mObjects.mSlots[i].mItem;
        uint32_t lSize = o->mKind >= KListPrototype ? o->mCount * sizeof(Reference) : ClassSize(lRepo, o) + TemplateSize(lRepo, o);
        Put(aOut, (uint32_t[]){ o->mId, o->mKind, o->mClassId, o->mTemplateId, o->mRegion, o->mParent, lSize }, 28);
        Put(aOut, o->mKind >= KListPrototype ? (void*)o->mReferences : o->mData, lSize);
    }
    for (int k = 0; k < 2; k++)
    {
        Put32(aOut, lRepo->mBlobs[k].mCount);
        for (uint32_t i = 0; i < lRepo->mBlobs[k].mCount; i++, gExportProgress = (float)++lDone / lTotal)
        {
            Blob* b = lRepo->mBlobs[k].mSlots[i].mItem;
            Put(aOut, (uint32_t[]){ b->mId, b->mRegion, b->mSizeByte }, 12);
            Put(aOut, b->mData, b->mSizeByte);
        }
    }
    gExportProgress = 1;
    gExportDone = true;
    return EOk;
}

int ArtExport(const char* aFileName, ExchangeConfig* aConfig)
{
    Buffer lOut = { 0 };
    int lCode = Export(aConfig, &lOut);
    FILE* lFile = lCode ? NULL : fopen(aFileName, "wb");
    if (!lCode && (!lFile || fwrite(lOut.mData, 1, lOut.mSize, lFile) != lOut.mSize)) { SetError("cannot write %s", aFileName); lCode = EFile; }
    if (lFile) fclose(lFile);
    free(lOut.mData);
    return lCode;
}

void* ArtExportToMemory(size_t* aSize, ExchangeConfig* aConfig)
{
    Buffer lOut = { 0 };
    void* lResult = Export(aConfig, &lOut) ? NULL : NvgMalloc(lOut.mSize, 0);
    if (lResult) { memcpy(lResult, lOut.mData, lOut.mSize); *aSize = lOut.mSize; }
    free(lOut.mData);
    return lResult;
}

/* Reading past the end marks the reader bad and gives zeros. */
static const uint8_t* Take(Reader* aReader, uint32_t aSize)
{
    if (aReader->mBad || aSize > aReader->mSize - aReader->mAt) { aReader->mBad = true; return NULL; }
    aReader->mAt += aSize;
    return aReader->mData + aReader->mAt - aSize;
}

static uint32_t Take32(Reader* aReader) { const uint8_t* p = Take(aReader, 4); return p ? ReadU32(p) : 0; }

/* A text in the stream keeps its NUL; one without it marks the reader bad. */
static const char* TakeText(Reader* aReader)
{
    uint32_t lSize = Take32(aReader);
    const char* p = (const char*)Take(aReader, lSize);
    if (p && lSize && !p[lSize - 1]) return p;
    aReader->mBad = true;
    return "";
}

static bool ImportType(Repo* aRepo, int aKind, Reader* aReader)
{
    Type* t = Alloc(sizeof(Type));
    t->mId = Take32(aReader);
    t->mBaseId = Take32(aReader);
    uint32_t lCount = Take32(aReader);
    t->mName = CopyText(TakeText(aReader));
    for (uint32_t m = 0; m < lCount && !aReader->mBad; m++)
    {
        uint32_t lType = Take32(aReader), lArraySize = Take32(aReader), lMetaCount = Take32(aReader);
        Member* lMember = AddMember(t, TakeText(aReader), lType, lArraySize);
        const uint8_t* lMeta = Take(aReader, lMetaCount * sizeof(Meta));
        if (lMeta) AddMetadata(lMember, (const Meta*)lMeta, lMetaCount);
    }
    for (uint32_t f = 0, lFeatures = Take32(aReader); f < lFeatures && !aReader->mBad; f++) AddFeature(t, TakeText(aReader));
    if (!aReader->mBad && TablePut(&aRepo->mTypes[aKind], t->mId, t)) return true;
    if (!aReader->mBad) SetError("type id %u is used", t->mId);
    FreeType(t);
    return false;
}

static bool ImportObject(Repo* aRepo, Reader* aReader)
{
    uint32_t lHead[6];
    for (int i = 0; i < 6; i++) lHead[i] = Take32(aReader);
    uint32_t lSize = Take32(aReader);
    const uint8_t* lData = Take(aReader, lSize);
    aRepo->mOpenRegion = lHead[4];
    Object* o = aReader->mBad ? NULL : NewObject(aRepo, lHead[0], lHead[1], lHead[2], lHead[3]);
    if (!o) return false;
    o->mParent = lHead[5];
    if (o->mKind >= KListPrototype) { ArtListSetReferences(o, (const Reference*)lData, lSize / sizeof(Reference)); return true; }
    uint32_t lClassSize = ClassSize(aRepo, o), lTemplateSize = TemplateSize(aRepo, o);
    memcpy(o->mData, lData, lSize < lClassSize + lTemplateSize ? lSize : lClassSize + lTemplateSize);
    if (gConverters[0]) gConverters[0](o->mClassId, o->mData, lClassSize);
    if (gConverters[1] && o->mTemplateId) gConverters[1](o->mTemplateId, o->mData + lClassSize, lTemplateSize);
    return true;
}

/* The items of one section: its UInt32 count, then each item while all goes well. */
#define EACH_ITEM for (uint32_t i = 0, lCount = Take32(&r); i < lCount && lOk && !r.mBad; i++, gImportProgress = (float)r.mAt / r.mSize)

int ArtImportStream(const uint8_t* aData, uint32_t aStreamSize, ExchangeConfig* aConfig)
{
    gImportDone = false;
    gImportProgress = 0;
    if (aConfig->mFormat) FAIL(ENoFormat, "no importer for format %d (custom id %u)", aConfig->mFormat, aConfig->mCustomId);
    Repo* lRepo = RepoOrFail();
    if (!lRepo) return ENoRepository;
    Reader r = { aData, aStreamSize, 0, false };
    const uint8_t* lMagic = Take(&r, 4);
    if (!lMagic || memcmp(lMagic, "ASTB", 4) || Take32(&r) != 1) FAIL(EData, "not a stream of this stand-in's layout, version 1");
    uint32_t lRegionBytes = Take32(&r);
    const uint8_t* lRegions = Take(&r, lRegionBytes);
    for (uint32_t i = 0; lRegions && i < lRegionBytes * 8 && i < 65536; i++) if (lRegions[i / 8] >> i % 8 & 1) KnowRegion(lRepo, i);
    uint16_t lOpenRegion = lRepo->mOpenRegion;
    bool lOk = true;
    for (int k = 0; k < 2; k++)
        EACH_ITEM lOk = ImportType(lRepo, k, &r);
    EACH_ITEM lOk = ImportObject(lRepo, &r);
    for (int k = 0; k < 2; k++)
        EACH_ITEM
        {
            uint32_t lId = Take32(&r);
            lRepo->mOpenRegion = Take32(&r);
            uint32_t lSize = Take32(&r);
            const uint8_t* lData = Take(&r, lSize);
            if (lData && k) ArtCreateBlob(lId, lData, lSize);
            else if (lData && lSize && !lData[lSize - 1]) ArtCreateText(lId, (const char*)lData);
        }
    lRepo->mOpenRegion = lOpenRegion;
    if (r.mBad) FAIL(EData, "the stream ends inside an item at byte %u", r.mAt);
    if (!lOk) return EData;
    gImportDone = true;
    return EOk;
}

static uint8_t* ReadFile(const char* aFileName, uint32_t* aSize)
{
    FILE* lFile = fopen(aFileName, "rb");
    if (!lFile) FAIL(NULL, "cannot read %s", aFileName);
    fseek(lFile, 0, SEEK_END);
    *aSize = ftell(lFile);
    rewind(lFile);
    uint8_t* lData = Alloc(*aSize);
    *aSize = fread(lData, 1, *aSize, lFile);
    fclose(lFile);
    return lData;
}

int ArtImport(const char* aFileName, ExchangeConfig* aConfig)
{
    uint32_t lSize;
    uint8_t* lData = ReadFile(aFileName, &lSize);
    int lCode = lData ? ArtImportStream(lData, lSize, aConfig) : EFile;
    free(lData);
    return lCode;
}

int ArtImportResource(const char* aFileName, ExchangeConfig* aConfig)
{
    if (!RepoOrFail()) return ENoRepository;
    uint32_t lSize;
    uint8_t* lData = ReadFile(aFileName, &lSize);
    if (!lData) return EFile;
    ArtCreateBlob(aConfig->mCustomId, lData, lSize);
    free(lData);
    return EOk;
}
