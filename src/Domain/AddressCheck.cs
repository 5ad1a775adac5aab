/*
 * Holds the outcome of an address check for Newtonsoft.Json serialization under camelCase names;
 * the computed IsValid and IsNotValid flags stay out of the JSON and are derived only from Result.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// Result of an address check, serialized as JSON.
/// </summary>
public class AddressCheck
{
    #region Properties

    [JsonProperty("result")]
    public string Result { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("fingerprint")]
    public string Fingerprint { get; set; }

    [JsonProperty("checkedOnUtc")]
    public DateTime CheckedOnUtc { get; set; }

    [JsonProperty("suggestions")]
    public IList<AddressCheckSuggestion> Suggestions { get; set; } = new List<AddressCheckSuggestion>();

    /// <summary>
    /// Compares Result ignoring case, so "valid" or "VALID" also count; a null or other Result
    /// makes both flags false.
    /// </summary>
    [JsonIgnore]
    public bool IsValid => string.Equals(Result, "Valid", StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool IsNotValid => string.Equals(Result, "NotValid", StringComparison.OrdinalIgnoreCase);

    #endregion
}
