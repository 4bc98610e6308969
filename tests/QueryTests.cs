/*
 * Query tests over two classes and region 4. Helpers build a query with one filter, then execute
 * it, copy out its ids and free the result buffer. Results come back in ascending id order. Set
 * operations change the first query in place, so their results are read without executing again.
 */
namespace Access.Tests;

public class QueryTests : EngineTest
{
    // Prototype 1 (class 1); in region 4 prototype 2 (class 2), instance 3 and list 4; instance 5 of 1.
    public QueryTests()
    {
        Class(1, 0, ("A", MemberType.Int32, 1));
        Class(2, 0, ("B", MemberType.Int32, 1));
        Capi.ArtCreateEmptyPrototype(1, 1, 0);
        Capi.ArtBeginRegionWithId(4);
        Capi.ArtCreateEmptyPrototype(2, 2, 0);
        Capi.ArtCreateNewInstance(3, 1, 0);
        Capi.ArtCreateListInstance(4, Ids(1), 1);
        Capi.ArtEndRegion();
        // Instance 5 is outside region 4.
        Capi.ArtCreateEmptyInstance(5, 1, 0, 1);
    }

    private static IntPtr Query(FilterType aType, Compare aCompare, params uint[] aArgs)
    {
        IntPtr lQuery = Capi.ArtCreateQuery();
        Capi.ArtQueryAddFilter(lQuery, aType, aCompare, Ids(aArgs), (uint)aArgs.Length);
        return lQuery;
    }

    private static uint[] Results(IntPtr aQuery, bool aExecute = true)
    {
        // Executing again would discard the result left by an earlier join, diff or intersect.
        if (aExecute) Capi.ArtQueryExecute(aQuery);
        IntPtr lResults = Capi.ArtQueryGetResults(aQuery, out uint lCount);
        uint[] lIds = ReadIds(lResults, lCount);
        Capi.ArtFreeQueryResults(lResults);
        return lIds;
    }

    [Fact]
    public void FiltersByClassAndRegion()
    {
        IntPtr lQuery = Query(FilterType.ClassId, Compare.Equal, 1);
        // List 4 has no class, and prototype 2 is class 2, so neither matches.
        Assert.Equal(new uint[] { 1, 3, 5 }, Results(lQuery));
        Capi.ArtQueryAddFilter(lQuery, FilterType.Region, Compare.Equal, Ids(4), 1);
        // Filters on one query combine: class 1 and region 4 leave only instance 3.
        Assert.Equal(new uint[] { 3 }, Results(lQuery));
        Capi.ArtQueryAddFilter(lQuery, FilterType.Region, Compare.Equal, Ids(), 0);
        // A filter with no arguments is rejected with an error.
        Assert.True(Capi.ArtHasLastError());
    }

    [Fact]
    public void CombinationsLimitAndCompares()
    {
        // The expected 1, 2, 3 shows that an id passes Less when it is below any argument, here 4.
        IntPtr lFirst = Query(FilterType.ObjectId, Compare.Less, 4, 1), lSecond = Query(FilterType.Region, Compare.Equal, 4);
        Assert.Equal(new uint[] { 1, 2, 3 }, Results(lFirst));
        // List 4 lies in region 4 but is not returned.
        Assert.Equal(new uint[] { 2, 3 }, Results(lSecond));
        Capi.ArtQueryDiff(lFirst, lSecond);
        // {1,2,3} minus {2,3} leaves {1}.
        Assert.Equal(new uint[] { 1 }, Results(lFirst, false));
        Capi.ArtQueryJoin(lFirst, lSecond);
        Capi.ArtQueryLimit(lSecond, 1);
        Capi.ArtQueryExecute(lSecond);
        // The join gives {1,2,3}. The limited second query yields {2}, so the intersection is {2}.
        Capi.ArtQueryIntersect(lFirst, lSecond);
        Assert.Equal(new uint[] { 2 }, Results(lFirst, false));
        Assert.Equal(new uint[] { 2, 5 }, Results(Query(FilterType.ObjectId, Compare.Equal, 2, 5, 9)));
        // Id 9 does not exist, and NotEqual excludes every listed id.
        Assert.Equal(new uint[] { 1, 3 }, Results(Query(FilterType.ObjectId, Compare.NotEqual, 2, 5, 9)));
    }
}
