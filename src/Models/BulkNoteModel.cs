/*
 * Record holding one note's id, the id of its shipment, and optional text, author and creation
 * time.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

public record BulkNoteModel
{
    public int Id { get; set; }
    public int ShipmentId { get; set; }
    public string? Text { get; set; }
    public string? Author { get; set; }
    public DateTime? CreatedOn { get; set; }
}
