using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models
{
    /// <summary>
    /// Represents a BulkShipment list model.
    /// </summary>
    public record BulkShipmentListModel : BasePagedListModel<BulkShipmentModel>
    {
    }
}
