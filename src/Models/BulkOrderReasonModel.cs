/*
 * Record holding one reason's text together with an integer level.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

public record BulkOrderReasonModel
{
    public string Text { get; set; }
    public int Level { get; set; }
}
