namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// One order's checked row from the bulk processing grid: the flags drive which part of the action runs.
/// </summary>
public class BulkOrderRequest
{
    #region Properties

    /// <summary>
    /// The order the action runs against.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// True approves the order.
    /// </summary>
    public bool Approve { get; set; }

    /// <summary>
    /// True captures the payment of the order.
    /// </summary>
    public bool Capture { get; set; }

    #endregion
}
