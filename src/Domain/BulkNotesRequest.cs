using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// One order's add-Note row for the bulk notes step: the order note and any per-shipment comments.
/// </summary>
public class BulkNotesRequest
{
    #region Ctor

    /// <summary>
    /// Shipments starts empty, so a request that carries only an order note can be iterated without
    /// a null check. The public setter can still replace it.
    /// </summary>
    public BulkNotesRequest()
    {
        Shipments = new List<BulkShipmentNoteRequest>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The order the note is added to.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// The order note.
    /// </summary>
    public string NewNote { get; set; }

    /// <summary>
    /// The per-shipment comments the admin typed.
    /// </summary>
    public List<BulkShipmentNoteRequest> Shipments { get; set; }

    #endregion
}
