using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// One order's outcome from the bulk approve and capture action.
/// </summary>
public class BulkOrderResult
{
    #region Ctor

    /// <summary>
    /// Messages starts empty so each leg can append without a null check. Approve and Capture stay
    /// null until their leg runs, which tells a skipped leg apart from a failed one.
    /// </summary>
    public BulkOrderResult()
    {
        Messages = new List<string>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The order the action ran against.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// The order's public order number.
    /// </summary>
    public string CustomOrderNumber { get; set; }

    /// <summary>
    /// The Approve leg outcome, null when it did not run.
    /// </summary>
    public BulkResult? Approve { get; set; }

    /// <summary>
    /// The Capture leg outcome, null when it did not run.
    /// </summary>
    public BulkResult? Capture { get; set; }

    /// <summary>
    /// True when the stock check blocked the order.
    /// </summary>
    public bool BlockedByStock { get; set; }

    /// <summary>
    /// Every message raised while running.
    /// </summary>
    public List<string> Messages { get; set; }

    #endregion
}
