/*
 * Record grouping one order's id and custom number with its notes and shipment entries.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

public record BulkNotesModel
{
    /// <summary>
    /// Both lists start empty rather than null, so entries can be added straight after
    /// construction.
    /// </summary>
    public BulkNotesModel()
    {
        OrderNotes = new List<BulkNoteModel>();
        Shipments = new List<BulkNotesShipmentModel>();
    }

    public int OrderId { get; set; }
    public string CustomOrderNumber { get; set; }
    public IList<BulkNoteModel> OrderNotes { get; set; }
    public IList<BulkNotesShipmentModel> Shipments { get; set; }
}
