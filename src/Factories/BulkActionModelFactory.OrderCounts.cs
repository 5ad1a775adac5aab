/*
 * Counts non-deleted orders per customer in the database. Customer ids are grouped in chunks of at
 * most 1000, and each chunk's results are merged into one dictionary.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories
{
    /// <summary>
    /// Represents the bulk action model factory implementation
    /// </summary>
    public partial class BulkActionModelFactory
    {
        #region Methods

        /// <summary>
        /// Get the number of non-deleted orders for each customer
        /// </summary>
        /// <param name="customerIds">Customer IDs</param>
        /// <returns>Order count by customer ID</returns>
        private async Task<Dictionary<int, int>> GetOrderCountByCustomerIdsAsync(IEnumerable<int> customerIds)
        {
            var countsByCustomerId = new Dictionary<int, int>();

            // Ids of zero or below never reach the query. Duplicates are removed, so each id lands
            // in exactly one chunk.
            var distinctCustomerIds = customerIds
                .Where(id => id > 0)
                .Distinct();

            // Chunking bounds the id list sent with each query; for example, 2500 ids become
            // chunks of 1000, 1000 and 500.
            foreach (var customerIdChunk in distinctCustomerIds.Chunk(1000))
            {
                var ids = customerIdChunk.ToArray();

                var grouped = await _orderRepository.Table
                    .Where(o => !o.Deleted && ids.Contains(o.CustomerId))
                    .GroupBy(o => o.CustomerId)
                    .Select(g => new
                    {
                        CustomerId = g.Key,
                        Count = g.Count()
                    })
                    .ToListAsync();

                // A customer with no non-deleted orders gets no key; callers read that as 0
                // through GetValueOrDefault.
                foreach (var item in grouped)
                    countsByCustomerId[item.CustomerId] = item.Count;
            }

            return countsByCustomerId;
        }

        #endregion
    }
}
