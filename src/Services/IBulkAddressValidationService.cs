using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Usps validation service interface
    /// </summary>
    public interface IBulkAddressValidationService
    {
        #region Methods

        /// <summary>
        /// Whether any active usps address validation provider is configured
        /// </summary>
        Task<bool> IsAvailableAsync();

        /// <summary>
        /// Validate the billing and shipping address of an order against the usps web tools address
        /// standardization and save the result. batchId keys the per request agreement (and cache)
        /// </summary>
        /// <returns>The outcome shown by the client; an empty error on success</returns>
        Task<BulkActionResult> ValidateOrderAsync(int orderId, string batchId);

        /// <summary>
        /// Saved and current address check per order; an order without a validation is not in the result
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<IDictionary<int, AddressCheck>> GetChecksAsync(IList<int> orderIds);

        /// <summary>
        /// Address check of an order with the current shipping address fingerprint, drives the grid icon
        /// and the dialog status; never null, an unvalidated order gets an empty one
        /// </summary>
        Task<AddressCheck> GetCheckAsync(Order order);

        /// <summary>
        /// Resolved shipping address of the order (the shipping address, or the billing address when the
        /// flow is disabled, matching what the validation validates)
        /// </summary>
        Task<Address> GetShippingAddressAsync(Order order);

        /// <summary>
        /// Fingerprint of the normalized fields that are validated; addresses are only aligned while it
        /// matches the saved validation
        /// </summary>
        string GetFingerprint(Address address);

        /// <summary>
        /// Replace the shipping address of an order with a suggestion from its saved validation; the next
        /// validation of that address matches against the stored agreement and the latest usps result
        /// instead of only the weak cache
        /// </summary>
        /// <param name="orderId">Order identifier</param>
        /// <param name="index">Index of the suggestion in the saved suggestion list</param>
        /// <returns>The outcome: success flag and a translated message</returns>
        Task<(bool Success, string Message)> ApplySuggestionAsync(int orderId, int index);

        #endregion
    }
}
