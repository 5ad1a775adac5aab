// Stand-in for nopCommerce (written from the plug-in's calls): base of the grid answers.
namespace Nop.Web.Framework.Models;

/// <summary>
/// One page of grid rows with the counts and the echoed request counter.
/// </summary>
public record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
{
    public IEnumerable<T> Data { get; set; }

    /// <summary>
    /// Gets or sets the grid's request counter (from the search model).
    /// </summary>
    public string Draw { get; set; }

    public int RecordsFiltered { get; set; }

    public int RecordsTotal { get; set; }
}
