// Stand-in for nopCommerce (written from the plug-in's calls): base of the grid search models.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Base of the search models of the grids; the grid posts Draw, Start and Length.
/// </summary>
public record BaseSearchModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the grid's request counter, echoed in the answer.
    /// </summary>
    public string Draw { get; set; }

    /// <summary>
    /// Gets or sets the index of the first row asked for.
    /// </summary>
    public int Start { get; set; }

    /// <summary>
    /// Gets or sets the number of rows asked for.
    /// </summary>
    public int Length { get; set; } = 10;

    /// <summary>
    /// Gets the page number (1-based).
    /// </summary>
    public int Page => Length > 0 ? Start / Length + 1 : 1;

    /// <summary>
    /// Gets the page size.
    /// </summary>
    public int PageSize => Math.Max(1, Length);

    #endregion

    #region Methods

    /// <summary>
    /// Sets the first page and its size (the page sizes offered are left to the view).
    /// </summary>
    public void SetGridPageSize(int pageSize, string availablePageSizes)
    {
        Start = 0;
        Length = pageSize;
    }

    #endregion
}
