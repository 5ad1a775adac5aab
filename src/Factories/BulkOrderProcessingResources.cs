namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Represents the locale resource names of the payments grid filters
/// </summary>
public static class BulkOrderProcessingResources
{
    /// <summary>
    /// Gets the resource name of the payment source filter item matching the orders without a payment source
    /// </summary>
    public static string PaymentSourceNone => "MelveVo.BulkOrderProcessing.Filters.PaymentSourceNone";

    /// <summary>
    /// Gets the resource name of the AVS filter item matching the orders on hold ({0} = the hold codes)
    /// </summary>
    public static string AvsFilterHold => "MelveVo.BulkOrderProcessing.Filters.AvsHold";

    /// <summary>
    /// Gets the resource name of the AVS filter item matching the orders without an AVS code
    /// </summary>
    public static string AvsFilterNone => "MelveVo.BulkOrderProcessing.Filters.AvsNone";

    /// <summary>
    /// Gets the resource name of the verdict filter item matching the orders with no concerns (any good verdict)
    /// </summary>
    public static string VerdictNone => "MelveVo.BulkOrderProcessing.Filters.VerdictNone";
}
