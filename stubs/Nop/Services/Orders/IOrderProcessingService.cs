// Stand-in for nopCommerce (written from the plug-in's calls): order processing contract.
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;

namespace Nop.Services.Orders;

/// <summary>
/// Payment and shipping steps of an order.
/// </summary>
public partial interface IOrderProcessingService
{
    Task<bool> CanCaptureAsync(Order order);

    Task<IList<string>> CaptureAsync(Order order);

    Task<bool> CanVoidAsync(Order order);

    Task<IList<string>> VoidAsync(Order order);

    Task ShipAsync(Shipment shipment, bool notifyCustomer);

    Task ReadyForPickupAsync(Shipment shipment, bool notifyCustomer);

    Task DeliverAsync(Shipment shipment, bool notifyCustomer);
}
