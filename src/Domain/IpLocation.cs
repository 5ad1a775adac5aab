namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// A provider-agnostic reading of where an IP comes from.
/// </summary>
public class IpLocation
{
    /// <summary>
    /// The ISO country code.
    /// </summary>
    public string CountryCode { get; set; }

    /// <summary>
    /// The region or state the provider names.
    /// </summary>
    public string Region { get; set; }

    /// <summary>
    /// The region code or state abbreviation.
    /// </summary>
    public string RegionCode { get; set; }

    /// <summary>
    /// The city the provider names.
    /// </summary>
    public string City { get; set; }

    /// <summary>
    /// The postal code the provider names.
    /// </summary>
    public string PostalCode { get; set; }
}
