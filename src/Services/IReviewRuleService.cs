using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Evaluates the review rules of an order and reports its approve, capture and payment state
    /// </summary>
    public interface IReviewRuleService
    {
        #region Methods

        /// <summary>
        /// Combined zip re-straightening check of the billing and shipping address, null when either zip is empty
        /// </summary>
        bool? GetZipMatch(Order order, Address billingAddress, Address shippingAddress, string billingCountryCode, string shippingCountryCode);

        /// <summary>
        /// Check whether an order should be put on review. The first Ip *Mismatch rule with a non empty
        /// reason wins (ip country or ip state against shipping address, zip against the ip-derived zip
        /// when the reversing option is on), doorsteps shipping skips the shipping-based rules, a missing
        /// doorsteps mark counts as blocked, and fulfillment and range rules run as configured
        /// </summary>
        /// <returns>The triggering rule and its reason text (empty when the order should stay visible)</returns>
        Task<ReviewResult> EvaluateAsync(Order order,
            BulkOrderData orderData,
            FulfillmentResult fulfillment,
            Address billingAddress,
            Address shippingAddress,
            string billingCountryCode,
            string shippingCountryCode,
            string billingStateCode,
            BulkOrderProcessingSettings settings);

        /// <summary>
        /// Check whether an order may be approved. Orders placed before the plugin installation are
        /// approvable only in full (paid and no backorder), current orders need the review flag cleared,
        /// an existing approval or a completed fully-paid review, and for paid orders the full-approval
        /// gate: no backorder, and the payment review verdict bottoms out at Bad
        /// </summary>
        /// <returns>True when the order may be approved, and the tooltip reason when it may not</returns>
        Task<(bool CanAssign, string Message)> GetApproveStateAsync(Order order, BulkOrderData orderData);
        
        /// <summary>
        /// Check whether an order may be captured
        /// </summary>
        /// <returns>True when the order may be captured, and the reason when it may not</returns>
        Task<(bool CanCapture, string Message)> GetCaptureStateAsync(Order order, bool supportCapture);

        /// <summary>
        /// Run the payment review for an order, the single source of truth for the payment verdicts
        /// </summary>
        /// <returns>The verdict the common card policy derives, empty when the payment method does not accept cards</returns>
        Task<PaymentReview> ReviewPaymentAsync(PaymentReviewData data, BulkOrderProcessingSettings settings);

        /// <summary>
        /// Resource key of the name of a payment verdict for the order note
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<string> GetVerdictNameAsync(PaymentVerdict verdict);

        #endregion
    }
}
