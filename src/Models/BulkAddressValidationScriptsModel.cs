namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

/// <summary>
/// Model containing script parameters for bulk address validation.
/// </summary>
public record BulkAddressValidationScriptsModel
{
    /// <summary>
    /// Gets or sets the name of the grid associated with the bulk address validation.
    /// </summary>
    public string GridName { get; set; }
    /// <summary>
    /// Gets or sets the ID of the button associated with the bulk address validation.
    /// </summary>
    public string ButtonId { get; set; }
    /// <summary>
    /// Gets or sets the ID of the alert associated with the bulk address validation.
    /// </summary>
    public string AlertId { get; set; }
    /// <summary>
    /// Gets or sets the chunk size for validation batches.
    /// </summary>
    public int ChunkSize { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the validation is available.
    /// </summary>
    public bool Available { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether action buttons are enabled.
    /// </summary>
    public bool ActionsEnabled { get; set; }
    /// <summary>
    /// Gets or sets the name of the JavaScript callback invoked when validation completes.
    /// </summary>
    public string DoneCallback { get; set; }
}
