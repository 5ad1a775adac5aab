/*
 * Admin POST endpoints approve or unapprove one order through the bulk order processing service
 * and answer with JSON holding a success flag and a message, which is also raised as an admin
 * notification. Each action first turns away users acting as a vendor, then runs the plugin check,
 * which returns null to go on or a message to report. Approval sends a request with a fresh batch
 * id and reads a nullable outcome. Unapproval calls a method returning a flag and message pair,
 * and logs any exception it throws.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Infrastructure;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Controllers
{
    public class BulkOrderProcessingController : BaseAdminController
    {
        #region Fields
        private readonly IBulkOrderProcessingService _processingService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;
        private readonly IWorkContext _workContext;

        #endregion

        #region Ctor
        public BulkOrderProcessingController(
            IBulkOrderProcessingService processingService,
            ILocalizationService localizationService,
            ILogger logger,
            INotificationService notificationService,
            ISettingService settingService,
            IWorkContext workContext)
        {
            _processingService = processingService;
            _localizationService = localizationService;
            _logger = logger;
            _notificationService = notificationService;
            _settingService = settingService;
            _workContext = workContext;
        }
        #endregion

        #region Utilities

        /// <summary>
        /// True when the signed-in user acts for a vendor; both actions call this first and stop
        /// with a restriction message.
        /// </summary>
        private async Task<bool> CheckIfCurrentVendorAsync()
        {
            return await _workContext.GetCurrentVendorAsync() != null;
        }

        /// <summary>
        /// Returns null when processing may go ahead, otherwise the text to show. The service's
        /// license check runs first and any non-null result it gives is returned as it stands, so a
        /// disabled setting is only reported once that check passes. Settings are loaded again on
        /// every call.
        /// </summary>
        private async Task<string> CheckIfPluginEnabledAsync()
        {
            var licenseCheckResult = await _processingService.CheckLicenseAsync();
            if (licenseCheckResult != null)
                return licenseCheckResult;

            var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
            if (!settings.Enabled)
                return await _localizationService.GetResourceAsync("Admin.Plugins.Misc.BulkOrderProcessing.PluginNotEnabled");

            return null;
        }
        /// <summary>
        /// The same text goes both to the page notification and to the JSON body. A null or empty
        /// message skips the notification, but the JSON still carries the flag.
        /// </summary>
        private IActionResult BulkActionResult(bool success, string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                if (success)
                {
                    _notificationService.SuccessNotification(message);
                }
                else
                {
                    _notificationService.ErrorNotification(message);
                }
            }

            return Json(new
            {
                success = success,
                message = message
            });
        }
        #endregion
        [HttpPost]
        [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
        [CheckPermission(StandardPermission.Orders.ORDERS_CREATE_EDIT_DELETE)]
        public async Task<IActionResult> ApproveOrder(int orderId)
        {
            string licenseCheckMessage;
            // Running the vendor check before the plugin check means a vendor user gets the
            // restriction message even when the plugin is disabled.
            if (await CheckIfCurrentVendorAsync())
            {
                licenseCheckMessage = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.BulkOrderProcessing.CurrentVendorsRestricted");
                return BulkActionResult(false, licenseCheckMessage);
            }

            licenseCheckMessage = await CheckIfPluginEnabledAsync();
            if (licenseCheckMessage != null)
            {
                return BulkActionResult(false, licenseCheckMessage);
            }

            // Each call gets a new GUID string as its batch id, so a single approval is handled as
            // its own one-order batch, with incomplete orders left out.
            var result = await _processingService.ProcessOrderAsync(
                new Domain.BulkOrderRequest { OrderId = orderId, Approve = true },
                new Domain.BulkProcessOptions { BatchId = Guid.NewGuid().ToString(), IncludeIncomplete = false });

            // Approve is nullable, so a missing outcome is compared as the enum's default value
            // instead of throwing.
            if (result.Approve.GetValueOrDefault() == Domain.BulkResult.Success)
            {
                var localizedMessage = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.BulkOrderProcessing.ModelMessages.ApproveSuccess");
                return BulkActionResult(true, localizedMessage);
            }

            // On failure the service messages are joined with a comma and space, so ["A", "B"]
            // becomes "A, B". An empty list gives an empty string, which shows no notification
            // while the JSON still reports failure.
            return BulkActionResult(false, string.Join(", ", result.Messages));
        }

        [HttpPost]
        [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
        [CheckPermission(StandardPermission.Orders.ORDERS_CREATE_EDIT_DELETE)]
        public async Task<IActionResult> UnapproveOrder(int orderId)
        {
            string licenseCheckMessage;
            if (await CheckIfCurrentVendorAsync())
            {
                licenseCheckMessage = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.BulkOrderProcessing.CurrentVendorsRestricted");
                return BulkActionResult(false, licenseCheckMessage);
            }

            licenseCheckMessage = await CheckIfPluginEnabledAsync();
            if (licenseCheckMessage != null)
            {
                return BulkActionResult(false, licenseCheckMessage);
            }

            // Only the unapprove call is guarded here. An exception is logged with the order id,
            // and its message is returned to the caller as the error text.
            try
            {
                // The service's own message is used only when ok is false. A success is reported
                // with a localized resource instead.
                var (ok, message) = await _processingService.UnapproveAsync(orderId);
                if (ok)
                {
                    licenseCheckMessage = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.BulkOrderProcessing.ModelMessages.UnApproveSucess");
                    return BulkActionResult(true, licenseCheckMessage);
                }
                else
                    return BulkActionResult(false, message);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"Unapprove action error. OrderId={orderId}", ex);
                return BulkActionResult(false, ex.Message);
            }
        }
    }
}
