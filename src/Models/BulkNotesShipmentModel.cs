/*
 * Record pairing a shipment id with an optional tracking number and admin comment.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

public record BulkNotesShipmentModel
{
    public int ShipmentId { get; set; }
    public string? TrackingNumber { get; set; }
    public string? AdminComment { get; set; }
}
