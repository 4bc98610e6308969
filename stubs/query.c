/* Stand-in for the native engine (see stub.h): queries over prototypes and instances. */
#include "stub.h"

enum { FObjectId, FClassId, FTemplateId, FPrototypeId, FRegion };
enum { CEqual, CNotEqual, CLess, CLessOrEqual, CGreater, CGreaterOrEqual };

typedef struct { int32_t mType, mCompare; uint32_t* mArgs; uint32_t mCount; } Filter;
typedef struct { Filter* mFilters; uint32_t mFilterCount, mLimit; Refs mResults; } Query;

Query* ArtCreateQuery(void) { return Alloc(sizeof(Query)); }

void ArtQueryInvalidate(Query* aQuery) { aQuery->mResults.mCount = 0; }

void ArtQueryClear(Query* aQuery)
{
    for (uint32_t i = 0; i < aQuery->mFilterCount; i++) free(aQuery->mFilters[i].mArgs);
    aQuery->mFilterCount = 0;
    ArtQueryInvalidate(aQuery);
}

void ArtFreeQuery(Query* aQuery)
{
    if (!aQuery) return;
    ArtQueryClear(aQuery);
    free(aQuery->mFilters);
    free(aQuery->mResults.mItems);
    free(aQuery);
}

void ArtQueryAddFilter(Query* aQuery, int32_t aType, int32_t aCompare, const uint32_t* aArgs, uint32_t aArgCount)
{
    if (!aArgCount) FAIL(, "a filter needs at least one argument");
    aQuery->mFilters = realloc(aQuery->mFilters, (aQuery->mFilterCount + 1) * sizeof(Filter));
    aQuery->mFilters[aQuery->mFilterCount++] = (Filter){ aType, aCompare, memcpy(Alloc(aArgCount * 4), aArgs, aArgCount * 4), aArgCount };
}

void ArtQueryLimit(Query* aQuery, uint32_t aNumElements) { aQuery->mLimit = aNumElements; }

/* Drops each filter that repeats an earlier one. */
void ArtQueryOptimize(Query* aQuery)
{
    uint32_t lKept = 0;
    for (uint32_t i = 0; i < aQuery->mFilterCount; i++)
    {
        Filter* f = &aQuery->mFilters[i];
        bool lRepeated = false;
        for (uint32_t j = 0; j < lKept && !lRepeated; j++)
        {
            Filter* g = &aQuery->mFilters[j];
            lRepeated = g->mType == f->mType && g->mCompare == f->mCompare && g->mCount == f->mCount && !memcmp(g->mArgs, f->mArgs, f->mCount * 4);
        }
        if (lRepeated) free(f->mArgs); else aQuery->mFilters[lKept++] = *f;
    }
    aQuery->mFilterCount = lKept;
}

static bool Passes(Filter* aFilter, Object* aObject)
{
    uint32_t v = aFilter->mType == FObjectId ? aObject->mId : aFilter->mType == FClassId ? aObject->mClassId
        : aFilter->mType == FTemplateId ? aObject->mTemplateId : aFilter->mType == FPrototypeId ? aObject->mParent : aObject->mRegion;
    uint32_t lFirst = aFilter->mArgs[0];
    switch (aFilter->mCompare)
    {
    case CEqual: case CNotEqual:
        for (uint32_t i = 0; i < aFilter->mCount; i++) if (aFilter->mArgs[i] == v) return aFilter->mCompare == CEqual;
        return aFilter->mCompare == CNotEqual;
    case CLess: return v < lFirst;
    case CLessOrEqual: return v <= lFirst;
    case CGreater: return v > lFirst;
    default: return v >= lFirst;
    }
}

void ArtQueryExecute(Query* aQuery)
{
    Repo* lRepo = RepoOrFail();
    ArtQueryInvalidate(aQuery);
    for (uint32_t i = 0; lRepo && i < lRepo->mObjects.mCount && (!aQuery->mLimit || aQuery->mResults.mCount < aQuery->mLimit); i++)
    {
        Object* o = lRepo->mObjects.mSlots[i].mItem;
        bool lPass = o->mKind < KListPrototype;
        for (uint32_t f = 0; lPass && f < aQuery->mFilterCount; f++) lPass = Passes(&aQuery->mFilters[f], o);
        if (lPass) RefsAdd(&aQuery->mResults, o->mId);
    }
}

/* Merges two id-ordered results; bit 2 * (in first) + (in second) of aKeep says whether an id stays. */
static void Combine(Query* aQuery, Query* aOther, int aKeep)
{
    Refs lOut = { 0 };
    Reference *a = aQuery->mResults.mItems, *b = aOther->mResults.mItems;
    uint32_t i = 0, j = 0, na = aQuery->mResults.mCount, nb = aOther->mResults.mCount;
    while (i < na || j < nb)
    {
        bool lInA = i < na && (j >= nb || a[i].mObjectId <= b[j].mObjectId);
        bool lInB = j < nb && (i >= na || b[j].mObjectId <= a[i].mObjectId);
        uint32_t lId = lInA ? a[i].mObjectId : b[j].mObjectId;
        if (aKeep >> (2 * lInA + lInB) & 1) RefsAdd(&lOut, lId);
        i += lInA;
        j += lInB;
    }
    free(aQuery->mResults.mItems);
    aQuery->mResults = lOut;
}

void ArtQueryJoin(Query* aQuery, Query* aQueryToJoin) { Combine(aQuery, aQueryToJoin, 14); }
void ArtQueryDiff(Query* aQuery, Query* aQueryToDiff) { Combine(aQuery, aQueryToDiff, 4); }
void ArtQueryIntersect(Query* aQuery, Query* aQueryToIntersect) { Combine(aQuery, aQueryToIntersect, 8); }

Reference* ArtQueryGetResults(Query* aQuery, uint32_t* aCount)
{
    *aCount = aQuery->mResults.mCount;
    return memcpy(Alloc(*aCount * sizeof(Reference)), aQuery->mResults.mItems, *aCount * sizeof(Reference));
}

void ArtFreeQueryResults(Reference* aResult) { free(aResult); }
