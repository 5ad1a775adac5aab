/*
 * Wraps the platform payment service so that, after an ordinary or recurring payment, the AVS and
 * CVV2 codes of a successful payment are recorded against the order's GUID in a
 * PaymentResultAccessor. Each override awaits the base call, passes the request and result to one
 * helper, and returns the base result unchanged.
 */
using System.Threading.Tasks;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    public class BulkPaymentService : PaymentService
    {
        /// <summary>
        /// Receives the codes; the helper calls it with ?. so a null accessor just skips recording.
        /// </summary>
        private readonly PaymentResultAccessor paymentResultAccessor;
        public BulkPaymentService(
            ICustomerService customerService,
            IPaymentPluginManager paymentPluginManager,
            IPriceCalculationService priceCalculationService,
            PaymentSettings paymentSettings,
            Nop.Core.Domain.Orders.ShoppingCartSettings shoppingCartSettings,
            PaymentResultAccessor accessor)
            : base(
                customerService,
                paymentPluginManager,
                priceCalculationService,
                paymentSettings,
                shoppingCartSettings)
        {
            paymentResultAccessor = accessor;
        }
        private void StorePaymentResult(ProcessPaymentRequest request, ProcessPaymentResult paymentResult)
        {
            // Any exception from recording is swallowed by the empty catch, so it cannot change
            // the payment result the caller gets.
            try
            {
                // Failed payments or a null request or result store nothing.
                if (request == null || paymentResult == null || !paymentResult.Success)
                {
                    return;
                }

                // Storing needs just one code, so AVS "Y" with a blank CVV2 is still recorded;
                // both blank stores nothing.
                if (string.IsNullOrWhiteSpace(paymentResult.AvsResult) &&
                    string.IsNullOrWhiteSpace(paymentResult.Cvv2Result))
                {
                    return;
                }

                paymentResultAccessor?.Set(
                    request.OrderGuid,
                    paymentResult.AvsResult,
                    paymentResult.Cvv2Result);
            }
            catch
            {
            }
        }

        public async override Task<ProcessPaymentResult> ProcessPaymentAsync(
            ProcessPaymentRequest processPaymentRequest)
        {
            ProcessPaymentResult result =
                await base.ProcessPaymentAsync(processPaymentRequest);

            // Runs only after the base call completes, so the gateway's outcome is known.
            StorePaymentResult(processPaymentRequest, result);

            return result;
        }

        public async override Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(
            ProcessPaymentRequest processPaymentRequest)
        {
            ProcessPaymentResult result =
                await base.ProcessRecurringPaymentAsync(processPaymentRequest);

            StorePaymentResult(processPaymentRequest, result);

            return result;
        }
    }
}
