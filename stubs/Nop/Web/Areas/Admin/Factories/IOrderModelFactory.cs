// Stand-in for nopCommerce (written from the plug-in's calls): admin order model factory.
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Web.Areas.Admin.Models.Orders;

namespace Nop.Web.Areas.Admin.Factories;

/// <summary>
/// Prepares the admin order models.
/// </summary>
public interface IOrderModelFactory
{
    /// <summary>
    /// Prepares the form of a new shipment of the order: its shippable items with the quantity still to ship.
    /// </summary>
    /// <param name="model">Model to fill</param>
    /// <param name="shipment">Null (a new shipment)</param>
    /// <param name="order">Order</param>
    Task<ShipmentModel> PrepareShipmentModelAsync(ShipmentModel model, Shipment shipment, Order order);
}
