// Stand-in for nopCommerce (written from the plug-in's calls): paged list.
namespace Nop.Core;

/// <summary>
/// One page of a longer list.
/// </summary>
public partial interface IPagedList<T> : IList<T>
{
    /// <summary>
    /// Gets the length of the whole list.
    /// </summary>
    int TotalCount { get; }
}

/// <summary>
/// One page of a longer list: the items are the page, totalCount the length of the whole list.
/// </summary>
public partial class PagedList<T> : List<T>, IPagedList<T>
{
    public PagedList(IList<T> source, int pageIndex, int pageSize, int totalCount)
    {
        TotalCount = totalCount;
        AddRange(source);
    }

    public int TotalCount { get; }
}
