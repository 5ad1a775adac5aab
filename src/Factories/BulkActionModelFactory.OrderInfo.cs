/*
 * Builds per-order detail blocks for a batch of orders. It reuses the payments grid rows for
 * payment, address and verdict data, then adds customer name and email, shipments, checkout
 * attributes, line items and a totals list. Settings and the row context are loaded once, and rows
 * for all orders are built in one call that also computes their reviews. Each order is then
 * expanded with per-item product lookups. Amounts follow each order's own tax display type.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Represents the bulk order action model factory
/// </summary>
public partial class BulkActionModelFactory
{
    #region Methods

    /// <summary>
    /// Prepare the order information list model
    /// </summary>
    /// <param name="orders">Orders</param>
    /// <returns>Order information list</returns>
    public virtual async Task<IList<BulkOrderInfoModel>> PrepareBulkOrderInfoListModelAsync(IList<Order> orders)
    {
        ArgumentNullException.ThrowIfNull(orders);

        var orderInfoList = new List<BulkOrderInfoModel>();
        // An empty batch returns an empty list before loading settings or rows.
        if (!orders.Any())
            return orderInfoList;

        var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
        var rowContext = await LoadRowContextAsync(orders, settings);
        // Passing null reviews makes the row builder review every order itself.
        var paymentRows = await PreparePaymentRowsAsync(orders, rowContext, null, settings);

        // The row builder returns one row per order, so the lookup below finds every order. The
        // orders must have distinct ids, since ToDictionary throws on a repeated key.
        var paymentRowsByOrderId = paymentRows.ToDictionary(row => row.Id);

        var shipmentsByOrderId = await PrepareShipmentInfoModelsAsync(orders);
        // Customers are fetched in one call for the distinct ids. A customer that is not returned
        // leaves name and email to the fallbacks below.
        var customers = await _customerService.GetCustomersByIdsAsync(orders.Select(order => order.CustomerId).Distinct().ToArray());
        var customersById = customers.ToDictionary(customer => customer.Id);

        var subtotalText = await GetPluginResourceAsync("avProducts");
        var subTotalDiscountText = await GetPluginResourceAsync("avDiscount");
        var shippingText = await GetPluginResourceAsync("avShipping");
        var paymentMethodAdditionalFeeText = await GetPluginResourceAsync("avPaymentMethodAdditionalFee");
        var taxText = await GetPluginResourceAsync("avTax");
        var orderDiscountText = await GetPluginResourceAsync("avOrderDiscount");
        var orderTotalText = await _localizationService.GetResourceAsync("avOrderTotal");
        var refundedAmountText = await _localizationService.GetResourceAsync("avRefund");

        foreach (var order in orders)
        {
            var payment = paymentRowsByOrderId[order.Id];
            // Item prices, subtotal, subtotal discount, shipping and the payment fee follow this
            // flag; tax, order discount and refund have a single amount.
            var displayInclTax = order.CustomerTaxDisplayType == TaxDisplayType.IncludingTax;

            // Checkout attributes become trimmed plain text, or null when blank. An order with no
            // shipment info gets an empty list.
            var orderInfo = new BulkOrderInfoModel
            {
                Payment = payment,
                CheckoutAttributes = string.IsNullOrWhiteSpace(order.CheckoutAttributeDescription)
                    ? null
                    : _htmlFormatter.ConvertHtmlToPlainText(order.CheckoutAttributeDescription, true, true)?.Trim(),
                Shipments = shipmentsByOrderId.GetValueOrDefault(order.Id) ?? []
            };

            if (customersById.TryGetValue(order.CustomerId, out var customer))
            {
                orderInfo.CustomerName = await _customerService.GetCustomerFullNameAsync(customer);
                orderInfo.CustomerEmail = customer.Email;
            }

            // A blank customer name falls back to the first billing address line, and a blank
            // email falls back to the billing email.
            if (string.IsNullOrWhiteSpace(orderInfo.CustomerName))
                orderInfo.CustomerName = payment.BillingLines.FirstOrDefault();

            if (string.IsNullOrWhiteSpace(orderInfo.CustomerEmail))
                orderInfo.CustomerEmail = payment.BillingEmail;

            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);

            foreach (var orderItem in orderItems)
            {
                // A product that is not found is shown by its id, with no SKU.
                var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
                var item = new BulkOrderInfoItemModel
                {
                    Name = product is null
                        ? $"Product ID: {orderItem.ProductId}"
                        : await _localizationService.GetLocalizedAsync(product, product => product.Name),
                    Sku = product is null
                        ? null
                        : await _productService.FormatSkuAsync(product, orderItem.AttributesXml),
                    UnitPrice = await FormatPriceAsync(displayInclTax
                        ? orderItem.UnitPriceInclTax
                        : orderItem.UnitPriceExclTax),
                    Quantity = orderItem.Quantity,
                    Total = await FormatPriceAsync(displayInclTax
                        ? orderItem.PriceInclTax
                        : orderItem.PriceExclTax)
                };

                if (!string.IsNullOrWhiteSpace(orderItem.AttributeDescription))
                {
                    // Attribute HTML is turned into plain text and split into one trimmed,
                    // non-empty entry per line.
                    item.Attributes = _htmlFormatter
                        .ConvertHtmlToPlainText(orderItem.AttributeDescription, true, true)
                        .Split('\n',
                            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .ToList();
                }

                orderInfo.Items.Add(item);
            }

            // Totals follow a fixed order: subtotal, subtotal discount, shipping, payment fee,
            // tax, order discount, total and refund. Each optional line appears only when its
            // amount is above zero, and the shipping line only when the order needs shipping.
            // Discounts are formatted as negatives, so a 5.00 discount shows as -5.00.
            orderInfo.Totals.Add((subtotalText, await FormatPriceAsync(
                displayInclTax ? order.OrderSubtotalInclTax : order.OrderSubtotalExclTax)));

            var subTotalDiscount = displayInclTax
                ? order.OrderSubTotalDiscountInclTax
                : order.OrderSubTotalDiscountExclTax;

            if (subTotalDiscount > decimal.Zero)
                orderInfo.Totals.Add((subTotalDiscountText, await FormatPriceAsync(-subTotalDiscount)));

            if (order.ShippingStatus != ShippingStatus.ShippingNotRequired)
                orderInfo.Totals.Add((shippingText, await FormatPriceAsync(
                    displayInclTax ? order.OrderShippingInclTax : order.OrderShippingExclTax)));

            var paymentMethodAdditionalFee = displayInclTax
                ? order.PaymentMethodAdditionalFeeInclTax
                : order.PaymentMethodAdditionalFeeExclTax;

            if (paymentMethodAdditionalFee > decimal.Zero)
                orderInfo.Totals.Add((paymentMethodAdditionalFeeText, await FormatPriceAsync(paymentMethodAdditionalFee)));

            if (order.OrderTax > decimal.Zero)
                orderInfo.Totals.Add((taxText, await FormatPriceAsync(order.OrderTax)));

            if (order.OrderDiscount > decimal.Zero)
                orderInfo.Totals.Add((orderDiscountText, await FormatPriceAsync(-order.OrderDiscount)));

            // The total reuses the string already formatted on the payment row.
            orderInfo.Totals.Add((orderTotalText, payment.OrderTotal));

            if (order.RefundedAmount > decimal.Zero)
                orderInfo.Totals.Add((refundedAmountText, await FormatPriceAsync(order.RefundedAmount)));

            orderInfoList.Add(orderInfo);
        }

        return orderInfoList;
    }

    #endregion
}
