using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core.Domain.Orders;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Service interface
    /// </summary>
    public interface IBulkOrderProcessingService
    {
        #region Methods

        /// <returns>A task that represents the asynchronous operation</returns>
        Task<string> CheckLicenseAsync();

        /// <summary>
        /// Process one order from a bulk request. Local actions run first (approve, unapprove, capture,
        /// void, ship), then the order status is moved through the order processing workflow until it
        /// reaches the status the operator selected; processed orders then move to a fulfilled state and
        /// get a customer facing order note.
        /// </summary>
        /// <returns>The outcome basket shown by the client</returns>
        Task<BulkOrderResult> ProcessOrderAsync(BulkOrderRequest request, BulkProcessOptions options);

        /// <summary>
        /// Revert the approve flag of an order and reopen quantity and address review
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<(bool Success, string Error)> UnapproveAsync(int orderId);

        /// <summary>
        /// Capture the payment of one order through the order's own payment method (honors max captures
        /// and partially shipped orders)
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<BulkActionResult> CaptureOrderAsync(int orderId, string batchId);

        /// <summary>
        /// Void the payment of one order through the order's own payment method
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<BulkActionResult> VoidOrderAsync(int orderId, string batchId);

        /// <summary>
        /// Ship all products and quantities of one order still open for shipping (one shipment holds what
        /// is available and writes note detail lines for the rest); the customer notification follows the
        /// form checkbox and the merchant Notify customer setting, not the approve flag
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<BulkActionResult> ShipOrderAsync(int orderId, string batchId, bool notifyCustomer);

        /// <summary>
        /// Create a shipment the way the shipment detail page does (restricted to the selected products)
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<(bool Success, string Error, int ShipmentId)> AddShipmentAsync(BulkShipmentRequest request);

        /// <summary>
        /// Save the order and product notes and, optionally, fulfill and ship the order through the same
        /// bulk notes action used by the Notes dialog
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<(bool Success, string Error)> SaveNotesAsync(BulkNotesRequest request);

        /// <summary>
        /// Move an order to another status through the order processing workflow
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<BulkActionResult> ChangeOrderStatusAsync(int orderId, string batchId, OrderStatus orderStatus);

        #endregion
    }
}
