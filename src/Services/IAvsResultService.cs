using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Persists and resolves the AVS and CVV2 checkout codes that drive the payment review score. Reads the
    /// credit card provider's own codes (custom values, transaction result, order note) through
    /// ICheckoutAvsProvider so the plugin does not depend on a payment plugin assembly.
    /// </summary>
    public interface IAvsResultService
    {
        #region Methods

        /// <summary>
        /// Save the AVS and CVV2 result of the credit card provider used for a checkout, validated against
        /// the code tables
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task SaveFromCheckoutAsync(Order order, string avs, string cvv2);

        /// <summary>
        /// Fill the saved codes from the payment provider for the orders that have none yet, per order AND
        /// per response column, so an order saved by an older version still resolves cvv2 even though its
        /// avs was already filled
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task EnsureCodesAsync(IList<Order> orders, IDictionary<int, BulkOrderData> orderData);

        /// <summary>
        /// Human readable description of an AVS (or, with isCvv, a CVV2) code for the order note
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<string> DescribeAsync(string code, bool isCvv = false);

        /// <summary>
        /// Check whether a (possibly multi character) AVS code hits the configured hold list
        /// </summary>
        bool IsHold(string code, BulkOrderProcessingSettings settings);

        /// <summary>
        /// Check whether a (possibly multi character) AVS code hits a configured MATCH list
        /// </summary>
        bool IsMatch(string code, BulkOrderProcessingSettings settings);

        #endregion
    }
}
