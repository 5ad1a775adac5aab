namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// The AVS / CVV2 codes gathered for one order: the raw code and its source, per kind.
/// </summary>
public class AvsCvvResult
{
    #region Properties

    /// <summary>
    /// The raw AVS code, null when none was found.
    /// </summary>
    public string AvsCode { get; set; }

    /// <summary>
    /// Where the AVS code was read from.
    /// </summary>
    public AvsSource AvsSource { get; set; }

    /// <summary>
    /// The raw CVV2 code, null when none was found.
    /// </summary>
    public string Cvv2Code { get; set; }

    /// <summary>
    /// Where the CVV2 code was read from.
    /// </summary>
    public AvsSource Cvv2Source { get; set; }

    /// <summary>
    /// True when both codes were found.
    /// </summary>
    public bool IsComplete => !string.IsNullOrEmpty(AvsCode) && !string.IsNullOrEmpty(Cvv2Code);

    /// <summary>
    /// True when neither code was found.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(AvsCode) && string.IsNullOrEmpty(Cvv2Code);

    #endregion
}
