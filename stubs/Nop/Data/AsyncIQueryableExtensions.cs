// Stand-in for nopCommerce (written from the plug-in's calls): async query helpers, visible through System.Linq.
using Nop.Core;

namespace System.Linq;

/// <summary>
/// Async forms of the query operators; they run the query (linq2db or in-memory) and hand back the result.
/// </summary>
public static class AsyncIQueryableExtensions
{
    public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source)
    {
        return Task.FromResult(source.ToList());
    }

    public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source)
    {
        return Task.FromResult(source.FirstOrDefault());
    }

    /// <summary>
    /// Gets the page (pageIndex from 0) and the total count of the query.
    /// </summary>
    public static Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize)
    {
        pageIndex = Math.Max(pageIndex, 0);
        pageSize = Math.Max(pageSize, 1);

        var totalCount = source.Count();
        var items = source.Skip(pageIndex * pageSize).Take(pageSize).ToList();

        return Task.FromResult<IPagedList<T>>(new PagedList<T>(items, pageIndex, pageSize, totalCount));
    }
}
