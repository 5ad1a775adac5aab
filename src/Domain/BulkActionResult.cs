namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// One order's outcome of a cross-order admin action.
/// </summary>
public class BulkActionResult
{
    #region Properties

    /// <summary>
    /// The order this outcome belongs to.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// The public order number.
    /// </summary>
    public string CustomOrderNumber { get; set; }

    /// <summary>
    /// The result id.
    /// </summary>
    public int ResultId { get; set; }

    /// <summary>
    /// The result text.
    /// </summary>
    public string Result { get; set; }

    /// <summary>
    /// The user-readable outcome or rejection reason.
    /// </summary>
    public string Message { get; set; }

    #endregion
}
