using System;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// The per-order evidence the bulk processing page decides on.
/// </summary>
public class BulkOrderData
{
    #region Properties

    /// <summary>
    /// Nop.Order.Id.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// The date the order was approved, null when not yet approved.
    /// </summary>
    public DateTime? ApprovedOnUtc { get; set; }

    /// <summary>
    /// The customer who approved the order.
    /// </summary>
    public int ApprovedByCustomerId { get; set; }

    /// <summary>
    /// The AVS code, null when none is readable.
    /// </summary>
    public string AvsCode { get; set; }

    /// <summary>
    /// The CVV2 code, null when none is readable.
    /// </summary>
    public string Cvv2Code { get; set; }

    /// <summary>
    /// Where the AVS and CVV2 codes were read from.
    /// </summary>
    public AvsSource AvsSource { get; set; }

    /// <summary>
    /// The response text of a failed capture attempt.
    /// </summary>
    public string LastCaptureError { get; set; }

    /// <summary>
    /// The GeoIP reading of the purchasing IP.
    /// </summary>
    public IpLocation IpLocation { get; set; }

    /// <summary>
    /// True once the order has been approved.
    /// </summary>
    public bool Approved => ApprovedOnUtc.HasValue;

    #endregion
}
