// Stand-in for nopCommerce (written from the plug-in's calls): shipment tracker contract.
using Nop.Core.Domain.Shipping;

namespace Nop.Services.Shipping.Tracking;

/// <summary>
/// Tracks shipments of a carrier.
/// </summary>
public partial interface IShipmentTracker
{
    Task<string> GetUrlAsync(string trackingNumber, Shipment shipment = null);
}
