// Stand-in for nopCommerce (written from the plug-in's calls): shipment events.
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// Published after a shipment is created.
/// </summary>
public partial class ShipmentCreatedEvent
{
    public ShipmentCreatedEvent(Shipment shipment)
    {
    }
}

/// <summary>
/// Published after a shipment's tracking number is set.
/// </summary>
public partial class ShipmentTrackingNumberSetEvent
{
    public ShipmentTrackingNumberSetEvent(Shipment shipment)
    {
    }
}
