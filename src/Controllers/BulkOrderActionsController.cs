/*
 * Serves the admin pages and AJAX endpoints for bulk order work: payment and shipment grids, batch
 * capture, void, ship, status change and address validation, single-order popups for shipments,
 * notes and address suggestions, and bulk PDF printing. Full pages get their search model from
 * BulkActionModelFactory, while grid data and actions answer with JSON, or with a partial view or
 * a PDF file when one is rendered. Vendor users are turned away with either an access-denied view
 * or a JSON message. Popups, batch actions, saves and PDF printing also ask
 * GetUnavailableMessageAsync whether the licence and the plugin's Enabled setting allow the work.
 * Batch endpoints share RunBatchActionAsync, which checks the selection, fixes a batch id and
 * calls a per-order delegate on the processing or address validation service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Infrastructure;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Services.Configuration;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Controllers;

/// <summary>
/// Admin controller whose public actions each carry two permission attributes: the plugin's process
/// permission plus an order or shipment permission matching the operation.
/// </summary>
public class BulkOrderActionsController : BaseAdminController
{
    private readonly BulkActionModelFactory _modelFactory;
    private readonly ZENDATRALogger _zendatraLogger;
    private readonly IBulkOrderProcessingService _processingService;
    private readonly IBulkPdfService _bulkPdfService;
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;
    private readonly INotificationService _notificationService;
    private readonly IOrderService _orderService;
    private readonly IPermissionService _permissionService;
    private readonly ISettingService _settingService;
    private readonly IWorkContext _workContext;
    /// <summary>
    /// Source of the licence status and the licence message for pages. GetUnavailableMessageAsync
    /// asks _processingService for its licence check instead.
    /// </summary>
    private readonly TestDataPlugin _testData;
    /// <summary>
    /// Process-wide 0/1 flag shared by every controller instance. UpdateLocaleResourcesOnceAsync
    /// flips it with Interlocked so that only one request runs the locale update.
    /// </summary>
    private static int _localeResourcesUpdated;

    public BulkOrderActionsController(
        BulkActionModelFactory modelFactory,
        ZENDATRALogger zendatraLogger,
        IBulkOrderProcessingService processingService,
        IBulkPdfService bulkPdfService,
        IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        ILogger logger,
        INotificationService notificationService,
        IOrderService orderService,
        IPermissionService permissionService,
        ISettingService settingService,
        IWorkContext workContext,
        TestDataPlugin testData)
    {
        _modelFactory = modelFactory;
        _zendatraLogger = zendatraLogger;
        _processingService = processingService;
        _bulkPdfService = bulkPdfService;
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _logger = logger;
        _notificationService = notificationService;
        _orderService = orderService;
        _permissionService = permissionService;
        _settingService = settingService;
        _workContext = workContext;
        _testData = testData;
    }

    private static string ViewPath(string viewName)
    {
        // Builds a plugin view path, e.g. ViewPath("PaymentList") gives "~/Plugins/" +
        // PluginSystemName + "/Admin/Views/PaymentList.cshtml".
        return "~/Plugins/" + BulkOrderProcessingDefaults.PluginSystemName + "/Admin/Views/" + viewName + ".cshtml";
    }

    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> Payments()
    {
        // This is a full page, so a vendor gets the access-denied view rather than the JSON
        // message that the AJAX endpoints return.
        if (await IsVendorAsync())
            return AccessDeniedView();
        // The licence and address validation flags are assigned after the factory runs, so the
        // values set here are the ones the view sees.
        var searchModel = await _modelFactory.PrepareSearchModelAsync(new BulkPaymentSearchModel());
        // An expired licence does not block the page. The flag only reaches the view, and actions
        // are blocked later by GetUnavailableMessageAsync.
        searchModel.LicenseExpired = await IsLicenseExpiredAsync();
        // Tells the view whether address validation can be offered; the service decides
        // availability.
        searchModel.AddressValidationAvailable =
            await GetAddressValidationService().IsAvailableAsync();
        // Runs the locale update on the first visit to this page or the shipments page in the
        // process. Later visits return at once.
        await UpdateLocaleResourcesOnceAsync();
        // Queues a licence notification, if there is one, to show with the page.
        await InformLicenceStatusAsync();

        return View(ViewPath("PaymentList"), searchModel);
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> PaymentList(BulkPaymentSearchModel searchModel)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();

        try
        {
            var model = await _modelFactory.PreparePaymentListModelAsync(searchModel);
            return Json(model);
        }
        catch (Exception exception)
        {
            // Errors are logged and answered with an empty grid that echoes Draw, so the grid
            // still gets a valid reply matched to its request instead of an error.
            await _logger.ErrorAsync("Prepare payment list model failed.", exception);
            return Json(new BulkPaymentListModel
            {
                Data = new List<BulkPaymentModel>(),
                Draw = searchModel.Draw
            });
        }
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_CREATE_EDIT_DELETE)]
    public Task<IActionResult> CaptureSelected(ICollection<int> selectedIds, string batchId)
    {
        // The service method is passed as a method group matching Func<int, string,
        // Task<BulkActionResult>>, taking the order id and the normalized batch id.
        return RunBatchActionAsync(selectedIds, batchId, "Capture order", _processingService.CaptureOrderAsync);
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_CREATE_EDIT_DELETE)]
    public Task<IActionResult> VoidSelected(ICollection<int> selectedIds, string batchId)
    {
        return RunBatchActionAsync(selectedIds, batchId, "Void order", _processingService.VoidOrderAsync);
    }

    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> Shipments()
    {
        if (await IsVendorAsync())
            return AccessDeniedView();
        var searchModel = await _modelFactory.PrepareShipmentSearchModelAsync(new BulkShipmentSearchModel());
        searchModel.LicenseExpired = await IsLicenseExpiredAsync();
        searchModel.AddressValidationAvailable =
            await GetAddressValidationService().IsAvailableAsync();
        await UpdateLocaleResourcesOnceAsync();
        await InformLicenceStatusAsync();

        return View(ViewPath("ShipmentList"), searchModel);
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> ShipmentList(BulkShipmentSearchModel searchModel)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();

        try
        {
            var model = await _modelFactory.PrepareShipmentListModelAsync(searchModel);
            return Json(model);
        }
        catch (Exception exception)
        {
            // Same empty-grid fallback as PaymentList.
            await _logger.ErrorAsync("Prepare shipment list model failed.", exception);
            return Json(new BulkShipmentListModel
            {
                Data = new List<BulkShipmentModel>(),
                Draw = searchModel.Draw
            });
        }
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.SHIPMENTS_CREATE_EDIT_DELETE)]
    public Task<IActionResult> ShipSelected(ICollection<int> selectedIds, string batchId, bool notifyCustomer)
    {
        // The lambda captures notifyCustomer so the three-argument ship call fits the two-argument
        // batch delegate. The same flag applies to every order in the batch.
        return RunBatchActionAsync(selectedIds, batchId, "Ship order",
            (int orderId, string runId) => _processingService.ShipOrderAsync(orderId, runId, notifyCustomer));
    }

    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.SHIPMENTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> AddShipmentPopup(int orderId)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();
        // Failures in this popup come back as JSON while success is HTML, so the caller must tell
        // the two kinds of reply apart.
        if (await GetUnavailableMessageAsync() is { } licenseMessage)
            return Json(new
            {
                success = false,
                message = licenseMessage
            });
        var order = await _orderService.GetOrderByIdAsync(orderId);
        // Soft-deleted orders are reported the same way as missing ones.
        if (order == null || order.Deleted)
        {
            var orderNotFoundMessage = await _localizationService.GetResourceAsync("Nop.Web.Areas.Admin.Controllers.OrderController.NoOrderFound");
            return Json(new
            {
                success = false,
                message = orderNotFoundMessage
            });
        }

        try
        {
            var model = await _modelFactory.PrepareAddShipmentModelAsync(order);
            return PartialView(ViewPath("AddShipment"), model);
        }
        catch (Exception exception)
        {
            // The exception text itself goes back to the client as the message after being logged.
            await _logger.ErrorAsync($"Prepare add-shipment model failed (order {orderId}).", exception);
            return Json(new
            {
                success = false,
                message = exception.Message
            });
        }
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.SHIPMENTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> AddShipment(BulkShipmentRequest request)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();
        if (await GetUnavailableMessageAsync() is { } licenseMessage)
            return Json(new
            {
                success = false,
                message = licenseMessage
            });

        // A null binding or a non-positive OrderId is answered with the no-order-selected text.
        // Whether the order exists is not checked here.
        if (request == null || request.OrderId <= 0)
        {
            var message = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Filters.NoOrderSelected");
            return Json(new
            {
                success = false,
                message
            });
        }

        // The service returns success, a message and the new shipment id, which are passed through
        // unchanged.
        var (success, resultMessage, shipmentId) = await _processingService.AddShipmentAsync(request);
        return Json(new
        {
            success,
            message = resultMessage,
            shipmentId
        });
    }

    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> NotesPopup(int orderId)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();
        if (await GetUnavailableMessageAsync() is { } licenseMessage)
            return Json(new
            {
                success = false,
                message = licenseMessage
            });
        
        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null || order.Deleted)
        {
            var orderNotFoundMessage = await _localizationService.GetResourceAsync("Nop.Web.Areas.Admin.Controllers.OrderController.NoOrderFound");
            return Json(new
            {
                success = false,
                message = orderNotFoundMessage
            });
        }

        try
        {
            var model = await _modelFactory.PrepareBulkNotesModelAsync(order);
            return PartialView(ViewPath("NotesPopup"), model);
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync($"Prepare notes model failed (order {orderId}).", exception);
            return Json(new
            {
                success = false,
                message = exception.Message
            });
        }
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> SaveNotes(BulkNotesRequest request)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();
        if (await GetUnavailableMessageAsync() is { } licenseMessage)
            return Json(new
            {
                success = false,
                message = licenseMessage
            });
        
        if (request == null || request.OrderId <= 0)
        {
            var message = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Filters.NoOrderSelected");
            return Json(new
            {
                success = false,
                message
            });
        }

        // Shipment entries in a notes request need the shipment edit permission on top of the
        // attribute-level order edit permission. A null Shipments list counts as none, so plain
        // notes need only the latter.
        if ((request.Shipments?.Any() ?? false) && !await _permissionService.AuthorizeAsync(StandardPermission.Orders.SHIPMENTS_CREATE_EDIT_DELETE))
        {
            var message = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Notes.NoPermissionShipment");
            return Json(new
            {
                success = false,
                message
            });
        }

        var (success, resultMessage) = await _processingService.SaveNotesAsync(request);
        return Json(new
        {
            success,
            message = resultMessage
        });
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public Task<IActionResult> ValidateAddressesSelected(ICollection<int> selectedIds, string batchId)
    {
        // The method group is bound here, so the address validation service is resolved before
        // RunBatchActionAsync runs its vendor and licence checks. Validation needs only the order
        // view permission.
        return RunBatchActionAsync(selectedIds, batchId, "Validate address",
            GetAddressValidationService().ValidateOrderAsync);
    }

    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> AddressSuggestionsPopup(int orderId)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();
        if (await GetUnavailableMessageAsync() is { } licenseMessage)
            return Json(new
            {
                success = false,
                message = licenseMessage
            });

        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null || order.Deleted)
        {
            var orderNotFoundMessage = await _localizationService.GetResourceAsync("Nop.Web.Areas.Admin.Controllers.OrderController.NoOrderFound");
            return Json(new
            {
                success = false,
                message = orderNotFoundMessage
            });
        }

        var service = GetAddressValidationService();
        // With no shipping address there is nothing to suggest, and the reply reuses the
        // skipped-step text from batch validation.
        var address = await service.GetShippingAddressAsync(order);
        if (address == null)
        {
            var message = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.ValidateAddress.Step.Skipped");
            return Json(new
            {
                success = false,
                message
            });
        }

        var check = await service.GetCheckAsync(order);
        // The address fingerprint is handed to the model together with the stored check for the
        // order.
        var model = await _modelFactory.PrepareAddressSuggestionsModelAsync(order, address, check,
            service.GetFingerprint(address));
        return PartialView(ViewPath("AddressSuggestions"), model);
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> ApplyAddressSuggestion(int orderId, int index)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();
        if (await GetUnavailableMessageAsync() is { } licenseMessage)
            return Json(new
            {
                success = false,
                message = licenseMessage
            });

        // orderId and index go straight to ApplySuggestionAsync; this method does no order lookup
        // or range check of its own.
        var (success, message) = await GetAddressValidationService().ApplySuggestionAsync(orderId, index);
        return Json(new
        {
            success,
            message
        });
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> PrintPdf(ICollection<int> selectedIds, int pdfTypeId)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();
        if (await GetUnavailableMessageAsync() is { } licenseMessage)
            return Json(new
            {
                success = false,
                message = licenseMessage
            });
        // The type id is checked first, so an undefined value never reaches the cast below.
        if (!Enum.IsDefined(typeof(BulkPdfType), pdfTypeId))
        {
            var invalidTypeMessage = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Fail.InvalidPdfType");
            return Json(new
            {
                success = false,
                message = invalidTypeMessage
            });
        }

        var pdfType = (BulkPdfType)pdfTypeId;
        // Non-positive ids are dropped and duplicates merged before counting, so the PDF limit
        // applies to distinct orders, e.g. [5, 5, 0, 7] counts as 2.
        var ids = selectedIds?.Where(id => id > 0).Distinct().ToArray() ?? Array.Empty<int>();
        if (!ids.Any())
        {
            var noOrderSelectedMessage = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Filters.NoOrderSelected");
            return Json(new
            {
                success = false,
                message = noOrderSelectedMessage
            });
        }

        // Exceeding MaxOrdersPerPdf returns the resource text with the limit filled in through
        // string.Format.
        if (ids.Length > BulkOrderProcessingDefaults.MaxOrdersPerPdf)
        {
            var maxOrdersPerPdfMessage = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Filters.MaxOrdersPerPdf");
            return Json(new
            {
                success = false,
                message = string.Format(maxOrdersPerPdfMessage, BulkOrderProcessingDefaults.MaxOrdersPerPdf)
            });
        }

        var orders = await _orderService.GetOrdersByIdsAsync(ids);
        // Deleted orders are dropped and the rest sorted newest first, with ties broken by the
        // higher Id. This sets the order in which the orders are handed to the PDF service.
        var ordered = orders.Where(order => !order.Deleted)
            .OrderByDescending(order => order.CreatedOnUtc).ThenByDescending(order => order.Id).ToList();
        if (!ordered.Any())
        {
            var noProcessablePdfOrderMessage = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Fail.NoProcessablePdfOrder");
            return Json(new
            {
                success = false,
                message = noProcessablePdfOrderMessage
            });
        }

        try
        {
            // Starts empty so that the order-info branch, which reports no skips, still has a list
            // for the debug log and the header check.
            IList<string> skipped = new List<string>();
            byte[] pdf;
            string fileName;
            switch (pdfType)
            {
                case BulkPdfType.Invoice:
                    (pdf, skipped) = await _bulkPdfService.PrintInvoicesAsync(ordered);
                    fileName = "invoices";
                    break;
                case BulkPdfType.PackingSlip:
                    (pdf, skipped) = await _bulkPdfService.PrintPackingSlipsAsync(ordered);
                    fileName = "packing-slips";
                    break;
                default:
                    // Any defined type other than Invoice and PackingSlip prints the order-info
                    // document built from a list model.
                    pdf = await _bulkPdfService.PrintOrderInfoAsync(await _modelFactory.PrepareBulkOrderInfoListModelAsync(ordered));
                    fileName = "order-info";
                    break;
            }
            // The showDebugInfo setting controls debug logging, and settings are loaded again on
            // each check.
            if ((await LoadSettingAsync()).showDebugInfo)
                await _zendatraLogger.LogMessageAsync(
                    $"Bulk PDF: {pdfType}; orders {ordered.Count}; bytes {pdf?.Length ?? 0}; skipped: {string.Join("; ", skipped)}");

            // A null or empty result shows the no-results text followed by at most 20 skip
            // reasons.
            if (pdf == null || pdf.Length == 0)
            {
                var pdfNoResultsMessage = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Fail.NoPdfResults");
                return Json(new
                {
                    success = false,
                    message = string.Join(" ", new[] { pdfNoResultsMessage }.Concat(skipped.Take(20)))
                });
            }

            if (skipped.Any())
            {
                // The header carries at most 20 reasons plus a count of the rest: 25 skipped gives
                // 20 entries and "(+5)".
                var surfaced = skipped.Take(20).ToList();
                if (skipped.Count > surfaced.Count)
                    surfaced.Add($"(+{skipped.Count - surfaced.Count})");

                // The joined text is cut to 3000 characters and percent-encoded to form a single
                // header value, so the client must decode it.
                Response.Headers[BulkOrderProcessingDefaults.PdfSkippedHeader] = Uri.EscapeDataString(
                    CommonHelper.EnsureMaximumLength(string.Join(" ", surfaced), 3000));
            }

            // The file name stamp uses the admin user's time zone, formatted yyyyMMdd-HHmm after
            // the type prefix, e.g. "packing-slips-" then the stamp then ".pdf".
            var now = await _dateTimeHelper.ConvertToUserTimeAsync(DateTime.UtcNow, DateTimeKind.Utc);
            return File(pdf, MimeTypes.ApplicationPdf, $"{fileName}-{now:yyyyMMdd-HHmm}.pdf");
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync($"Prepare {pdfType} PDF failed.", exception);
            return Json(new
            {
                success = false,
                message = exception.Message
            });
        }
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> ChangeOrderStatusSelected(ICollection<int> selectedIds, string batchId, int orderStatusId)
    {
        // The status id is validated before RunBatchActionAsync, so an undefined value is rejected
        // even before the vendor and licence checks.
        if (!Enum.IsDefined(typeof(OrderStatus), orderStatusId))
        {
            var message = await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Fail.InvalidOrderStatus");
            return Json(new
            {
                success = false,
                message
            });
        }

        var orderStatus = (OrderStatus)orderStatusId;
        // orderStatus is captured once and applied to each order. The action name carries the enum
        // name into the debug log.
        return await RunBatchActionAsync(selectedIds, batchId, $"Change order status to {orderStatus}",
            (int orderId, string runId) => _processingService.ChangeOrderStatusAsync(orderId, runId, orderStatus));
    }

    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> CustomerOrders(int customerId)
    {
        if (await IsVendorAsync())
            return AccessDeniedView();
        var searchModel =
            await _modelFactory.PrepareBulkCustomerOrderSearchModelAsync(new BulkCustomerOrderSearchModel(), customerId);
        // This page runs no licence check or locale update. customerId is passed to the factory
        // along with a fresh search model.
        return View(ViewPath("CustomerOrderProcessing"), searchModel);
    }

    [HttpPost]
    [CheckPermission(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS)]
    [CheckPermission(StandardPermission.Orders.ORDERS_VIEW)]
    public async Task<IActionResult> CustomerOrderList(BulkCustomerOrderSearchModel searchModel)
    {
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();

        try
        {
            // Errors fall back to an empty grid carrying the request's Draw, as in the other list
            // endpoints.
            var model = await _modelFactory.PrepareOrdersModelAsync(searchModel);
            return Json(model);
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync("Prepare customer order list model failed.", exception);
            return Json(new BulkCustomerOrderListModel
            {
                Data = new List<BulkCustomerOrderModel>(),
                Draw = searchModel.Draw
            });
        }
    }

    /// <summary>
    /// Validates the action against the vendor guard, license state, batch limit and
    /// order-selection rules, then runs the per-order action for every selected order and
    /// renders the result as JSON.
    /// </summary>
    private async Task<IActionResult> RunBatchActionAsync(ICollection<int> selectedIds, string batchId, string actionName,
        Func<int, string, Task<BulkActionResult>> action)
    {
        // Checks run in a fixed order: vendor, then licence and Enabled setting, then selection
        // size. The first failure ends the request with success false.
        if (await IsVendorAsync())
            return await AccessDeniedMessageJsonAsync();
        if (await GetUnavailableMessageAsync() is { } licenseMessage)
            return Json(new
            {
                success = false,
                message = licenseMessage
            });

        // This check also covers a null selectedIds, which must be rejected before the Where below
        // reads it.
        var limitMessage = await CheckBatchLimitAsync(selectedIds);
        if (limitMessage != null)
            return Json(new
            {
                success = false,
                message = limitMessage
            });

        // A missing batch id is replaced here, so every per-order call in this request shares the
        // same id.
        batchId = NormalizeBatchId(batchId);
        // The selection is cleaned to distinct positive ids, e.g. [3, 3, -1, 8] runs orders 3 and
        // 8.
        var orderIds = selectedIds.Where(id => id > 0).Distinct().ToList();

        if ((await LoadSettingAsync()).showDebugInfo)
            await _zendatraLogger.LogMessageAsync(
                $"{actionName} initiated (batch {batchId}): selection [{string.Join(",", orderIds)}].");

        var results = new List<BulkActionResult>();
        // Orders run one after another in selection order, each awaited before the next, and the
        // results list keeps that order.
        foreach (var orderId in orderIds)
            results.Add(await action(orderId, batchId));

        // success is true whenever the batch ran; per-order outcomes appear only in Results.
        return Json(new
        {
            success = true,
            Results = results
        });
    }

    /// <summary>
    /// Returns a non-null error message when nothing is selected or the selection exceeds
    /// the per-request batch limit, or null when the selection is within the limit.
    /// </summary>
    private async Task<string> CheckBatchLimitAsync(ICollection<int> selectedIds)
    {
        // A null selection, an empty one, or one with only non-positive ids all count as no
        // selection.
        if (selectedIds == null || !selectedIds.Any(id => id > 0))
            return await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Filters.NoOrderSelected");

        // The limit compares the raw count before duplicates and non-positive ids are removed, so
        // [4, 4] counts as 2.
        return selectedIds.Count > BulkOrderProcessingDefaults.MaxOrdersPerRequest
            ? await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Filters.MaxOrdersPerRequest")
            : null;
    }

    // Batch id handling --------------------------------------------------

    /// <summary>
    ///     Returns the supplied bulk action batch id, or a new id if the supplied value is empty.
    /// </summary>
    private static string NormalizeBatchId(string batchId)
    {
        // Blank input gets a fresh GUID string. Other input is trimmed and cut to 36 characters,
        // the length of a hyphenated GUID, so "  b1  " becomes "b1".
        return string.IsNullOrWhiteSpace(batchId)
            ? Guid.NewGuid().ToString()
            : CommonHelper.EnsureMaximumLength(batchId.Trim(), 36);
    }

    // Misc ---------------------------------------------------------------

    /// <summary>
    ///     Returns the address validation service from the request services.
    /// </summary>
    private IBulkAddressValidationService GetAddressValidationService()
    {
        // Resolved from the request's service scope on each call rather than injected through the
        // constructor.
        return (IBulkAddressValidationService)HttpContext.RequestServices.GetService(typeof(IBulkAddressValidationService));
    }

    /// <summary>
    ///     Returns an access denied message as JSON.
    /// </summary>
    private async Task<IActionResult> AccessDeniedMessageJsonAsync()
    {
        var message = await _localizationService.GetResourceAsync("Admin.AccessDenied.Description");
        return Json(new
        {
            success = false,
            message
        });
    }

    /// <summary>
    ///     Returns true if the license is expired or the trial has expired.
    /// </summary>
    private async Task<bool> IsLicenseExpiredAsync()
    {
        var status = await _testData.GetLicenseStatusAsync();
        // Only these two states count as expired; any other status leaves the page flag false.
        return status is LicenseStatus.Expired or LicenseStatus.TrialExpired;
    }

    /// <summary>
    ///     Returns a message when the license check fails or the plugin is disabled;
    ///     null when actions are allowed.
    /// </summary>
    private async Task<string> GetUnavailableMessageAsync()
    {
        // The licence result takes precedence: a licence message is returned even when the plugin
        // is also disabled.
        var licenseMessage = await _processingService.CheckLicenseAsync();
        if (licenseMessage != null)
            return licenseMessage;

        // Returning null here means both the licence check and the Enabled setting passed.
        if ((await LoadSettingAsync()).Enabled)
            return null;

        return await _localizationService.GetResourceAsync("MelveVo.BulkOrderProcessing.Fail.PluginDisabled");
    }

    /// <summary>
    ///     Returns true when the current user is a vendor.
    /// </summary>
    private async Task<bool> IsVendorAsync()
    {
        var vendor = await _workContext.GetCurrentVendorAsync();
        // Any vendor linked to the current user counts, whatever other roles the user holds.
        return vendor != null;
    }

    /// <summary>
    ///     Loads the current plugin settings (typed object from setting table).
    /// </summary>
    private async Task<BulkOrderProcessingSettings> LoadSettingAsync()
    {
        return await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
    }

    /// <summary>
    ///     Installs / updates Bulk Order Processing plugin locale resources once per application run.
    /// </summary>
    private async Task UpdateLocaleResourcesOnceAsync()
    {
        // Exchange returns the previous value. The first caller sees 0 and proceeds, while every
        // later or concurrent caller sees 1 and returns, even while the first update is still
        // running.
        if (Interlocked.Exchange(ref _localeResourcesUpdated, 1) == 1)
            return;

        try
        {
            await InstallLocaleResources.UpdateAsync(false);
        }
        catch (Exception exception)
        {
            // Resetting the flag after a failure lets the next page load try again. The error is
            // logged and the page still renders.
            Interlocked.Exchange(ref _localeResourcesUpdated, 0);
            await _logger.ErrorAsync("Update of locale resources failed.", exception);
        }
    }

    /// <summary>
    ///     Shows the licence message, if any, as an error notification.
    /// </summary>
    private async Task InformLicenceStatusAsync()
    {
        var message = await _testData.GetMessageAboutLicenceAsync();
        // Nothing is shown for a null or empty message.
        if (!string.IsNullOrEmpty(message))
            _notificationService.ErrorNotification(message, true, 0);
    }
}
