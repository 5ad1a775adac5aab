using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories
{
    /// <summary>
    /// Represents the bulk action model factory
    /// </summary>
    public partial class BulkActionModelFactory
    {
        #region Utils

        /// <summary>
        /// Returns the identifiers of the orders (those that require shipping) that have
        /// at least one shippable order item whose whole quantity is already in shipments.
        /// Orders and order items are processed in chunks of 1000 identifiers.
        /// </summary>
        public async Task<HashSet<int>> GetOrdersWithItemsInShipmentsAsync(IList<Order> orders)
        {

            var result = new HashSet<int>();

            var shippableOrders = orders.Where(order => order.ShippingStatus != ShippingStatus.ShippingNotRequired);

            foreach (var orderIdChunk in shippableOrders.Select(order => order.Id).Distinct().Chunk(1000))
            {
                var orderIds = orderIdChunk.ToArray();
                // Expression tree (Queryable) instead of (Enumerable) so the query
                // is translated to SQL server-side - no sequence materialization.
                var orderItemsQuery = from orderItem in _orderItemRepository.Table
                                      join product in _productRepository.Table on orderItem.ProductId equals product.Id
                                      where orderIds.Contains(orderItem.OrderId) && product.IsShipEnabled
                                      select new { id = orderItem.Id, orderItem.OrderId, orderItem.Quantity };
                var orderItems = await orderItemsQuery.ToListAsync();
                if (orderItems.Count != 0)
                {
                    var inShipments = new Dictionary<int, int>();
                    foreach (var itemIdChunk in orderItems.Select(item => item.id).Chunk(1000))
                    {
                        var itemIds = itemIdChunk.ToArray();
                        // Expression tree again: SQL GROUP BY / SUM rather than in-memory grouping.
                        foreach (var item in await _shipmentItemRepository.Table.Where(shipmentItem => itemIds.Contains(shipmentItem.OrderItemId)).GroupBy(shipmentItem => shipmentItem.OrderItemId).Select(g => new { id = g.Key, total = g.Sum(shipmentItem => shipmentItem.Quantity) }).ToListAsync())
                        {
                            inShipments[item.id] = item.total;
                        }
                    }
                    foreach (var item in orderItems)
                    {
                        if (inShipments.TryGetValue(item.id, out var shipped) && shipped >= item.Quantity)
                            result.Add(item.OrderId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the identifiers of the orders (those that require shipping) that have
        /// at least one shippable order item whose quantity is not yet wholly in shipments.
        /// </summary>
        public async Task<HashSet<int>> GetOrdersWithItemsToAddAsync(IList<Order> orders)
        {
            var result = new HashSet<int>();

            foreach (var order in orders.Where(order => order.ShippingStatus != ShippingStatus.ShippingNotRequired))
            {
                foreach (var orderItem in await _orderService.GetOrderItemsAsync(order.Id, isShipEnabled: true))
                {
                    if (await _orderService.GetTotalNumberOfItemsCanBeAddedToShipmentAsync(orderItem) > 0)
                    {
                        result.Add(order.Id);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the localized text of the plugin resource with the given key
        /// </summary>
        private async Task<string> GetPluginResourceAsync(string key)
        {
            return await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.LocaleKeyPrefix + key);
        }
        #endregion
    }
}
