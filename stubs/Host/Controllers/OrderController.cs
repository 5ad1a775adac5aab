// Stand-in for the nopCommerce admin order edit page: the order, with the widgets of zone AdminWidgetZones.OrderDetailsBlock.
using HostApp.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Infrastructure;

namespace HostApp.Controllers;

/// <summary>
/// GET /Admin/Order/Edit/{id}
/// </summary>
public class OrderController : BaseAdminController
{
    #region Fields

    private readonly IAddressService _addressService;
    private readonly IEnumerable<IWidgetPlugin> _widgetPlugins;
    private readonly IOrderService _orderService;
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<Product> _productRepository;
    private readonly WidgetSettings _widgetSettings;

    #endregion

    #region Ctor

    public OrderController(IAddressService addressService,
        IEnumerable<IWidgetPlugin> widgetPlugins,
        IOrderService orderService,
        IRepository<Customer> customerRepository,
        IRepository<Product> productRepository,
        WidgetSettings widgetSettings)
    {
        _addressService = addressService;
        _widgetPlugins = widgetPlugins;
        _orderService = orderService;
        _customerRepository = customerRepository;
        _productRepository = productRepository;
        _widgetSettings = widgetSettings;
    }

    #endregion

    #region Utilities

    private async Task<string> FormatAddressAsync(int? addressId)
    {
        var address = await _addressService.GetAddressByIdAsync(addressId ?? 0);
        if (address == null)
            return null;

        return string.Join(", ", new[]
        {
            $"{address.FirstName} {address.LastName}".Trim(), address.Company, (await _addressService.FormatAddressAsync(address)).Address,
            address.Email, address.PhoneNumber
        }.Where(part => !string.IsNullOrWhiteSpace(part)));
    }

    /// <summary>
    /// The view components of the installed, active widget plug-ins for the zone
    /// </summary>
    private async Task<IList<Type>> GetWidgetViewComponentsAsync(string widgetZone)
    {
        var result = new List<Type>();
        foreach (var plugin in _widgetPlugins)
        {
            // Filters only by installed state, the active widget list and the zone. nopCommerce's
            // widget plugin manager also applies the plug-ins' store and customer role limits.
            if (plugin.PluginDescriptor?.Installed != true
                || !_widgetSettings.ActiveWidgetSystemNames.Contains(plugin.PluginDescriptor.SystemName)
                || !(await plugin.GetWidgetZonesAsync()).Contains(widgetZone, StringComparer.InvariantCultureIgnoreCase))
                continue;

            result.Add(plugin.GetWidgetViewComponent(widgetZone));
        }

        return result;
    }

    #endregion

    #region Methods

    public async Task<IActionResult> Edit(int id)
    {
        var order = await _orderService.GetOrderByIdAsync(id);
        if (order == null || order.Deleted)
            return NotFound($"Order {id} not found.");

        var customer = await _customerRepository.GetByIdAsync(order.CustomerId);
        var items = await _orderService.GetOrderItemsAsync(order.Id);
        // OrderModel carries only Id, unlike the nopCommerce order edit page, whose model factory
        // fills the whole model, so widgets in the zone that read other members get defaults.
        var model = new HostOrderEditModel
        {
            Order = HostOrderRow.From(order),
            CustomerEmail = customer?.Email,
            PaymentMethodSystemName = order.PaymentMethodSystemName,
            CustomerIp = order.CustomerIp,
            BillingAddress = await FormatAddressAsync(order.BillingAddressId),
            ShippingAddress = order.PickupInStore ? "Pickup in store" : await FormatAddressAsync(order.ShippingAddressId),
            Notifications = NotificationService.TakeNotifications(TempData),
            WidgetZone = AdminWidgetZones.OrderDetailsBlock,
            WidgetViewComponents = await GetWidgetViewComponentsAsync(AdminWidgetZones.OrderDetailsBlock),
            OrderModel = new OrderModel { Id = order.Id }
        };

        foreach (var item in items)
        {
            var product = await _productRepository.GetByIdAsync(item.ProductId);
            model.Items.Add((product?.Name, product?.Sku, item.Quantity, item.PriceInclTax));
        }

        return View("~/Views/HostAdmin/OrderEdit.cshtml", model);
    }

    #endregion
}
