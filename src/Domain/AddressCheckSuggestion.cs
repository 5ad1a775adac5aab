/*
 * One suggested address, mapped to camelCase JSON names by JsonProperty attributes; state and
 * country appear both as nullable ids and as text codes.
 */
using Newtonsoft.Json;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// One normalization suggestion of an address check; serialized with the suggestion list.
/// </summary>
public class AddressCheckSuggestion
{
    #region Properties

    [JsonProperty("address1")]
    public string Address1 { get; set; }

    [JsonProperty("address2")]
    public string Address2 { get; set; }

    [JsonProperty("city")]
    public string City { get; set; }

    /// <summary>
    /// Nullable so a suggestion without a state id serializes as null rather than zero.
    /// </summary>
    [JsonProperty("stateProvinceId")]
    public int? StateProvinceId { get; set; }

    [JsonProperty("stateAbbreviation")]
    public string StateAbbreviation { get; set; }

    [JsonProperty("zipPostalCode")]
    public string ZipPostalCode { get; set; }

    [JsonProperty("countryId")]
    public int? CountryId { get; set; }

    [JsonProperty("countryCode")]
    public string CountryCode { get; set; }

    [JsonProperty("text")]
    public string Text { get; set; }

    #endregion
}
