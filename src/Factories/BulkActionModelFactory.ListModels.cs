/*
 * Entry points for the payments and shipments grids of the bulk order pages, plus the shared
 * payment row builder. The search-model methods fill in page sizes, store information, status and
 * verdict lists and default filters, while the list methods delegate to the grid builders.
 * PreparePaymentRowsAsync loads its lookups once per batch: stores, per-customer order counts,
 * compact notes and address checks. It then merges, for each order, the caller's PaymentRowContext
 * with capture and void support, AVS and CVV descriptions, address and IP matching and a payment
 * review into one BulkPaymentModel. The nested classes carry the data loaded in bulk.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Builds the models of the bulk order processing admin pages: the payments and shipments grids
/// and the shipment form.
/// </summary>
public partial class BulkActionModelFactory
{
    #region Fields

    private static readonly char[] _listSeparators = [' ', ',', ';', '\t', '\r', '\n'];

    #endregion

    #region Methods

    /// <summary>
    /// Prepares selectable addresses for the administrator review dialog.
    /// </summary>
    /// <param name="order">Order.</param>
    /// <param name="address">Address.</param>
    /// <param name="check">Stored address check.</param>
    /// <param name="fingerprint">Current fingerprint.</param>
    /// <returns>Address suggestions model.</returns>
    public virtual async Task<BulkAddressSuggestionsModel> PrepareAddressSuggestionsModelAsync(Order order, Address address, AddressCheck check, string fingerprint)
    {
        return await PrepareShippingAddressSuggestionsAsync(order, address, check, fingerprint);
    }

    /// <summary>
    /// Prepares the payments grid for the selected status filters.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>List model.</returns>
    public virtual async Task<BulkPaymentListModel> PreparePaymentListModelAsync(BulkPaymentSearchModel searchModel)
    {
        return await PrepareBulkPaymentListModelAsync(searchModel);
    }

    /// <summary>
    /// Prepares rows of the bulk payments grid.
    /// </summary>
    /// <param name="orders">Orders.</param>
    /// <param name="context">Prepared address/country/state context.</param>
    /// <param name="reviews">Verdicts prepared in bulk by the caller; missing rows are reviewed here.</param>
    /// <param name="settings">Settings.</param>
    /// <returns>Rows.</returns>
    protected virtual async Task<IList<BulkPaymentModel>> PreparePaymentRowsAsync(IList<Order> orders,
        PaymentRowContext context, IDictionary<int, PaymentReview> reviews, BulkOrderProcessingSettings settings)
    {
        var rows = new List<BulkPaymentModel>();
        // An empty batch returns before any of the lookups below run.
        if (!orders.Any())
            return rows;

        // Everything from here to the loop is loaded once per batch rather than once per row.
        var holdCodes = GetHoldCodes(settings);
        var paymentSourceNames = GetPaymentSourceNames(settings);
        var pickupText = await _localizationService.GetResourceAsync("Plugins.MelveVo.BulkOrderProcessingOnline.Payment.Shipping.Pickup");
        var noShippingText = await _localizationService.GetResourceAsync("Plugins.MelveVo.BulkOrderProcessingOnline.Payment.Shipping.NoAddress");
        var stores = await _storeService.GetAllStoresAsync();
        var storeNames = stores.ToDictionary(store => store.Id, store => store.Name);
        // Counts cover all of a customer's non-deleted orders, not just this batch; a customer
        // with none reads as 0 through GetValueOrDefault below.
        var orderCounts = await GetOrderCountByCustomerIdsAsync(orders.Select(order => order.CustomerId));
        // Notes arrive already capped per order, with the hidden count alongside.
        var notes = await PrepareCompactNotesAsync(orders);
        var addressChecks = await PrepareAddressCheckContextAsync(orders);

        foreach (var order in orders)
        {
            // Missing order data leaves orderData null; every use below goes through ?. so the
            // related row fields stay null.
            context.OrderData.TryGetValue(order.Id, out var orderData);
            var ipLocation = orderData?.IpLocation;
            context.Addresses.TryGetValue(order.BillingAddressId, out var billingAddress);
            Address shippingAddress = null;
            // An order without a shipping address id keeps a null shipping address. A pickup
            // address is looked up only for pickup-in-store orders that have one.
            if (order.ShippingAddressId.HasValue)
                context.Addresses.TryGetValue(order.ShippingAddressId.Value, out shippingAddress);
            Address pickupAddress = null;
            if (order.PickupInStore && order.PickupAddressId.HasValue)
                context.Addresses.TryGetValue(order.PickupAddressId.Value, out pickupAddress);

            // The review rule service decides the capture state, given whether the order's payment
            // method supports capture.
            var (canCapture, captureReason) = await _reviewRuleService.GetCaptureStateAsync(
                order, await SupportCaptureAsync(order.PaymentMethodSystemName));

            var billingCountryCode = GetCountryCode(billingAddress, context);
            var billingStateCode = GetStateCode(billingAddress, context);
            var avsCode = orderData?.AvsCode?.Trim();
            // A verdict supplied by the caller is reused. When reviews is null or lacks this
            // order, the review is computed here from the same context and settings.
            if (reviews == null || !reviews.TryGetValue(order.Id, out var review))
                review = await ReviewPaymentAsync(order, context, settings);

            // AvsHold compares the upper-cased AVS code with the hold codes, so a blank code never
            // holds. CanVoid needs a positive total and void support. Shipping lines fall back to
            // the pickup address. ShippingInfo gets the pickup text for pickup orders, the
            // no-address text when there is no shipping address, and null otherwise. ZipMismatch
            // is set only when the zip check returns false.
            var row = new BulkPaymentModel
            {
                Id = order.Id,
                CustomOrderNumber = order.CustomOrderNumber,
                OrderStatusId = order.OrderStatusId,
                OrderStatus = await GetEnumNameAsync(order.OrderStatus),
                PaymentStatusId = order.PaymentStatusId,
                PaymentStatus = await GetEnumNameAsync(order.PaymentStatus),
                ShippingStatusId = order.ShippingStatusId,
                ShippingStatus = await GetEnumNameAsync(order.ShippingStatus),
                CustomerId = order.CustomerId,
                TotalOrders = orderCounts.GetValueOrDefault(order.CustomerId),
                StoreName = storeNames.GetValueOrDefault(order.StoreId),
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(order.CreatedOnUtc, DateTimeKind.Utc),
                OrderTotal = await _priceFormatter.FormatPriceAsync(order.OrderTotal, true, false),
                PaymentMethod = await GetPaymentMethodNameAsync(order.PaymentMethodSystemName),
                PaymentSource = GetPaymentSource(order.CustomValuesXml, paymentSourceNames),
                CardType = Decrypt(order.CardType),
                CardName = Decrypt(order.CardName),
                MaskedCardNumber = Decrypt(order.MaskedCreditCardNumber),
                AvsCode = avsCode,
                AvsText = await _avsResultService.DescribeAsync(avsCode, false),
                AvsHold = !string.IsNullOrEmpty(avsCode) && holdCodes.Contains(avsCode.ToUpperInvariant()),
                Cvv2Code = orderData?.Cvv2Code?.Trim(),
                Cvv2Text = await _avsResultService.DescribeAsync(orderData?.Cvv2Code, true),
                TransactionId = order.AuthorizationTransactionId,
                CanCapture = canCapture,
                CaptureDisabledReason = captureReason,
                CanVoid = order.OrderTotal > decimal.Zero && await SupportVoidAsync(order.PaymentMethodSystemName),
                LastCaptureError = orderData?.LastCaptureError,
                BillingLines = GetAddressLines(billingAddress, context.CountryNames, context.StateProvinces),
                BillingEmail = billingAddress?.Email,
                BillingPhone = billingAddress?.PhoneNumber,
                ShippingLines = GetAddressLines(shippingAddress ?? pickupAddress, context.CountryNames, context.StateProvinces),
                ShippingInfo = order.PickupInStore ? pickupText : shippingAddress == null ? noShippingText : null,
                ShippingMethod = order.ShippingMethod,
                ZipMismatch = _reviewRuleService.GetZipMatch(order, billingAddress, shippingAddress, billingCountryCode, GetCountryCode(shippingAddress, context)) == false,
                CustomerIp = order.CustomerIp,
                IpLocation = FormatIpLocation(ipLocation),
                VerdictId = (int)review.Verdict,
                VerdictText = review.Text,
                VerdictNotes = review.Notes
            };

            // IpMismatch is 2 when the IP country differs from the billing country. It is 1 when
            // the countries match but the IP region differs from the billing state. It is left
            // unset when either country is unknown, or when the regions match or one is missing.
            // Example: IP US/NY with billing US/NJ gives 1, and IP US with billing CA gives 2.
            if (!string.IsNullOrWhiteSpace(ipLocation?.CountryCode) && !string.IsNullOrEmpty(billingCountryCode))
            {
                if (!ipLocation.CountryCode.Trim().Equals(billingCountryCode, StringComparison.InvariantCultureIgnoreCase))
                    row.IpMismatch = 2;
                else if (!string.IsNullOrWhiteSpace(ipLocation.RegionCode) && !string.IsNullOrWhiteSpace(billingStateCode)
                         && !ipLocation.RegionCode.Trim().Equals(billingStateCode.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    row.IpMismatch = 1;
            }

            // An order with no notes has no map entry, so its row keeps the default notes and
            // hidden count.
            if (notes.TryGetValue(order.Id, out var orderNotes))
            {
                row.Notes = orderNotes.Notes;
                row.MoreNotes = orderNotes.HiddenNotesCount;
            }

            // The address check state is resolved from the order's shipping address in the context
            // and the checks loaded once before the loop.
            var addressCheck = GetAddressCheckState(order, GetShippingAddress(order, context), addressChecks);
            row.AddressCheckId = addressCheck.Id;
            row.AddressCheckText = addressCheck.Text;
            row.AddressCheckMessage = addressCheck.Message;
            row.AddressHasSuggestions = addressCheck.HasSuggestions;

            rows.Add(row);
        }

        return rows;
    }

    /// <summary>
    /// Prepares the payments grid search model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>Search model.</returns>
    public virtual async Task<BulkPaymentSearchModel> PreparePaymentSearchModelAsync(BulkPaymentSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
        var allText = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.AnyResourceName);
        searchModel.SetGridPageSize(BulkOrderProcessingDefaults.BulkGridPageSize, BulkOrderProcessingDefaults.BulkGridPageSizes);
        // Only the multiple-stores flag is used here; the store list returned alongside it is not
        // kept.
        searchModel.MultipleStores = (await PrepareStoresAsync()).multipleStores;
        // The setting is clamped to between 1 and the maximum, so a stored 0 becomes 1 and
        // anything above the maximum becomes the maximum.
        searchModel.OrdersPerRequest = Math.Clamp(settings.OrdersPerRequest, 1, BulkOrderProcessingDefaults.MaxOrdersPerRequest);
        searchModel.AvailableOrderStatuses = await PrepareStatusItemsAsync<OrderStatus>(allText);
        searchModel.AvailablePaymentStatuses = await PrepareStatusItemsAsync<PaymentStatus>(allText);
        searchModel.AvailableShippingStatuses = await PrepareStatusItemsAsync<ShippingStatus>(allText);
        // Each verdict option uses the enum's numeric value as its value and the enum name as its
        // text.
        searchModel.AvailableVerdicts = Enum.GetValues<PaymentVerdict>()
            .Select(verdict => new SelectListItem
            {
                Value = ((int)verdict).ToString(),
                Text = Enum.GetName(verdict)
            })
            .ToList();
        // The grid opens filtered to processing, paid and not-yet-shipped orders.
        searchModel.OrderStatusId = (int)OrderStatus.Processing;
        searchModel.PaymentStatusId = (int)PaymentStatus.Paid;
        searchModel.ShippingStatusId = (int)ShippingStatus.NotYetShipped;

        return searchModel;
    }

    /// <summary>
    /// Prepares the shipments grid model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>List model.</returns>
    public virtual async Task<BulkShipmentListModel> PrepareShipmentListModelAsync(BulkShipmentSearchModel searchModel)
    {
        return await PrepareBulkShipmentListModelAsync(searchModel);
    }

    /// <summary>
    /// Prepares the order and shipment statuses used by the shipping grid filters.
    /// </summary>
    /// <param name="searchModel">Search model to refresh.</param>
    /// <returns>Refreshed search model.</returns>
    public virtual async Task<BulkShipmentSearchModel> PrepareShipmentSearchModelAsync(BulkShipmentSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
        var allText = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.AnyResourceName);
        searchModel.SetGridPageSize(BulkOrderProcessingDefaults.BulkGridPageSize, BulkOrderProcessingDefaults.BulkGridPageSizes);
        (searchModel.MultipleStores, searchModel.AvailableStores) = await PrepareStoresAsync();
        searchModel.OrdersPerRequest = Math.Clamp(settings.OrdersPerRequest, 1, BulkOrderProcessingDefaults.MaxOrdersPerRequest);
        // PluginDisabled is the inverse of the Enabled setting.
        searchModel.PluginDisabled = !settings.Enabled;
        searchModel.AvailableOrderStatuses = await PrepareStatusItemsAsync<OrderStatus>(allText);
        searchModel.AvailablePaymentStatuses = await PrepareStatusItemsAsync<PaymentStatus>(allText);
        searchModel.AvailableShippingStatuses = await PrepareStatusItemsAsync<ShippingStatus>(allText);
        searchModel.OrderStatusId = (int)OrderStatus.Processing;
        searchModel.PaymentStatusId = (int)PaymentStatus.Paid;
        searchModel.ShippingStatusId = (int)ShippingStatus.NotYetShipped;

        return searchModel;
    }

    /// <summary>
    /// Prepares a shipment form for an order.
    /// </summary>
    /// <param name="order">Order.</param>
    /// <returns>Shipment model.</returns>
    public virtual async Task<ShipmentModel> PrepareAddShipmentModelAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        // A fresh ShipmentModel with no existing shipment is filled by the admin order model
        // factory for this order.
        return await _orderModelFactory.PrepareShipmentModelAsync(new ShipmentModel(), null, order);
    }

    #endregion

    #region Nested classes

    /// <summary>
    /// Data loaded in bulk for the rows of the payments grid.
    /// </summary>
    protected class PaymentRowContext
    {
        /// <summary>
        /// Keyed by order id; an order may have no entry.
        /// </summary>
        public IDictionary<int, BulkOrderData> OrderData { get; set; }

        /// <summary>
        /// Keyed by address id; billing, shipping and pickup addresses are all looked up here.
        /// </summary>
        public Dictionary<int, Address> Addresses { get; set; }

        public Dictionary<int, Country> Countries { get; set; }

        public Dictionary<int, string> CountryNames { get; set; }

        public Dictionary<int, StateProvince> StateProvinces { get; set; }
    }

    /// <summary>
    /// Address validation state and texts shared by the rows of a grid.
    /// </summary>
    protected class AddressCheckContext
    {
        public IBulkAddressValidationService Service { get; set; }

        public bool Available { get; set; }

        public string ValidText { get; set; }

        public string NotValidText { get; set; }

        public string NotCheckedText { get; set; }

        public string ChangedText { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so lookups work even when no checks were loaded.
        /// </summary>
        public IDictionary<int, AddressCheck> Checks { get; set; } = new Dictionary<int, AddressCheck>();
    }

    #endregion
}
