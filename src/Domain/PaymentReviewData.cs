namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// The data a payment review decides on.
/// </summary>
public class PaymentReviewData
{
    /// <summary>
    /// The AVS code, null when none was collected.
    /// </summary>
    public string AvsCode { get; set; }

    /// <summary>
    /// True when the capture failed.
    /// </summary>
    public bool CaptureFailed { get; set; }

    /// <summary>
    /// The GeoIP country code.
    /// </summary>
    public string IpCountryCode { get; set; }

    /// <summary>
    /// The GeoIP region code.
    /// </summary>
    public string IpRegionCode { get; set; }

    /// <summary>
    /// The GeoIP city.
    /// </summary>
    public string IpCity { get; set; }

    /// <summary>
    /// The billing address side of the snapshot.
    /// </summary>
    public PaymentReviewAddress Billing { get; set; }

    /// <summary>
    /// The shipping address side of the snapshot.
    /// </summary>
    public PaymentReviewAddress Shipping { get; set; }
}
