using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

/// <summary>
/// Model representing address suggestions for customer orders.
/// </summary>
public record BulkAddressSuggestionsModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BulkAddressSuggestionsModel"/> class.
    /// </summary>
    public BulkAddressSuggestionsModel()
    {
        // Both lists start empty rather than null, so an order with no address lines or no
        // suggestions can be enumerated without null checks. The setters can still assign null
        // later.
        CurrentLines = [];
        Suggestions = [];
    }

    /// <summary>
    /// Gets or sets the ID of the order.
    /// </summary>
    public int OrderId { get; set; }
    /// <summary>
    /// Gets or sets the custom order number.
    /// </summary>
    public string CustomOrderNumber { get; set; }
    /// <summary>
    /// Gets or sets the current address lines.
    /// </summary>
    public IList<string> CurrentLines { get; set; }
    /// <summary>
    /// Gets or sets the result message of the validation.
    /// </summary>
    public string Message { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the address has been changed.
    /// </summary>
    public bool Changed { get; set; }
    /// <summary>
    /// Gets or sets the address suggestions.
    /// </summary>
    public IList<AddressCheckSuggestion> Suggestions { get; set; }
}
