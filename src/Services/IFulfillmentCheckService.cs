using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Checks which order items could be fulfilled and which could not
    /// </summary>
    public interface IFulfillmentCheckService
    {
        /// <summary>
        /// Checks in stock, quantity, backorder and preorder position of all non shipped items
        /// </summary>
        /// <remarks>
        /// detailed runs the full backorder and precise preorder stock query and is meant for a single order;
        /// the batch query runs the cheap stock check first and only escalates the rest on a shortage
        /// </remarks>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<IDictionary<int, FulfillmentResult>> CheckAsync(IList<Order> orders, bool detailed = false);
    }
}
