namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// The billing or shipping side of the payment review snapshot.
/// </summary>
public class PaymentReviewAddress
{
    /// <summary>
    /// The country code.
    /// </summary>
    public string CountryCode { get; set; }

    /// <summary>
    /// The state code.
    /// </summary>
    public string StateCode { get; set; }

    /// <summary>
    /// The city.
    /// </summary>
    public string City { get; set; }
}
