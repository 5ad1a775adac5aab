/*
 * Runs single-order admin actions (approve, capture, void, ship, add shipment, save notes, change
 * order status and unapprove) and hands each outcome back as a result object or tuple, catching
 * most failures along the way. Most actions load the order through GetContextOrderAsync, check
 * blocking conditions, call the platform order-processing or shipment services, and then may add a
 * prefixed internal order note and one customer-activity entry. ProcessActionAsync is the shared
 * wrapper for void, ship and status changes. Capture and approve run in ProcessOrderAsync, which
 * CaptureOrderAsync reuses. Settings are loaded once per instance into _settings, and their
 * showDebugInfo flag gates extra messages to the plugin logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

/// <summary>
/// Combines an action with an order note and one activity-log entry.
/// </summary>
public class BulkOrderProcessingService : IBulkOrderProcessingService
{
    #region Fields

    private readonly ZENDATRALogger _zendatraLogger;
    private readonly IBulkOrderDataService _orderDataService;
    private readonly ICustomerActivityService _customerActivityService;
    private readonly IEventPublisher _eventPublisher;
    private readonly IFulfillmentCheckService _fulfillmentCheckService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly IOrderService _orderService;
    private readonly IPaymentService _paymentService;
    private readonly IProductService _productService;
    private readonly IRepository<Order> _orderRepository;
    private readonly IReviewRuleService _reviewRuleService;
    private readonly ISettingService _settingService;
    private readonly IShipmentService _shipmentService;
    private readonly IWorkContext _workContext;

    /// <summary>
    /// Read only by CheckLicenseAsync, for the license status and its message.
    /// </summary>
    private readonly TestDataPlugin _vsn;

    /// <summary>
    /// Filled lazily by GetSettingsAsync and reused for the life of this instance, so every method
    /// sees the same settings object once it is loaded.
    /// </summary>
    private BulkOrderProcessingSettings _settings;

    #endregion

    #region Ctor

    public BulkOrderProcessingService(
        ZENDATRALogger zendatraLogger,
        IBulkOrderDataService orderDataService,
        ICustomerActivityService customerActivityService,
        IEventPublisher eventPublisher,
        IFulfillmentCheckService fulfillmentCheckService,
        ILocalizationService localizationService,
        ILogger logger,
        IOrderProcessingService orderProcessingService,
        IOrderService orderService,
        IPaymentService paymentService,
        IProductService productService,
        IRepository<Order> orderRepository,
        IReviewRuleService reviewRuleService,
        ISettingService settingService,
        IShipmentService shipmentService,
        IWorkContext workContext,
        TestDataPlugin vsn)
    {
        _zendatraLogger = zendatraLogger;
        _orderDataService = orderDataService;
        _customerActivityService = customerActivityService;
        _eventPublisher = eventPublisher;
        _fulfillmentCheckService = fulfillmentCheckService;
        _localizationService = localizationService;
        _logger = logger;
        _orderProcessingService = orderProcessingService;
        _orderService = orderService;
        _paymentService = paymentService;
        _productService = productService;
        _orderRepository = orderRepository;
        _reviewRuleService = reviewRuleService;
        _settingService = settingService;
        _shipmentService = shipmentService;
        _workContext = workContext;
        _vsn = vsn;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Loads (and caches) the plugin settings.
    /// </summary>
    /// <returns>Settings</returns>
    private async Task<BulkOrderProcessingSettings> GetSettingsAsync()
    {
        // The ??= means only the first call reaches ISettingService; later calls return the cached
        // instance.
        return _settings ??= await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
    }

    /// <summary>
    /// Prepends the plugin locale prefix, so callers pass short keys such as "NotFound". With no
    /// arguments the resource text is returned as is and never goes through string.Format, so
    /// braces in it are harmless. With arguments, a resource whose placeholders exceed the argument
    /// count makes string.Format throw a FormatException.
    /// </summary>
    private async Task<string> L(string key, params object[] args)
    {
        var format = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.LocaleKeyPrefix + key);
        return args.Any() ? string.Format(format, args) : format;
    }

    /// <summary>
    /// Builds the admin identity used in order notes. It is the email when one is set, otherwise
    /// "#" plus the id, so a customer with id 42 and no email gives "#42". A null customer gives an
    /// empty string.
    /// </summary>
    private static string GetCustomerIdentity(Customer customer)
    {
        return customer == null
            ? string.Empty
            : !string.IsNullOrWhiteSpace(customer.Email) ? customer.Email : $"#{customer.Id}";
    }

    /// <summary>
    /// The note is hidden from the customer and starts with the plugin note prefix. Any failure is
    /// swallowed so a note can never fail the action that asked for it. The exception text only
    /// reaches the plugin logger when showDebugInfo is on.
    /// </summary>
    private async Task AddOrderNoteAsync(Order order, string text)
    {
        try
        {
            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = BulkOrderProcessingDefaults.OrderNotePrefix + text,
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });
        }
        catch (Exception exception)
        {
            var settings = await GetSettingsAsync();
            if (settings.showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync($"AddOrderNoteAsync OrderId={order.Id}: {exception.Message}");
            }
        }
    }

    /// <summary>
    /// Writes one activity entry of the plugin edit-order type, formatted with the custom order
    /// number and attached to the order. Every failure is ignored, including a bad resource format,
    /// so activity logging cannot change an action's result. Callers only reach it after something
    /// was changed or attempted.
    /// </summary>
    private async Task LogEventActivityAsync(Order order)
    {
        try
        {
            await _customerActivityService.InsertActivityAsync(BulkOrderProcessingDefaults.EditOrderActivity,
                string.Format(await _localizationService.GetResourceAsync("Admin.OrderNotice.EventRecorded"), order.CustomOrderNumber), order);
        }
        catch { }
    }

    /// <summary>
    /// Loads an order by identifier; a deleted order counts as missing.
    /// </summary>
    /// <param name="orderId">Order id</param>
    /// <returns>Order</returns>
    private async Task<Order> GetContextOrderAsync(int orderId)
    {
        var order = await _orderRepository.GetByIdAsync(orderId, includeDeleted: false);
        // Both a null result and a deleted order come back as null, which every caller reports
        // with the "NotFound" message.
        return order == null || order.Deleted ? null : order;
    }

    /// <summary>
    /// Returns the reason why the order cannot have the action, or null when it can.
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="action">Requested action</param>
    /// <returns>The blocking reason, or null when the action is allowed</returns>
    private async Task<string> GetActionBlockAsync(Order order, BulkAction action)
    {
        // Each case returns the first matching reason, so the order of the checks decides which
        // message the admin sees. Actions without a case, such as ChangeOrderStatus, are never
        // blocked here.
        switch (action)
        {
            case BulkAction.Void:
                // The Voided check runs before the general non-Authorized check so that an already
                // voided order gets its own message rather than the generic one with the localized
                // status name.
                if (order.PaymentStatus == PaymentStatus.Voided)
                    return await L("VoidedState");
                if (order.PaymentStatus != PaymentStatus.Authorized)
                    return await L("NotCapture", await _localizationService.GetLocalizedEnumAsync(order.PaymentStatus));

                // Even an Authorized order can still be refused by the platform's CanVoidAsync,
                // and that refusal is reported as "NoOpenAuthorization".
                return await _orderProcessingService.CanVoidAsync(order) ? null : await L("NoOpenAuthorization");

            case BulkAction.Ship:
                // The checks run in order: cancelled, pickup in store, shipping not required,
                // already shipped or delivered, and not paid. A cancelled pickup order therefore
                // reports "StateCancelled". Only a paid, undelivered, shippable, non-pickup order
                // returns null and may be shipped.
                return order.OrderStatus == OrderStatus.Cancelled ? await L("StateCancelled")
                    : order.PickupInStore ? await L("StorePickupOrder")
                    : order.ShippingStatus == ShippingStatus.ShippingNotRequired ? await L("ShippingNotRequired")
                    : (order.ShippingStatus is ShippingStatus.Shipped or ShippingStatus.Delivered) ? await L("StateShipped")
                    : order.PaymentStatus != PaymentStatus.Paid
                        ? await L("NotPaid", await _localizationService.GetLocalizedEnumAsync(order.PaymentStatus))
                        : null;

            case BulkAction.Capture:
                // Cancelled, Paid and Voided are checked before the general non-Authorized test so
                // each of them gets a specific message, while any other non-Authorized status is
                // named through its localized enum value.
                if (order.OrderStatus == OrderStatus.Cancelled)
                    return await L("StateCancelled");
                if (order.PaymentStatus == PaymentStatus.Paid)
                    return await L("AlreadyPaid");
                if (order.PaymentStatus == PaymentStatus.Voided)
                    return await L("VoidedState");
                if (order.PaymentStatus != PaymentStatus.Authorized)
                    return await L("NotCapture", await _localizationService.GetLocalizedEnumAsync(order.PaymentStatus));

                // The review-rule service is asked only when the platform refuses an Authorized
                // order. The flag in its tuple is discarded and only its message is placed into
                // "CannotCapture".
                if (await _orderProcessingService.CanCaptureAsync(order))
                    return null;

                var (_, captureMessage) = await _reviewRuleService.GetCaptureStateAsync(order,
                    await _paymentService.SupportCaptureAsync(order.PaymentMethodSystemName));
                return await L("CannotCapture", captureMessage);

            default:
                return null;
        }
    }

    /// <summary>
    /// Loads the order and runs one bulk-panel action.
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="batchId">Batch identifier</param>
    /// <param name="action">Action</param>
    /// <param name="work">Action body returning result, message and "order changed" flag</param>
    /// <returns>Result</returns>
    private async Task<BulkActionResult> ProcessActionAsync(int orderId, string batchId, BulkAction action,
        Func<Order, Customer, Task<(BulkResult result, string message, bool changed)>> work)
    {
        // The result gets its OrderId at once, so even a missing order or an early exception still
        // yields a row the caller can match.
        var result = new BulkActionResult { OrderId = orderId };
        BulkResult actionResult;
        string message = null;
        var changed = false;
        // Settings, customer and order are declared outside the try so the catch block and the
        // final logging can see how far processing got before a failure.
        BulkOrderProcessingSettings settings = null;
        Customer customer = null;
        Order order = null;

        try
        {
            settings = await GetSettingsAsync();
            customer = await _workContext.GetCurrentCustomerAsync();
            order = await GetContextOrderAsync(orderId);
            if (order == null)
            {
                // A missing order is Skipped rather than Error, and changed stays false, so no
                // activity entry is written.
                actionResult = BulkResult.Skipped;
                message = await L("NotFound");
            }
            else
            {
                result.CustomOrderNumber = order.CustomOrderNumber;
                // The blocking check runs before the action body, so the body only ever sees
                // orders that passed GetActionBlockAsync for this action.
                message = await GetActionBlockAsync(order, action);
                if (message != null)
                {
                    actionResult = BulkResult.Skipped;
                }
                else
                {
                    (actionResult, message, changed) = await work(order, customer);
                }
            }
        }
        catch (Exception exception)
        {
            actionResult = BulkResult.Error;
            message = string.Format(await _localizationService.GetResourceAsync("Plugins.ZENDATRA.BOP.Message.Error"), exception.Message);
            // Once the order is loaded, any exception counts as a possible change, so the activity
            // entry is still written below. For example, an exception from the second ShipAsync
            // call after the first shipment was shipped would still be recorded against the order.
            changed = order != null;

            // Logging failures are swallowed here so they cannot replace the Error result that was
            // just built.
            try
            {
                await _logger.ErrorAsync($"Bulk {action} action failed for order {orderId}.", exception);
                if (settings?.showDebugInfo == true)
                {
                    await _zendatraLogger.LogMessageAsync($"[{action}] Exception for order {orderId}: {exception}");
                }
            }
            catch
            {
            }
        }

        // ResultId carries the numeric enum value. Result, the localized enum name, is set inside
        // the try below, so if localization fails Result stays unset while ResultId and Message
        // are already filled.
        result.ResultId = (int)actionResult;
        result.Message = message;

        try
        {
            result.Result = await _localizationService.GetLocalizedEnumAsync(actionResult);
            // The activity entry depends on the changed flag from the body or the catch block, so
            // a Skipped outcome with changed false writes nothing.
            if (changed && order != null)
            {
                await LogEventActivityAsync(order);
            }
            if (settings?.showDebugInfo == true)
            {
                await _zendatraLogger.LogMessageAsync($"Batch {batchId}: {action} order {result.CustomOrderNumber} (id {orderId}) result {actionResult}: {message}");
            }
        }
        catch
        {
        }

        return result;
    }

    /// <summary>
    /// Returns the warehouse with the most remaining stock for a product.
    /// </summary>
    /// <param name="product">Product</param>
    /// <returns>Warehouse identifier</returns>
    private async Task<int> GetBestWarehouseAsync(Product product)
    {
        // Chooses the warehouse whose ReservedQuantity minus its shipment quantity is largest, and
        // breaks ties by the larger StockQuantity. Records are visited by ascending WarehouseId
        // and only a strictly better record replaces the pick, so on a full tie the lowest id
        // wins. With no records the method returns 0.
        var inventory = await _productService.GetAllProductWarehouseInventoryRecordsAsync(product.Id);
        var bestWarehouse = 0;
        // Starting from int.MinValue makes the first record always win its comparison, even when
        // its computed value is negative.
        var maxAvailable = int.MinValue;
        var maxStock = int.MinValue;

        foreach (var record in inventory.OrderBy(record => record.WarehouseId))
        {
            var warehouseShippedQuantity = await _shipmentService.GetQuantityInShipmentsAsync(product, record.WarehouseId, true, true);
            var warehouseAvailable = record.ReservedQuantity - warehouseShippedQuantity;

            // Worked example: warehouse 1 has reserved 5, shipment quantity 2 and stock 8, giving
            // 3. Warehouse 2 has reserved 4, shipment quantity 1 and stock 10, also giving 3. The
            // tie goes to the stock comparison, 10 > 8, so warehouse 2 is returned.
            if (warehouseAvailable > maxAvailable || (warehouseAvailable == maxAvailable && record.StockQuantity > maxStock))
            {
                bestWarehouse = record.WarehouseId;
                maxAvailable = warehouseAvailable;
                maxStock = record.StockQuantity;
            }
        }

        return bestWarehouse;
    }

    /// <summary>
    /// Creates a shipment with all remaining shippable items of an order.
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>Created shipment, or null when nothing is left to ship</returns>
    private async Task<Shipment> CreatePendingShipmentAsync(Order order)
    {
        // Used by ShipOrderAsync to put every still-unshipped quantity into one new shipment. Only
        // ship-enabled order items are read, and items with nothing left or a missing product are
        // skipped.
        var shipmentItems = new List<ShipmentItem>();
        decimal? totalWeight = null;

        var orderItems = await _orderService.GetOrderItemsAsync(order.Id, isShipEnabled: true);
        foreach (var orderItem in orderItems)
        {
            // The platform's remaining count already excludes quantities in existing shipments, so
            // calling this twice in a row creates nothing the second time.
            var quantity = await _orderService.GetTotalNumberOfItemsCanBeAddedToShipmentAsync(orderItem);
            if (quantity <= 0)
            {
                continue;
            }

            var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
            if (product == null)
            {
                continue;
            }

            int warehouseId;
            // Only products that manage stock across multiple warehouses get a computed warehouse.
            // All others use the product's own WarehouseId.
            if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock && product.UseMultipleWarehouses)
                warehouseId = await GetBestWarehouseAsync(product);
            else
                warehouseId = product.WarehouseId;

            // Weight stays null unless at least one item has a weight. For example, an item
            // weighing 0.5 with quantity 4, next to an item with no weight, gives a total of 2.0.
            if (orderItem.ItemWeight.HasValue)
                totalWeight = (totalWeight ?? 0) + (orderItem.ItemWeight.Value * quantity);

            shipmentItems.Add(new ShipmentItem
            {
                OrderItemId = orderItem.Id,
                Quantity = quantity,
                WarehouseId = warehouseId
            });
        }

        // Returning null here tells ShipOrderAsync there was nothing new to add, and no shipment
        // row is written.
        if (!shipmentItems.Any())
        {
            return null;
        }

        var shipment = new Shipment
        {
            OrderId = order.Id,
            TotalWeight = totalWeight,
            CreatedOnUtc = DateTime.UtcNow
        };
        // The shipment is inserted before its items because each item needs shipment.Id, which is
        // set by the insert.
        await _shipmentService.InsertShipmentAsync(shipment);

        foreach (var shipmentItem in shipmentItems)
        {
            shipmentItem.ShipmentId = shipment.Id;
            await _shipmentService.InsertShipmentItemAsync(shipmentItem);
        }

        // This note text is literal English, without the plugin prefix, and is always added,
        // whatever the AddOrderNotes setting is.
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = order.Id,
            Note = "Shipment has been added",
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });

        // The event is published after all items are inserted, so its handlers see a complete
        // shipment.
        await _eventPublisher.PublishAsync(new ShipmentCreatedEvent(shipment));

        return shipment;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Verifies the plugin license state expected by the bulk order processing service boundary.
    /// </summary>
    public virtual async Task<string> CheckLicenseAsync()
    {
        // Returns null when actions may run. Only Expired and TrialExpired block, and every other
        // status returns null.
        var licenseStatus = await _vsn.GetLicenseStatusAsync();

        if (licenseStatus is LicenseStatus.Expired or LicenseStatus.TrialExpired)
        {
            var message = await _vsn.GetMessageAboutLicenceAsync();
            // An empty or whitespace message from the plugin falls back to a fixed English text,
            // so a blocked state never returns null.
            return string.IsNullOrWhiteSpace(message) ? "License is not activated." : message;
        }

        return null;
    }

    /// <summary>
    /// Drives capture -> approve for one order.
    /// </summary>
    /// <param name="request">Order id and the enabled steps</param>
    /// <param name="options">Batch settings</param>
    /// <returns>Result with each enabled step's outcome</returns>
    public virtual async Task<BulkOrderResult> ProcessOrderAsync(BulkOrderRequest request, BulkProcessOptions options)
    {
        // A null request throws, while a null options object falls back to defaults. The defaults
        // are whatever BulkProcessOptions holds when built with new, so IncludeIncomplete is false
        // unless its initializer sets it.
        ArgumentNullException.ThrowIfNull(request);
        options ??= new BulkProcessOptions();

        var result = new BulkOrderResult { OrderId = request.OrderId };
        var approveRequested = request.Approve;
        var captureRequested = request.Capture;
        BulkOrderProcessingSettings settings = null;
        Order order = null;
        var changed = false;
        var implicitApprove = false;

        // Collects messages without blanks or duplicates, so the same reason from two steps
        // appears only once in result.Messages.
        void AddMessage(string message)
        {
            if (!string.IsNullOrEmpty(message) && !result.Messages.Contains(message))
            {
                result.Messages.Add(message);
            }
        }

        try
        {
            settings = await GetSettingsAsync();
            var customer = await _workContext.GetCurrentCustomerAsync();
            order = await GetContextOrderAsync(request.OrderId);
            if (order == null)
            {
                // Only the requested steps get a Skipped result. A step that was not requested
                // stays null, so callers can tell "not requested" from "skipped".
                if (approveRequested)
                    result.Approve = BulkResult.Skipped;
                if (captureRequested)
                    result.Capture = BulkResult.Skipped;
                AddMessage(await L("NotFound"));
            }
            else
            {
                result.CustomOrderNumber = order.CustomOrderNumber;

                // The stock check runs only when incomplete orders are excluded. A missing entry
                // in the fulfillment result counts as shippable, so only an explicit CanShip of
                // false blocks the order.
                if ((approveRequested || captureRequested) && !options.IncludeIncomplete)
                {
                    var fulfillmentResult = await _fulfillmentCheckService.CheckAsync(new List<Order> { order }, detailed: false);
                    fulfillmentResult.TryGetValue(order.Id, out var fulfillment);
                    if (fulfillment != null && !fulfillment.CanShip)
                    {
                        result.BlockedByStock = true;
                        // Setting both results to Blocked here is what makes the capture and
                        // approval branches below skip their work, because they test HasValue
                        // first.
                        if (approveRequested) result.Approve = BulkResult.Blocked;
                        if (captureRequested) result.Capture = BulkResult.Blocked;
                        AddMessage(await L("StockShortage", fulfillment.ShortageText));
                        if (settings.showDebugInfo)
                            await _zendatraLogger.LogMessageAsync($"BLOCKED order {order.CustomOrderNumber}: {fulfillment.ShortageText}");
                    }
                }

                if (captureRequested)
                {
                    // A Capture result that is already set can only be Blocked, since nothing else
                    // assigns Capture before this point.
                    if (!result.Capture.HasValue)
                    {
                        var blockReason = await GetActionBlockAsync(order, BulkAction.Capture);
                        if (blockReason != null)
                        {
                            result.Capture = BulkResult.Skipped;
                            AddMessage(blockReason);
                        }
                        else
                        {
                            IList<string> captureErrors;

                            // Exceptions from CaptureAsync become a decline message instead of
                            // reaching the outer catch, so the capture error is still saved and
                            // approval still sees a Declined result.
                            try
                            {
                                captureErrors = await _orderProcessingService.CaptureAsync(order);
                            }
                            catch (Exception exception)
                            {
                                captureErrors = new List<string> { exception.Message };
                            }

                            // changed is set even for a declined capture, because the attempt
                            // itself is recorded as an order event.
                            changed = true;
                            if (captureErrors == null || !captureErrors.Any())
                            {
                                result.Capture = BulkResult.Success;
                                // Saving null clears any capture error stored for the order by an
                                // earlier failed attempt.
                                await _orderDataService.SaveCaptureErrorAsync(order, null);
                            }
                            else
                            {
                                // Platform errors are joined with " | ", for example "Gateway
                                // timeout | Retry later", and the same text is saved on the order
                                // and shown to the admin.
                                var errorText = string.Join(" | ", captureErrors);
                                result.Capture = BulkResult.Declined;
                                await _orderDataService.SaveCaptureErrorAsync(order, errorText);
                                AddMessage(await L("CaptureDeclined", errorText));
                            }
                        }
                    }
                }

                // Approval runs without being requested only when capture was requested,
                // ApproveOnCapture is on and the capture result is Success. For example, Approve
                // false, Capture true, the setting on and capture Success gives implicitApprove
                // true.
                implicitApprove = !approveRequested && captureRequested && settings.ApproveOnCapture && result.Capture == BulkResult.Success;
                // A Blocked approval from the stock check already has a value, so this whole block
                // is skipped for it.
                if ((approveRequested || implicitApprove) && !result.Approve.HasValue)
                {
                    if ((await _orderDataService.GetByOrderAsync(order)).Approved)
                    {
                        // Each skip branch only sets a result and a message for an explicit
                        // request, so an implicit approval that hits one of these states leaves
                        // Approve null and adds no message.
                        if (approveRequested)
                        {
                            result.Approve = BulkResult.Skipped;
                            AddMessage(await L("AlreadyApproved"));
                        }
                    }
                    else if (order.OrderStatus == OrderStatus.Cancelled)
                    {
                        if (approveRequested)
                        {
                            result.Approve = BulkResult.Skipped;
                            AddMessage(await L("ApproveBlockedCancelled"));
                        }
                    }
                    else if (order.ShippingStatus == ShippingStatus.Shipped || order.ShippingStatus == ShippingStatus.Delivered)
                    {
                        if (approveRequested)
                        {
                            result.Approve = BulkResult.Skipped;
                            AddMessage(await L("ApproveBlockedShipped"));
                        }
                    }
                    else if (captureRequested && (result.Capture == BulkResult.Declined || result.Capture == BulkResult.Error))
                    {
                        result.Approve = BulkResult.Skipped;
                        AddMessage(await L("ApproveBlockedCaptureFailed"));
                    }
                    else
                    {
                        // The approval is stored with the current admin's id before the note is
                        // added, so a failed note, which AddOrderNoteAsync swallows, still leaves
                        // the order approved.
                        await _orderDataService.SaveApprovalAsync(order, customer.Id);
                        if (settings.AddOrderNotes)
                            await AddOrderNoteAsync(order, await L("ApprovedOrderNote", GetCustomerIdentity(customer)));
                        result.Approve = BulkResult.Success;
                        changed = true;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // The catch only fills step results that are still null. If capture succeeded and
            // approval then threw, Capture stays Success and Approve becomes Error.
            AddMessage(string.Format(await _localizationService.GetResourceAsync("Plugins.ZENDATRA.BOP.Message.Error"), exception.Message));

            // implicitApprove is only true if the failure happened after it was computed, so an
            // earlier exception with only capture requested leaves Approve null.
            if (approveRequested || implicitApprove)
            {
                result.Approve ??= BulkResult.Error;
            }

            if (captureRequested)
            {
                result.Capture ??= BulkResult.Error;
            }

            // Logger failures are swallowed so the result built above is always returned.
            try
            {
                await _logger.ErrorAsync($"Bulk order processing failed for order {request.OrderId}.", exception);
                if (settings?.showDebugInfo == true)
                {
                    await _zendatraLogger.LogMessageAsync($"Bulk order processing exception for order {request.OrderId}: {exception}");
                }
            }
            catch
            {
            }
        }

        try
        {
            // One activity entry covers the whole call, whether capture, approval or both changed
            // the order.
            if (changed && order != null)
            {
                await LogEventActivityAsync(order);
            }
            if (settings?.showDebugInfo == true)
            {
                // The summary line lists both step results, the stock flag and all collected
                // messages joined with " | ", prefixed by the batch id from the options.
                await _zendatraLogger.LogMessageAsync($"Batch {options.BatchId}: order {result.CustomOrderNumber} (id {request.OrderId}) result: " +
                    $"Approve={result.Approve}, Capture={result.Capture}, Blocked={result.BlockedByStock}, Messages={string.Join(" | ", result.Messages)}");
            }
        }
        catch
        {
        }

        return result;
    }

    /// <summary>
    /// Removes the approval of an order.
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <returns>Success flag and an error message</returns>
    public virtual async Task<(bool Success, string Error)> UnapproveAsync(int orderId)
    {
        // Loads through the order service instead of GetContextOrderAsync, and checks Deleted
        // itself, so deleted orders count as missing here too. Exceptions are not caught in this
        // method and reach the caller.
        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null || order.Deleted)
        {
            return (false, await L("NotFound"));
        }
        // An order that is not approved returns a failure with "NotApproved" rather than a
        // success, so callers can show why nothing happened.
        if (!(await _orderDataService.GetByOrderAsync(order)).Approved)
        {
            return (false, await L("NotApproved"));
        }

        var settings = await GetSettingsAsync();
        var customer = await _workContext.GetCurrentCustomerAsync();

        await _orderDataService.RemoveApprovalAsync(order);
        if (settings.AddOrderNotes)
            await AddOrderNoteAsync(order, await L("UnapprovedOrderNote", GetCustomerIdentity(customer)));
        // On success the activity entry is always written, unlike the notes, which depend on
        // AddOrderNotes.
        await LogEventActivityAsync(order);

        if (settings.showDebugInfo)
        {
            await _zendatraLogger.LogMessageAsync($"[{BulkAction.Unapprove}] Order {order.CustomOrderNumber} (id {order.Id}) approval removed");
        }

        return (true, null);
    }

    /// <summary>
    /// Captures one authorized order.
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="batchId">Batch identifier</param>
    /// <returns>Result</returns>
    public virtual async Task<BulkActionResult> CaptureOrderAsync(int orderId, string batchId)
    {
        var result = new BulkActionResult { OrderId = orderId };

        try
        {
            // Reuses ProcessOrderAsync with only Capture requested. IncludeIncomplete is true, so
            // the stock check is skipped and a single capture is never blocked by stock.
            var processResult = await ProcessOrderAsync(
                new BulkOrderRequest { OrderId = orderId, Capture = true },
                new BulkProcessOptions { BatchId = batchId, IncludeIncomplete = true });

            // A null Capture result is reported as Error, so the returned row always carries a
            // result.
            var capture = processResult.Capture ?? BulkResult.Error;
            result.CustomOrderNumber = processResult.CustomOrderNumber;
            result.ResultId = (int)capture;
            result.Result = await _localizationService.GetLocalizedEnumAsync(capture);
            // All messages from the processing run are joined with " | " into one message.
            result.Message = string.Join(" | ", processResult.Messages);
        }
        catch (Exception exception)
        {
            result.ResultId = (int)BulkResult.Error;
            // In this fallback, Result holds the plain enum name, not a localized one, because
            // localization may be what failed.
            result.Result = BulkResult.Error.ToString();
            result.Message = exception.Message;
        }

        return result;
    }

    /// <summary>
    /// Voids one order.
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="batchId">Batch identifier</param>
    /// <returns>Result</returns>
    public virtual async Task<BulkActionResult> VoidOrderAsync(int orderId, string batchId)
    {
        // Runs through ProcessActionAsync, so the order is already checked to be Authorized and
        // voidable before this body runs.
        return await ProcessActionAsync(orderId, batchId, BulkAction.Void, async (order, customer) =>
        {
            IList<string> errors;

            try
            {
                errors = await _orderProcessingService.VoidAsync(order);
            }
            catch (Exception exception)
            {
                // Exceptions from VoidAsync become a decline message, so they are reported as
                // Declined rather than Error.
                errors = new List<string> { exception.Message };
            }

            if (errors != null && errors.Any())
            {
                // A declined void still returns changed true, so the attempt gets an activity
                // entry.
                return (BulkResult.Declined, await L("VoidDeclined", string.Join(" | ", errors)), true);
            }

            // A successful void also drops an existing approval, so a voided order is never left
            // approved.
            if ((await _orderDataService.GetByOrderAsync(order)).Approved)
            {
                await _orderDataService.RemoveApprovalAsync(order);
            }

            if ((await GetSettingsAsync()).AddOrderNotes)
                await AddOrderNoteAsync(order, await L("VoidedOrderNote", GetCustomerIdentity(customer)));
            return (BulkResult.Success, null, true);
        });
    }

    /// <summary>
    /// Ships all shippable shipments of an order.
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="batchId">Batch identifier</param>
    /// <param name="notifyCustomer">Notify customer flag</param>
    /// <returns>Result</returns>
    public virtual async Task<BulkActionResult> ShipOrderAsync(int orderId, string batchId, bool notifyCustomer)
    {
        // Runs through ProcessActionAsync, so only paid, shippable, non-pickup orders that are not
        // yet shipped reach this body.
        return await ProcessActionAsync(orderId, batchId, BulkAction.Ship, async (order, customer) =>
        {
            var shipments = (await _shipmentService.GetShipmentsByOrderIdAsync(order.Id, false)).ToList();
            // Any unshipped remainder is first put into a new shipment, so a single call ships
            // both the existing shipments and everything not yet in one.
            var pendingShipment = await CreatePendingShipmentAsync(order);
            if (pendingShipment != null)
                shipments.Add(pendingShipment);

            // With no shipments at all, the result is Skipped with changed false, so no note and
            // no activity entry are written.
            if (!shipments.Any())
            {
                return (BulkResult.Skipped, await L("NoPendingShipments"), false);
            }

            foreach (var shipment in shipments)
            {
                // Each ShipAsync call commits on its own. An exception partway through stops the
                // loop and is handled by ProcessActionAsync's catch, which still records activity.
                await _orderProcessingService.ShipAsync(shipment, notifyCustomer);
            }

            if ((await GetSettingsAsync()).AddOrderNotes)
                await AddOrderNoteAsync(order, await L("ShippedOrderNote", GetCustomerIdentity(customer)));
            // The message lists shipment ids, for example "#12, #13", for the existing and the
            // newly created shipments.
            return (BulkResult.Success, await L("ShipmentsShipped", string.Join(", ", shipments.Select(shipment => $"#{shipment.Id}"))), true);
        });
    }

    /// <summary>
    /// Adds new complete or partial shipment.
    /// </summary>
    /// <param name="request">Request</param>
    /// <returns>Success flag, message and shipment identifier</returns>
    public virtual async Task<(bool Success, string Error, int ShipmentId)> AddShipmentAsync(BulkShipmentRequest request)
    {
        // Only a null request throws. Every later failure is caught and returned as a
        // ShipmentError message with shipment id 0.
        ArgumentNullException.ThrowIfNull(request);

        BulkOrderProcessingSettings settings = null;
        try
        {
            settings = await GetSettingsAsync();
            var order = await GetContextOrderAsync(request.OrderId);
            if (order == null)
            {
                return (false, await L("NotFound"), 0);
            }

            // Orders that need no shipping are refused here. Unlike ShipOrderAsync, this method
            // does not check payment, cancellation or pickup status.
            if (order.ShippingStatus == ShippingStatus.ShippingNotRequired)
            {
                return (false, await L("ShippingNotRequired"), 0);
            }
            // Entries with a null item, a non-positive order item id or a non-positive quantity
            // are dropped, and for a repeated order item id the last entry wins. For example, {5,
            // 2} followed by {5, 3} asks for 3 of item 5.
            var requested = (request.Items ?? new List<BulkShipmentItemRequest>())
                .Where(item => item != null && item.OrderItemId > 0 && item.Quantity > 0)
                .GroupBy(item => item.OrderItemId)
                .ToDictionary(group => group.Key, group => group.Last());
            var shipmentItems = new List<ShipmentItem>();
            decimal? totalWeight = null;

            var orderItems = await _orderService.GetOrderItemsAsync(order.Id, isShipEnabled: true);
            foreach (var orderItem in orderItems)
            {
                // Order items the request does not mention are left out, so this can build a
                // partial shipment.
                if (!requested.TryGetValue(orderItem.Id, out var item))
                {
                    continue;
                }

                var remainingQuantity = await _orderService.GetTotalNumberOfItemsCanBeAddedToShipmentAsync(orderItem);
                if (remainingQuantity <= 0)
                {
                    continue;
                }

                // The requested amount is capped at what can still be shipped. Asking for 10 when
                // only 4 remain adds 4.
                var quantity = Math.Min(item.Quantity, remainingQuantity);
                var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
                if (product == null)
                {
                    continue;
                }

                int warehouseId;
                if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock && product.UseMultipleWarehouses)
                {
                    var present = (await _productService.GetAllProductWarehouseInventoryRecordsAsync(product.Id))
                        .Select(record => record.WarehouseId).ToList();
                    // The admin's warehouse is used only if the product has an inventory record
                    // there. Otherwise the choice falls back to GetBestWarehouseAsync.
                    warehouseId = item.WarehouseId > 0 && present.Contains(item.WarehouseId)
                        ? item.WarehouseId
                        : await GetBestWarehouseAsync(product);
                }
                else
                {
                    warehouseId = product.WarehouseId;
                }

                if (orderItem.ItemWeight.HasValue)
                    totalWeight = (totalWeight ?? 0) + (orderItem.ItemWeight.Value * quantity);

                shipmentItems.Add(new ShipmentItem
                {
                    OrderItemId = orderItem.Id,
                    Quantity = quantity,
                    WarehouseId = warehouseId
                });
            }

            // When no requested item is left, nothing is written and the platform's "no products
            // selected" resource is returned.
            if (!shipmentItems.Any())
            {
                return (false, await _localizationService.GetResourceAsync("Admin.Orders.Shipments.NoProductsSelected"), 0);
            }

            var shipment = new Shipment
            {
                OrderId = order.Id,
                TrackingNumber = string.IsNullOrWhiteSpace(request.TrackingNumber) ? null : request.TrackingNumber.Trim(),
                TotalWeight = totalWeight,
                AdminComment = string.IsNullOrWhiteSpace(request.AdminComment) ? null : request.AdminComment.Trim(),
                CreatedOnUtc = DateTime.UtcNow
            };
            // The shipment is inserted before its items because each item needs shipment.Id from
            // the insert.
            await _shipmentService.InsertShipmentAsync(shipment);

            foreach (var shipmentItem in shipmentItems)
            {
                shipmentItem.ShipmentId = shipment.Id;
                await _shipmentService.InsertShipmentItemAsync(shipmentItem);
            }

            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = "Shipment has been added",
                DisplayToCustomer = false,
                CreatedOnUtc = DateTime.UtcNow
            });

            await _eventPublisher.PublishAsync(new ShipmentCreatedEvent(shipment));

            // The tracking-number event fires only when a non-blank number was given, because
            // blanks were turned into null above.
            if (!string.IsNullOrEmpty(shipment.TrackingNumber))
            {
                await _eventPublisher.PublishAsync(new ShipmentTrackingNumberSetEvent(shipment));
            }

            // The Ship flag means shipped for normal orders and ready for pickup for pickup
            // orders, so at most one of the two calls runs.
            var shipped = request.Ship && !order.PickupInStore;
            if (shipped)
            {
                await _orderProcessingService.ShipAsync(shipment, request.NotifyCustomer);
            }

            var readyForPickup = request.Ship && order.PickupInStore;
            if (readyForPickup)
            {
                await _orderProcessingService.ReadyForPickupAsync(shipment, request.NotifyCustomer);
            }

            // Delivery is applied only after one of those two calls ran, so Deliver without Ship
            // does nothing.
            if ((shipped || readyForPickup) && request.Deliver)
            {
                await _orderProcessingService.DeliverAsync(shipment, request.NotifyCustomer);
            }

            // The activity entry is always written here because a shipment was always created by
            // this point.
            await LogEventActivityAsync(order);

            if (settings.AddOrderNotes)
            {
                var customer = await _workContext.GetCurrentCustomerAsync();
                await AddOrderNoteAsync(order, await L("ShipmentAddedOrderNote", $"#{shipment.Id}", GetCustomerIdentity(customer)));
            }

            if (settings.showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync($"[Ship] Shipment {shipment.Id} added to order {order.CustomOrderNumber} (id {order.Id}) " +
                    $"items=[{string.Join(", ", shipmentItems.Select(item => $"{item.OrderItemId}:qty={item.Quantity}"))}] " +
                    $"shipped={shipped}, readyForPickup={readyForPickup}, delivered={request.Deliver}.");
            }

            // The success message names the new shipment id and the custom order number, and the
            // id is returned for the caller.
            return (true, await L("ShipmentAdded", $"#{shipment.Id}", order.CustomOrderNumber), shipment.Id);
        }
        catch (Exception exception)
        {
            // Logger failures are swallowed so the error tuple is still returned.
            try
            {
                await _logger.ErrorAsync($"Bulk shipment action failed for order {request.OrderId}.", exception);
                if (settings?.showDebugInfo == true)
                {
                    await _zendatraLogger.LogMessageAsync($"[Ship] Exception for order {request.OrderId}: {exception}");
                }
            }
            catch
            {
            }

            return (false, string.Format(await _localizationService.GetResourceAsync("Plugins.ZENDATRA.BOP.Message.ShipmentError"), exception.Message), 0);
        }
    }

    /// <summary>
    /// Updates the note and shipment storage requested by the order form.
    /// </summary>
    /// <param name="request">Request</param>
    /// <returns>Success flag and an error message</returns>
    public virtual async Task<(bool Success, string Error)> SaveNotesAsync(BulkNotesRequest request)
    {
        // Only a null request throws. Other failures come back as a NotesError message.
        ArgumentNullException.ThrowIfNull(request);

        BulkOrderProcessingSettings settings = null;
        try
        {
            settings = await GetSettingsAsync();
            var order = await GetContextOrderAsync(request.OrderId);
            if (order == null)
            {
                return (false, await L("NotFound"));
            }

            // The new note is trimmed and cut to MaxNoteLength, and a blank input means no new
            // note is written.
            var newNote = string.IsNullOrWhiteSpace(request.NewNote)
                ? null
                : CommonHelper.EnsureMaximumLength(request.NewNote.Trim(), BulkOrderProcessingDefaults.MaxNoteLength);
            // Entries with a null item or a non-positive shipment id are dropped, and for a
            // repeated shipment id the last entry wins.
            var requested = (request.Shipments ?? new List<BulkShipmentNoteRequest>())
                .Where(item => item != null && item.ShipmentId > 0)
                .GroupBy(item => item.ShipmentId)
                .ToDictionary(group => group.Key, group => group.Last());
            var changedShipments = new List<Shipment>();

            if (requested.Any())
            {
                // Only shipments of this order are looked at, so ids of other orders' shipments in
                // the request are ignored.
                foreach (var shipment in await _shipmentService.GetShipmentsByOrderIdAsync(order.Id))
                {
                    if (!requested.TryGetValue(shipment.Id, out var item))
                    {
                        continue;
                    }

                    var comment = string.IsNullOrWhiteSpace(item.AdminComment)
                        ? null
                        : CommonHelper.EnsureMaximumLength(item.AdminComment.Trim(), BulkOrderProcessingDefaults.MaxNoteLength);
                    // Both sides are trimmed and null is treated as empty before an ordinal
                    // compare. A stored " Fragile " against a requested "Fragile" counts as
                    // unchanged, while "fragile" counts as a change.
                    if (!string.Equals(comment ?? string.Empty, shipment.AdminComment?.Trim() ?? string.Empty, StringComparison.Ordinal))
                    {
                        shipment.AdminComment = comment;
                        changedShipments.Add(shipment);
                    }
                }
            }

            // A request with no new note and no changed comment returns a failure with
            // "NothingToSave", and nothing is written.
            if (newNote == null && !changedShipments.Any())
            {
                return (false, await L("NothingToSave"));
            }

            var customer = await _workContext.GetCurrentCustomerAsync();
            var admin = GetCustomerIdentity(customer);
            if (newNote != null)
            {
                var orderNote = new OrderNote
                {
                    OrderId = order.Id,
                    Note = newNote,
                    DisplayToCustomer = false,
                    CreatedOnUtc = DateTime.UtcNow
                };
                // The note is inserted before MarkAdminNoteAsync so the note has its Id when it is
                // tagged with the admin identity. This note does not get the plugin prefix.
                await _orderService.InsertOrderNoteAsync(orderNote);
                await _orderDataService.MarkAdminNoteAsync(orderNote, admin);
            }

            foreach (var shipment in changedShipments)
            {
                // Only shipments whose comment really changed are updated, so unchanged shipments
                // get no write.
                await _shipmentService.UpdateShipmentAsync(shipment);
            }

            // Every successful save writes one activity entry, whether it added a note, changed
            // comments or both.
            await LogEventActivityAsync(order);
            if (settings.showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync($"[OrderDetails] Order {order.CustomOrderNumber} (id {order.Id}) notes saved by {admin}. Order note added: {newNote != null}. Shipments updated: [{string.Join(", ", changedShipments.Select(shipment => shipment.Id))}]");
            }

            return (true, null);
        }
        catch (Exception exception)
        {
            try
            {
                await _logger.ErrorAsync($"Bulk note save failed for order {request.OrderId}.", exception);
                if (settings?.showDebugInfo == true)
                {
                    await _zendatraLogger.LogMessageAsync($"[OrderDetails] Exception for order {request.OrderId}: {exception}");
                }
            }
            catch
            {
            }

            return (false, string.Format(await _localizationService.GetResourceAsync("Plugins.ZENDATRA.BOP.Message.NotesError"), exception.Message));
        }
    }

    /// <summary>
    /// Changes order status.
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="batchId">Batch identifier</param>
    /// <param name="orderStatus">Order status</param>
    /// <returns>Result</returns>
    public virtual async Task<BulkActionResult> ChangeOrderStatusAsync(int orderId, string batchId, OrderStatus orderStatus)
    {
        // Runs through ProcessActionAsync, and GetActionBlockAsync has no block for this action,
        // so any found order reaches this body.
        return await ProcessActionAsync(orderId, batchId, BulkAction.ChangeOrderStatus, async (order, customer) =>
        {
            var previousStatus = order.OrderStatus;
            var previousName = await _localizationService.GetLocalizedEnumAsync(previousStatus);

            // A request for the status the order already has is Skipped with changed false, so no
            // update, event, note or activity happens.
            if (previousStatus == orderStatus)
            {
                return (BulkResult.Skipped, await L("OrderStatusUnchanged", previousName), false);
            }

            // The status is assigned directly and saved, and the event carries the previous status
            // so handlers can compare the old and new values.
            order.OrderStatus = orderStatus;
            await _orderService.UpdateOrderAsync(order);
            await _eventPublisher.PublishAsync(new OrderStatusChangedEvent(order, previousStatus));

            var newName = await _localizationService.GetLocalizedEnumAsync(orderStatus);

            if ((await GetSettingsAsync()).AddOrderNotes)
                await AddOrderNoteAsync(order, await L("OrderStatusChangedOrderNote", previousName, newName, GetCustomerIdentity(customer)));
            return (BulkResult.Success, await L("OrderStatusChanged", previousName, newName), true);
        });
    }

    #endregion
}
