/*
 * Helpers shared by the bulk action model factory's row and shipment builders. They gather
 * per-batch lookup contexts (address checks, order data, AVS codes, IP locations) and turn
 * addresses and IP locations into display text. They also build review inputs from addresses and
 * format carrier status JSON into a title. Failures in AVS and IP enrichment are caught, and are
 * logged only when debug info is enabled, so the rows can still be built. The static helpers
 * return null or empty results rather than throw when an address, location or lookup entry is
 * missing.
 */
using Nop.Core.Domain.Orders;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Nop.Services.Helpers;
using Nop.Services.Security;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Domain.Vendors;
using Nop.Services.Common;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Models.Extensions;
using Nop.Data;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Web.Framework.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json.Linq;
using Nop.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories
{
    public partial class BulkActionModelFactory
    {
        /// <summary>
        /// Resolves the address validation service from the engine container on each call. Checks
        /// and texts are loaded only when the service is available and there are orders; otherwise
        /// only Service and Available are set.
        /// </summary>
        protected virtual async Task<AddressCheckContext> PrepareAddressCheckContextAsync(IList<Order> orders)
        {
            var service = EngineContext.Current.Resolve<IBulkAddressValidationService>();
            var context = new AddressCheckContext { Service = service };
            context.Available = await service.IsAvailableAsync();

            if (context.Available && orders.Any())
            {
                context.Checks = await service.GetChecksAsync(orders.Select(order => order.Id).ToList());
                context.ValidText = await _localizationService.GetResourceAsync("Plugins.Misc.BulkOrderProcessing.AddressCheck.Valid");
                context.NotValidText = await _localizationService.GetResourceAsync("Plugins.Misc.BulkOrderProcessing.AddressCheck.NotValid");
                context.NotCheckedText = await _localizationService.GetResourceAsync("Plugins.Misc.BulkOrderProcessing.AddressCheck.NotChecked");
                context.ChangedText = await _localizationService.GetResourceAsync("Plugins.Misc.BulkOrderProcessing.AddressCheck.Changed");
            }

            return context;
        }

        /// <summary>
        /// Returns a state number with its text: 0 when there is no usable check, 4 when the
        /// address changed, 1 valid, 2 not valid, 3 not checked. The fingerprint is compared first,
        /// so a stored result for an address edited since the check shows as changed, even if it
        /// was valid.
        /// </summary>
        protected virtual (int Id, string Text, string Message, bool HasSuggestions) GetAddressCheckState(
            Order order, Address shippingAddress, AddressCheckContext context)
        {
            // A missing context, an unavailable service, no shipping address or no stored check
            // for the order all yield state 0 with null text.
            if (context == null || !context.Available || shippingAddress is null || !context.Checks.TryGetValue(order.Id, out var check))
                return (0, null, null, false);

            if (check.Fingerprint != context.Service.GetFingerprint(shippingAddress))
                return (4, context.ChangedText, check.Message, false);

            if (check.IsValid)
                return (1, context.ValidText, null, false);

            if (check.IsNotValid)
                return (2, context.NotValidText, check.Message, check.Suggestions.Count > 0);

            return (3, context.NotCheckedText, check.Message, false);
        }

        /// <summary>
        /// Looks up the property ignoring case; a missing property or a JSON null gives an empty
        /// string, and any other token gives its trimmed text. For example, {"Status":" In transit
        /// "} read with "status" gives "In transit".
        /// </summary>
        protected static string ReadJson(JObject json, string name)
        {
            if (!json.TryGetValue(name, StringComparison.OrdinalIgnoreCase, out var token) || token.Type == JTokenType.Null)
                return string.Empty;

            return token.ToString().Trim();
        }

        /// <summary>
        /// Sets the carrier status only when the JSON has a "status" text. When the carrier does
        /// not report delivery but the shipment already has a delivery date, it returns early,
        /// leaving the local delivered state in place.
        /// </summary>
        protected virtual async Task SetCarrierStatusAsync(
            BulkShipmentInfoModel model, 
            Shipment shipment, 
            JObject carrierStatus, 
            string checkedText)
        {
            var statusDescription = ReadJson(carrierStatus, "status");
            if (string.IsNullOrEmpty(statusDescription))
                return;

            // "delivered" counts as true only when it parses as a boolean true; missing or
            // unparsable text counts as not delivered.
            var carrierDelivered = bool.TryParse(ReadJson(carrierStatus, "delivered"), out var deliveredValue) && deliveredValue;
            if (!carrierDelivered && shipment.DeliveryDateUtc.HasValue)
                return;

            model.CarrierStatus = statusDescription;
            model.CarrierStatusDelivered = carrierDelivered;

            var lines = new List<string>();
            var scheduledDateIso = ReadJson(carrierStatus, "scheduledDateTime");
            // When the scheduled value parses, the raw text is kept and the local short date "at"
            // short time is appended in parentheses.
            if (DateTime.TryParse(ReadJson(carrierStatus, "scheduledDateTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var scheduledDateTime))
            {
                scheduledDateIso = !string.IsNullOrEmpty(scheduledDateIso)
                    ? $"{scheduledDateIso} ({scheduledDateTime.ToShortDateString()} at {scheduledDateTime.ToShortTimeString()})"
                    : scheduledDateTime.ToShortDateString() + " at " + scheduledDateTime.ToShortTimeString();
            }
            if (!string.IsNullOrEmpty(scheduledDateIso))
                lines.Add(scheduledDateIso);

            var checkedLine = ReadJson(carrierStatus, "CheckedUtc");
            // CheckedUtc is parsed as UTC, converted to the user's time zone and put into the
            // checkedText format string. When it parses, the raw value stays on the line above the
            // formatted one.
            if (DateTime.TryParse(ReadJson(carrierStatus, "CheckedUtc"), CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var checkedUtc))
            {
                var checkedLocal = await _dateTimeHelper.ConvertToUserTimeAsync(
                    DateTime.SpecifyKind(checkedUtc, DateTimeKind.Utc),
                    DateTimeKind.Utc);
                var formattedChecked = string.Format(checkedText,
                    checkedLocal.ToShortDateString() + " at " + checkedLocal.ToShortTimeString());
                checkedLine = string.IsNullOrEmpty(checkedLine)
                    ? formattedChecked
                    : checkedLine + Environment.NewLine + formattedChecked;
            }
            if (!string.IsNullOrEmpty(checkedLine))
                lines.Add(checkedLine);

            // The title holds the scheduled line and then the checked line, joined by new lines,
            // and is empty when neither exists.
            model.CarrierStatusTitle = string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// The first item has the value "0", meaning all stores. The flag is true only when more
        /// than one store exists.
        /// </summary>
        protected virtual async Task<(bool multipleStores, IList<SelectListItem> items)> PrepareStoresAsync()
        {
            var stores = await _storeService.GetAllStoresAsync();
            var items = new List<SelectListItem>();
            items.Add(new SelectListItem(await _localizationService.GetResourceAsync("Admin.SalesReport.Bestsellers.SearchStore"), "0"));
            items.AddRange(stores.Select(store => new SelectListItem(store.Name, store.Id.ToString())));
            return (stores.Count > 1, items);
        }

        /// <summary>
        /// Returns null for empty input, for a decryption that throws, or for a blank result;
        /// otherwise it returns the decrypted text trimmed.
        /// </summary>
        protected virtual string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            try
            {
                var decrypted = _encryptionService.DecryptText(value);
                return string.IsNullOrWhiteSpace(decrypted) ? null : decrypted.Trim();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Prefers the region code over the region name and appends the postal code. For example,
        /// City "Paris", Region "IDF" with no code, PostalCode "75001" and CountryCode "FR" give
        /// "Paris, IDF 75001, FR".
        /// </summary>
        protected static string FormatIpLocation(IpLocation location)
        {
            if (location == null)
                return string.Empty;

            var region = !string.IsNullOrWhiteSpace(location.RegionCode)
                ? location.RegionCode.Trim()
                : location.Region?.Trim();
            if (!string.IsNullOrWhiteSpace(location.PostalCode))
                region = string.IsNullOrEmpty(region) ? location.PostalCode.Trim() : region + " " + location.PostalCode.Trim();

            return string.Join(", ", new[] { location.City?.Trim(), region, location.CountryCode?.Trim() }
                .Where(part => !string.IsNullOrEmpty(part)));
        }

        /// <summary>
        /// AVS codes are stored as Order generic attributes with store 0 under the AVS code key.
        /// </summary>
        protected virtual IQueryable<GenericAttribute> GetAvsCodeAttributes()
        {
            return _genericAttributeRepository.Table
                .Where(item => item.KeyGroup == nameof(Order) && item.StoreId == 0 && item.Key == BulkOrderProcessingDefaults.AvsCodeAttribute);
        }

        /// <summary>
        /// Selects the order-note attributes with store 0 under the admin note key.
        /// </summary>
        protected virtual IQueryable<GenericAttribute> GetAdminNoteMarks()
        {
            return _genericAttributeRepository.Table
                .Where(item => item.KeyGroup == nameof(OrderNote) && item.StoreId == 0 && item.Key == BulkOrderProcessingDefaults.AdminNoteAttribute);
        }

        /// <summary>
        /// Builds the name line (company in parentheses after the name, or alone), the two street
        /// lines, a "City, State Zip" line and the country name, then drops blank lines. For
        /// example, City "Austin", abbreviation "TX" and zip "78701" give "Austin, TX 78701".
        /// </summary>
        protected static IList<string> GetAddressLines(Address address, IDictionary<int, string> countryNames,
            IDictionary<int, StateProvince> stateProvinces)
        {
            var lines = new List<string>();
            if (address is null)
                return lines;

            var name = (address.FirstName + " " + address.LastName).Trim();
            if (!string.IsNullOrWhiteSpace(address.Company))
                name = string.IsNullOrEmpty(name) ? address.Company.Trim() : name + " (" + address.Company.Trim() + ")";
            lines.Add(name);
            lines.Add(address.Address1?.Trim());
            lines.Add(address.Address2?.Trim());

            var province = address.StateProvinceId is > 0 && stateProvinces.TryGetValue(address.StateProvinceId.Value, out var item)
                ? item
                : null;
            // Uses the state's abbreviation, falling back to its full name when the abbreviation
            // is blank.
            var state = province is null ? null : string.IsNullOrWhiteSpace(province.Abbreviation)
                ? province.Name
                : province.Abbreviation;
            var cityLine = string.Join(" ", new[] { state?.Trim(), address.ZipPostalCode?.Trim() }
                .Where(part => !string.IsNullOrEmpty(part)));
            lines.Add(string.Join(", ", new[] { address.City?.Trim(), cityLine }.Where(part => !string.IsNullOrEmpty(part))));
            lines.Add(address.CountryId is > 0 && countryNames.TryGetValue(address.CountryId.Value, out var country) ? country : null);

            return lines.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();
        }
        /// <summary>
        /// Order data is loaded first because both enrichment steps take it as input. Each step is
        /// guarded separately, so an AVS failure does not stop the IP lookup, and the context is
        /// then finished by PreparePaymentRowContextAsync.
        /// </summary>
        protected virtual async Task<PaymentRowContext> LoadRowContextAsync(IList<Order> orders, BulkOrderProcessingSettings settings)
        {
            var context = new PaymentRowContext();
            context.OrderData = await _orderDataService.GetByOrdersAsync(orders);

            try
            {
                await _avsResultService.EnsureCodesAsync(orders, context.OrderData);
            }
            catch (Exception ex)
            {
                if (settings.showDebugInfo)
                    await _zendatraLogger.LogMessageAsync($"AVS lookup error: {ex}");
            }

            try
            {
                _ipLocationService.FillLocations(orders, context.OrderData);
            }
            catch (Exception ex)
            {
                if (settings.showDebugInfo)
                    await _zendatraLogger.LogMessageAsync($"IP lookup error: {ex}");
            }

            await PreparePaymentRowContextAsync(context, orders);
            return context;
        }

        protected virtual async Task EnsureRecentCodesAsync(BulkOrderProcessingSettings settings)
        {
            //the AVS codes are looked up only for the orders younger than the recheck age
            var recentUtc = DateTime.UtcNow.AddDays(-BulkOrderProcessingDefaults.AvsRecheckDays);
            // Loads every non-deleted order created within the recheck window; lookup errors are
            // swallowed and are logged only with debug info on.
            var orders = await _orderRepository.Table
                .Where(order => !order.Deleted && order.CreatedOnUtc >= recentUtc)
                .ToListAsync();

            try
            {
                await _avsResultService.EnsureCodesAsync(orders, await _orderDataService.GetByOrdersAsync(orders));
            }
            catch (Exception ex)
            {
                if (settings.showDebugInfo)
                    await _zendatraLogger.LogMessageAsync($"AVS lookup error: {ex}");
            }
        }

        /// <summary>
        /// Returns null when the order has no shipping address id, is picked up in store, needs no
        /// shipping or its address is not in the context, so the review sees no shipping address.
        /// </summary>
        protected static Address GetShippingAddress(Order order, PaymentRowContext context)
        {
            return order.ShippingAddressId.HasValue && !order.PickupInStore && order.ShippingStatus != ShippingStatus.ShippingNotRequired
                && context.Addresses.TryGetValue(order.ShippingAddressId.Value, out var address)
                    ? address
                    : null;
        }

        protected static string GetCountryCode(Address address, PaymentRowContext context)
        {
            // Null when the country id is missing, zero or not loaded in the context.
            return address?.CountryId is > 0 && context.Countries.TryGetValue(address.CountryId.Value, out var country)
                ? country.TwoLetterIsoCode
                : null;
        }

        protected static string GetStateCode(Address address, PaymentRowContext context)
        {
            // Null when the state id is missing, zero or not loaded in the context; otherwise the
            // abbreviation is returned as stored.
            return address?.StateProvinceId is > 0 && context.StateProvinces.TryGetValue(address.StateProvinceId.Value, out var state)
                ? state.Abbreviation
                : null;
        }

        protected static PaymentReviewAddress GetReviewAddress(Address address, PaymentRowContext context)
        {
            // Only the country code, state code and city are passed to the review rules.
            return address is null
                ? null
                : new PaymentReviewAddress
                {
                    CountryCode = GetCountryCode(address, context),
                    StateCode = GetStateCode(address, context),
                    City = address.City
                };
        }

        protected virtual async Task<PaymentReview> ReviewPaymentAsync(Order order, PaymentRowContext context,
            BulkOrderProcessingSettings settings)
        {
            // A missing order data entry leaves the AVS and IP fields null instead of failing.
            context.OrderData.TryGetValue(order.Id, out var orderData);
            context.Addresses.TryGetValue(order.BillingAddressId, out var billingAddress);
            var shippingAddress = GetShippingAddress(order, context);

            return await _reviewRuleService.ReviewPaymentAsync(new PaymentReviewData
            {
                AvsCode = orderData?.AvsCode,
                CaptureFailed = !string.IsNullOrEmpty(orderData?.LastCaptureError) && order.PaymentStatus == PaymentStatus.Authorized,
                IpCountryCode = orderData?.IpLocation?.CountryCode,
                IpRegionCode = orderData?.IpLocation?.RegionCode,
                IpCity = orderData?.IpLocation?.City,
                Billing = GetReviewAddress(billingAddress, context) ?? new(),
                Shipping = GetReviewAddress(shippingAddress, context)
            }, settings);
        }

        /// <summary>
        /// ReviewGoodValue (ignoring case) matches any of the three good verdicts. Any other filter
        /// is parsed as an integer and compared with the verdict's enum value, as the verdict
        /// dropdown produces; a non-numeric filter returns false.
        /// </summary>
        protected static bool MatchesVerdictFilter(PaymentVerdict verdict, string verdictFilter)
        {
            if (verdictFilter.Equals(ReviewGoodValue, StringComparison.InvariantCultureIgnoreCase))
                return verdict is PaymentVerdict.GoodAvs or PaymentVerdict.GoodAddresses or PaymentVerdict.GoodAvsAndAddresses;

            return int.TryParse(verdictFilter, out var filterValue) && (int)verdict == filterValue;
        }
    }
}
