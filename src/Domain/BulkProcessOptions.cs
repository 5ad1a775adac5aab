namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// Bulk-select criteria for the bulk processing page.
/// </summary>
public class BulkProcessOptions
{
    #region Properties

    /// <summary>
    /// The batch id.
    /// </summary>
    public string BatchId { get; set; }

    /// <summary>
    /// Optional widening to include incomplete orders.
    /// </summary>
    public bool IncludeIncomplete { get; set; }

    #endregion
}
