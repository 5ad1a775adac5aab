/*
 * Builds one grid page of shipment rows for the bulk order screen. The query starts from orders
 * that are neither soft-deleted nor for pickup in store. The search model's status, store, date
 * and text filters narrow it before it is paged, newest first. Everything the rows need
 * (addresses, countries and states, store names, order counts, shipments, notes, address checks)
 * is loaded once for the current page, so the row loop reads dictionaries and sets instead of
 * querying per order.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core.Domain.Orders;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Prepare bulk order action models.
/// </summary>
public partial class BulkActionModelFactory
{
    #region Methods

    public async Task<BulkShipmentListModel> PrepareBulkShipmentListModelAsync(BulkShipmentSearchModel searchModel)
    {
        // A null search model fails at once with ArgumentNullException, before any query is built.
        ArgumentNullException.ThrowIfNull(searchModel);

        var query = _orderRepository.Table
            .Where(order => !order.Deleted && !order.PickupInStore);

        // Paging comes after all three filters so the grid's total count and page numbers describe
        // the filtered set.
        query = FilterByStatuses(query, searchModel.OrderStatusId, searchModel.PaymentStatusId, searchModel.ShippingStatusId);
        query = await FilterOrdersAsync(query, searchModel.StoreId, searchModel.StartDate, searchModel.EndDate);
        query = FilterBySearch(query, searchModel.SearchOrderNumber, searchModel.SearchBillingAddress, searchModel.SearchShippingAddress, searchModel.SearchNotes);

        // Id breaks ties between orders with the same creation time, which keeps rows from
        // shifting between pages. The search model's Page is 1-based and ToPagedListAsync is
        // 0-based, so Page 3 with PageSize 20 gives index 2 and skips 40 orders.
        var orders = await query
            .OrderByDescending(order => order.CreatedOnUtc)
            .ThenByDescending(order => order.Id)
            .ToPagedListAsync(searchModel.Page - 1, searchModel.PageSize);

        // Filled once for the whole page; its Addresses, CountryNames and StateProvinces serve
        // both the billing and the shipping lines of every row.
        var paymentContext = new PaymentRowContext();
        await PreparePaymentRowContextAsync(paymentContext, orders);

        var stores = await _storeService.GetAllStoresAsync();
        var storeNames = stores.ToDictionary(store => store.Id, store => store.Name);
        // Counted for this page's customers only; a customer missing from the result shows
        // TotalOrders 0 through GetValueOrDefault.
        var orderCounts = await GetOrderCountByCustomerIdsAsync(orders.Select(order => order.CustomerId));
        var shipmentsByOrderId = await PrepareShipmentInfoModelsAsync(orders);
        var ordersWithItemsToAdd = await GetOrdersWithItemsToAddAsync(orders);
        var noShippingAddressText = await _localizationService.GetResourceAsync("Plugins.MelveVo.BulkOrderProcessingOnline.Payment.Shipping.NoAddress");
        var notesByOrderId = await PrepareCompactNotesAsync(orders);

        var addressCheckContext = await PrepareAddressCheckContextAsync(orders);
        var rows = new List<BulkShipmentModel>();
        foreach (var order in orders)
        {
            // When the billing address is not in the context, billingAddress stays null, which
            // gives a null e-mail and phone and, since " ".Trim() is empty, an empty full name.
            paymentContext.Addresses.TryGetValue(order.BillingAddressId, out var billingAddress);
            var shippingAddress = GetShippingAddress(order, paymentContext);
            var addressCheck = GetAddressCheckState(order, shippingAddress, addressCheckContext);
            var notes = notesByOrderId.GetValueOrDefault(order.Id);

            // Shipments and Notes fall back to empty lists so the grid never gets null
            // collections; ShippingInfo carries the localized no-address text only when no
            // shipping address was found.
            rows.Add(new BulkShipmentModel
            {
                Id = order.Id,
                CustomOrderNumber = order.CustomOrderNumber,
                OrderStatusId = order.OrderStatusId,
                OrderStatus = await GetEnumNameAsync(order.OrderStatus),
                PaymentStatusId = order.PaymentStatusId,
                PaymentStatus = await GetEnumNameAsync(order.PaymentStatus),
                ShippingStatusId = order.ShippingStatusId,
                ShippingStatus = await GetEnumNameAsync(order.ShippingStatus),
                CustomerId = order.CustomerId,
                CustomerEmail = billingAddress?.Email,
                CustomerFullName = $"{billingAddress?.FirstName} {billingAddress?.LastName}".Trim(),
                BillingLines = GetAddressLines(billingAddress, paymentContext.CountryNames, paymentContext.StateProvinces),
                BillingPhone = billingAddress?.PhoneNumber,
                ShippingLines = GetAddressLines(shippingAddress, paymentContext.CountryNames, paymentContext.StateProvinces),
                ShippingPhone = shippingAddress?.PhoneNumber,
                ShippingMethod = order.ShippingMethod,
                ShippingInfo = shippingAddress is null ? noShippingAddressText : null,
                TotalOrders = orderCounts.GetValueOrDefault(order.CustomerId),
                StoreName = storeNames.GetValueOrDefault(order.StoreId),
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(order.CreatedOnUtc, DateTimeKind.Utc),
                OrderTotal = await _priceFormatter.FormatPriceAsync(order.OrderTotal, true, false),
                Shipments = shipmentsByOrderId.GetValueOrDefault(order.Id) ?? [],
                Notes = notes.Notes ?? [],
                MoreNotes = notes.HiddenNotesCount,
                CanAddShipment = ordersWithItemsToAdd.Contains(order.Id),
                AddressCheckId = addressCheck.Id,
                AddressCheckText = addressCheck.Text,
                AddressCheckMessage = addressCheck.Message,
                AddressHasSuggestions = addressCheck.HasSuggestions
            });
        }

        // PrepareToGrid takes the paging totals from the paged list and the row data from the
        // callback.
        return new BulkShipmentListModel().PrepareToGrid(searchModel, orders, () => rows);
    }

    #endregion
}
