using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Wrapper over the plugin's PluginBulkOrderData table, keeps it consistent with orders and notes
    /// </summary>
    public interface IBulkOrderDataService
    {
        #region Methods

        /// <summary>
        /// Rows for the given orders, missing rows are created non persistently
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<IDictionary<int, BulkOrderData>> GetByOrdersAsync(IList<Order> orders);

        /// <summary>
        /// Row for a single order, created non persistently when missing
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<BulkOrderData> GetByOrderAsync(Order order);

        /// <summary>
        /// Mark an order as approved and write an 'Approved for processing' note.
        /// Idempotent per transition, a second call for an approved order is a no-op
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SaveApprovalAsync(Order order, int customerId);

        /// <summary>
        /// Revert the approval. The first review removes the row and writes a 'Review requested' note,
        /// every later review only raises the review flag
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task RemoveApprovalAsync(Order order);

        /// <summary>
        /// Store the avs and cvv2 result returned by the credit card provider used for the order
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SaveCodesAsync(Order order, string avsCode, string cvv2Code, AvsSource source);

        /// <summary>
        /// Store the failure of the action for the order note
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SaveCaptureErrorAsync(Order order, string error);

        /// <summary>
        /// Mark an order note as written by the plugin with the right display type, and set its author
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task MarkAdminNoteAsync(OrderNote orderNote, string author);

        #endregion
    }
}
