/*
 * Pages the non-deleted orders of one customer, newest first with the higher id first on equal
 * times. Each order becomes a grid row with localized statuses, payment method name, store name, a
 * creation date in user time and a formatted total.
 */
using System.Linq.Expressions;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

public partial class BulkActionModelFactory
{
    public async Task<BulkCustomerOrderListModel> PrepareOrdersModelAsync(BulkCustomerOrderSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // A zero or negative customer id yields an empty page, because the query also requires a
        // positive id. The grid's page number is 1-based, hence Page - 1 as the page index.
        var customerId = searchModel.CustomerId;
        //get orders
        var orders = await _orderRepository.Table.Where(o => !o.Deleted && o.CustomerId == customerId && customerId > 0)
            .OrderByDescending(o => o.CreatedOnUtc)
            .ThenByDescending(o => o.Id).ToPagedListAsync(searchModel.Page - 1, searchModel.PageSize);

        var stores = await _storeService.GetAllStoresAsync();
        // Stores are loaded once for the whole page; an order whose store id is not among them
        // gets a null store name.
        var storeDictionary = stores.ToDictionary(store => store.Id, store => store.Name);

        var rows = new List<BulkCustomerOrderModel>();
        foreach (var order in orders)
        {
            var row = new BulkCustomerOrderModel
            {
                Id = order.Id,
                CustomOrderNumber = order.CustomOrderNumber,
                OrderStatusId = order.OrderStatusId,
                OrderStatus = await GetEnumNameAsync(order.OrderStatus),
                PaymentStatus = await GetEnumNameAsync(order.PaymentStatus),
                ShippingStatus = await GetEnumNameAsync(order.ShippingStatus),
                PaymentMethod = await GetPaymentMethodNameAsync(order.PaymentMethodSystemName),
                StoreName = storeDictionary.GetValueOrDefault(order.StoreId),
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(order.CreatedOnUtc, DateTimeKind.Utc),
                OrderTotal = await _priceFormatter.FormatPriceAsync(order.OrderTotal, true, false)
            };

            rows.Add(row);
        }

        //prepare list model
        return new BulkCustomerOrderListModel().PrepareToGrid(searchModel, orders, () => rows);
    }
}
