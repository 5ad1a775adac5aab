using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// One order's add-Shipment row for the bulk shipments step.
/// </summary>
public class BulkShipmentRequest
{
    #region Ctor

    /// <summary>
    /// Items starts empty, so a posted row with no lines gives an empty list rather than null. Ship
    /// and Deliver are independent flags, so a row may set Deliver without Ship.
    /// </summary>
    public BulkShipmentRequest()
    {
        Items = new List<BulkShipmentItemRequest>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The order the shipment is added to.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// The tracking number.
    /// </summary>
    public string TrackingNumber { get; set; }

    /// <summary>
    /// The shipment-level comment.
    /// </summary>
    public string AdminComment { get; set; }

    /// <summary>
    /// True marks the shipment shipped.
    /// </summary>
    public bool Ship { get; set; }

    /// <summary>
    /// True marks the shipment delivered.
    /// </summary>
    public bool Deliver { get; set; }

    /// <summary>
    /// True notifies the customer.
    /// </summary>
    public bool NotifyCustomer { get; set; }

    /// <summary>
    /// The order lines the admin put in the shipment.
    /// </summary>
    public List<BulkShipmentItemRequest> Items { get; set; }

    #endregion
}
