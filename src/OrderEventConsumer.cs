using System.Threading.Tasks;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

using Nop.Core.Domain.Orders;
using Nop.Services.Configuration;
using Nop.Services.Events;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    /// <summary>
    /// Subscribed to nopCommerce's OrderPlacedEvent. This fires after an order
    /// has been placed — it does NOT gate the order.
    /// 
    /// Its only job: read the AVS response held in the PaymentResultAccessor
    /// for this order's Guid and save it. Order placement itself is never
    /// blocked or affected.
    /// </summary>
    public class OrderEventConsumer : IConsumer<OrderPlacedEvent>
    {
        #region Fields

        private readonly ZENDATRALogger _logger;
        private readonly IAvsResultService _avsResultService;
        private readonly ISettingService _settingService;
        private readonly PaymentResultAccessor _paymentResultAccessor;

        #endregion

        #region Ctor

        public OrderEventConsumer(ZENDATRALogger zendatraLogger,
            IAvsResultService avsResultService,
            ISettingService settingService,
            PaymentResultAccessor paymentResultAccessor)
        {
            _logger                 = zendatraLogger;
            _avsResultService       = avsResultService;
            _settingService         = settingService;
            _paymentResultAccessor  = paymentResultAccessor;
        }

        #endregion

        #region Methods

        public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
        {
            BulkOrderProcessingSettings settings = null;

            try
            {
                var order = eventMessage?.Order;
                if (order == null)
                    return;

                // No stored AVS result for this order → nothing to write.
                if (_paymentResultAccessor == null ||
                    !_paymentResultAccessor.TryGet(order.OrderGuid, out (string streetResult, string zipResult) avsResult))
                    return;

                settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();

                // If the admin turned the feature off, drop the result silently.
                if (!settings.Enabled || !settings.CaptureAvsAtCheckout)
                    return;

                await _avsResultService.SaveFromCheckoutAsync(order, avsResult.streetResult, avsResult.zipResult);

                if (settings.showDebugInfo)
                    await _logger.LogMessageAsync(
                        $"AVS result captured for order {order.OrderGuid}: {order.CustomOrderNumber}. AvsStreet={avsResult.streetResult}, AvsZip={avsResult.zipResult}");
            }
            catch (Exception ex)
            {
                // Swallowed — NEVER rethrow. AVS logging is secondary to the
                // order itself completing.
                try
                {
                    if (settings?.showDebugInfo == true)
                        await _logger.LogMessageAsync("OrderEventConsumer error: " + ex.Message);
                }
                catch { /* Logging failure must never propagate either. */ }
            }
        }

        #endregion
    }
}
