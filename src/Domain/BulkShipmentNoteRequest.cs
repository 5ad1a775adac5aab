namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// One shipment's comment for the bulk notes per-shipment column.
/// </summary>
public class BulkShipmentNoteRequest
{
    #region Properties

    /// <summary>
    /// The shipment the comment is added to.
    /// </summary>
    public int ShipmentId { get; set; }

    /// <summary>
    /// The shipment comment.
    /// </summary>
    public string AdminComment { get; set; }

    #endregion
}
