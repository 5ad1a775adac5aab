// Stand-in for nopCommerce (written from the plug-in's calls): grid answer helper.
using Nop.Core;

namespace Nop.Web.Framework.Models.Extensions;

/// <summary>
/// Fills grid answers.
/// </summary>
public static class PagedListModelExtensions
{
    /// <summary>
    /// Fills the list model with the rows and the counts of the paged list, echoing the grid's request counter.
    /// </summary>
    public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel,
        BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel>
        where TModel : BaseNopModel
    {
        ArgumentNullException.ThrowIfNull(listModel);

        listModel.Data = dataFillFunction?.Invoke() ?? new List<TModel>();
        listModel.Draw = searchModel?.Draw;
        listModel.RecordsTotal = objectList?.TotalCount ?? 0;
        listModel.RecordsFiltered = listModel.RecordsTotal;

        return listModel;
    }
}
