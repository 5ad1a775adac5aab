/*
 * Renders the bulk order processing card inside the admin order details page. InvokeAsync checks a
 * series of gates in order: the current user is not a vendor, the plugin is enabled, both the
 * invoice and ship permissions are granted, the widget zone is the order details block, and the
 * order exists and is not deleted. Failing any gate returns empty content. Once all gates pass,
 * the factory builds the card model, and the component adds the edit permission, a read-only flag
 * taken from the license status and the customer's hide-block preference before rendering the card
 * view. Any exception yields empty content and is logged only when debug info is enabled.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Components
{
    [ViewComponent(Name = "BulkOrderProcessing")]
    public class BulkOrderProcessingViewComponent : NopViewComponent
    {
        #region Fields

        private readonly BulkOrderModelFactory _bulkOrderModelFactory;
        private readonly ZENDATRALogger _logger;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IOrderService _orderService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IWorkContext _workContext;
        private readonly TestDataPlugin _testDataPlugin;

        #endregion

        #region Ctor

        public BulkOrderProcessingViewComponent(BulkOrderModelFactory modelFactory, ZENDATRALogger zendatraLogger, IGenericAttributeService genericAttributeService, IOrderService orderService, IPermissionService permissionService, ISettingService settingService, IWorkContext workContext, TestDataPlugin vsn)
        {
            _bulkOrderModelFactory = modelFactory;
            _logger = zendatraLogger;
            _genericAttributeService = genericAttributeService;
            _orderService = orderService;
            _permissionService = permissionService;
            _settingService = settingService;
            _workContext = workContext;
            _testDataPlugin = vsn;
        }

        #endregion

        #region Methods

        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
        {
            // Declared outside the try so the catch block can read showDebugInfo; it stays null
            // when the failure happens before the settings load, and then nothing is logged.
            BulkOrderProcessingSettings settings = null;

            try
            {
                var currentVendor = await _workContext.GetCurrentVendorAsync();
                if (currentVendor != null)
                    // do not inject the block for vendors
                    return Content(string.Empty);

                settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
                if (!settings.Enabled)
                    // plugin is disabled
                    return Content(string.Empty);

                // the block requires both permissions
                var showWidget = await _permissionService.AuthorizeAsync(StandardPermission.Orders.ORDERS_INVOICE);
                // The ship permission is queried only after the invoice permission passes, so both
                // must be true for showWidget to stay true.
                if (showWidget)
                    showWidget = await _permissionService.AuthorizeAsync(StandardPermission.Orders.ORDERS_SHIP);

                if (!showWidget)
                    return Content(string.Empty);

                // String.Equals here is an ordinal, case-sensitive match; a null widgetZone throws
                // here, and the catch turns that into empty content.
                if (widgetZone.Equals(AdminWidgetZones.OrderDetailsBlock))
                {
                    // prepare model
                    if (additionalData is OrderModel { Id: not 0 } model)
                    {
                        var order = await _orderService.GetOrderByIdAsync(model.Id);
                        // Evaluates to false both for a missing order (null) and for a deleted
                        // one, so neither renders the card.
                        if (order?.Deleted == false)
                        {
                            var orderCardModel = await _bulkOrderModelFactory.PrepareOrderCardModelAsync(order);

                            // can modify settings
                            orderCardModel.CanEdit = await _permissionService.AuthorizeAsync(Infrastructure.BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS);
                            
                            // extra verification
                            var status = await _testDataPlugin.GetLicenseStatusAsync();
                            // Only the Expired and TrialExpired statuses make the card read-only;
                            // every other status, including Unregistered or BadProof, leaves it
                            // writable.
                            orderCardModel.ReadOnly = status == LicenseStatus.Expired || status == LicenseStatus.TrialExpired;

                            // Per-customer preference stored as a generic attribute on the current
                            // customer and handed to the view through ViewBag rather than the
                            // model.
                            ViewBag.BulkOrderProcessingHideBlock = await _genericAttributeService.GetAttributeAsync<bool>(
                                await _workContext.GetCurrentCustomerAsync(),
                                BulkOrderProcessingDefaults.HideOrderBlockAttribute);

                            return View(BulkOrderProcessingDefaults.OrderCardViewPath, orderCardModel);
                        }
                    }
                }

                return Content(string.Empty);
            }
            catch (Exception ex)
            {
                // never let a page render fail because of this block
                try
                {
                    // The logging call sits in its own try with an empty catch, so a logger
                    // failure cannot escape the outer catch and break the page.
                    if (settings?.showDebugInfo == true)
                        await _logger.LogMessageAsync($"AdminWidget, zone={widgetZone}: {ex}");
                }
                catch
                {
                }
                return Content(string.Empty);
            }
        }

        #endregion
    }
}
