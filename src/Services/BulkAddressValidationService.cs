/*
 * Validates each order's shipping address by copying it into an AddressModel and running the
 * resolved IValidator<AddressModel> while a request flag sits in HttpContext.Items, then reading
 * the JSON result the validator leaves in the same Items collection. ValidateOrderAsync stamps
 * that result with an address fingerprint and time, saves it as a generic attribute on the order
 * and turns it into a localized BulkActionResult. GetChecksAsync and GetCheckAsync read the stored
 * results back in bulk. ApplySuggestionAsync needs a stored invalid check whose fingerprint still
 * matches the address; it copies the chosen suggestion onto the address, adds a hidden order note
 * and validates again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Web.Models.Common;
using Newtonsoft.Json;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Batch address validation. Invokes the installed address-validation plugin at run time,
    /// via nopCommerce's own registered validator pipeline, for the address of every selected order; stores each
    /// result keyed to the exact address it checked (so a since-edited address is never mistaken for a verified one);
    /// offers "Suggested fix" one-click apply with an internal order note.
    /// </summary>
    public class BulkAddressValidationService : IBulkAddressValidationService
    {
        /// <summary>
        /// Maximum number of order ids put into one Contains query in GetChecksAsync; for example,
        /// 2500 distinct ids become three queries of 1000, 1000 and 500.
        /// </summary>
        private const int BatchSize = 1000;

        private readonly ZENDATRALogger _zendatraLogger;
        private readonly IAddressService _addressService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        private readonly IOrderService _orderService;
        private readonly IPluginService _pluginService;
        private readonly Nop.Data.IRepository<Nop.Core.Domain.Common.GenericAttribute> _genericAttributeRepository;
        private readonly ISettingService _settingService;

        /// <summary>
        /// Holds the first availability answer, true or false, for the lifetime of this service
        /// instance, so later calls skip the plugin and setting lookups.
        /// </summary>
        private bool? _availabilityCache;

        public BulkAddressValidationService(
            ZENDATRALogger zendatraLogger,
            IAddressService addressService,
            IGenericAttributeService genericAttributeService,
            IHttpContextAccessor httpContextAccessor,
            ILocalizationService localizationService,
            ILogger logger,
            IOrderService orderService,
            IPluginService pluginService,
            Nop.Data.IRepository<Nop.Core.Domain.Common.GenericAttribute> genericAttributeRepository,
            ISettingService settingService)
        {
            _zendatraLogger = zendatraLogger;
            _addressService = addressService;
            _genericAttributeService = genericAttributeService;
            _httpContextAccessor = httpContextAccessor;
            _localizationService = localizationService;
            _logger = logger;
            _orderService = orderService;
            _pluginService = pluginService;
            _genericAttributeRepository = genericAttributeRepository;
            _settingService = settingService;
        }

        private async Task<string> TextAsync(string key)
        {
            return await _localizationService.GetResourceAsync(key);
        }

        public virtual async Task<bool> IsAvailableAsync()
        {
            if (_availabilityCache.HasValue)
                return _availabilityCache.Value;

            var available = false;
            try
            {
                // Both conditions must hold: the plugin is installed, and the enable setting is
                // true, which defaults to false when the key is missing.
                var descriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(BulkOrderProcessingDefaults.AddressValidationSystemName, LoadPluginsMode.InstalledOnly);
                if (descriptor != null)
                    available = await _settingService.GetSettingByKeyAsync(BulkOrderProcessingDefaults.AddressValidationEnabledSettingKey, false);
            }
            catch (Exception ex)
            {
                // Logging is wrapped in its own try so a logging failure cannot escape; after any
                // exception, available stays false and that false is cached as well.
                try { await _logger.WarningAsync("BulkOrderProcessing: address-validation availability check failed: " + ex.Message, ex); } catch { }
            }

            _availabilityCache = available;
            return available;
        }

        public virtual async Task<Nop.Core.Domain.Common.Address> GetShippingAddressAsync(Order order)
        {
            // Returns null for a null order, an order with no shipping address id, pickup in store
            // or no shipping required, so callers treat all of these as "nothing to validate".
            if (order == null || !order.ShippingAddressId.HasValue || order.PickupInStore || order.ShippingStatus == Nop.Core.Domain.Shipping.ShippingStatus.ShippingNotRequired)
                return null;

            return await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value);
        }

        public virtual string GetFingerprint(Nop.Core.Domain.Common.Address address)
        {
            // Each text part becomes empty when null, then is trimmed and upper-cased, so
            // differences in case or surrounding spaces do not change the fingerprint.
            string Part(string value) => (value ?? string.Empty).Trim().ToUpperInvariant();
            if (address == null)
                return string.Empty;

            // Example: "12 Main St ", null, "paris", no state, "75001", country 5 gives "12 MAIN
            // ST||PARIS|0|75001|5". Names, email, phone and county are not included, so editing
            // them does not make a stored check stale.
            return string.Join("|", Part(address.Address1), Part(address.Address2), Part(address.City),
                address.StateProvinceId ?? 0, Part(address.ZipPostalCode), address.CountryId ?? 0);
        }

        public virtual async Task<BulkActionResult> ValidateOrderAsync(int orderId, string batchId)
        {
            // OrderId is set before any early return, so every result row can be matched to its
            // order; CustomOrderNumber is filled only once the order has loaded.
            var result = new BulkActionResult { OrderId = orderId };
            try
            {
                var order = await _orderService.GetOrderByIdAsync(orderId);
                if (order == null || order.Deleted)
                    return await BuildResultAsync(result, BulkResult.Skipped, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressResult.Skipped"));

                result.CustomOrderNumber = order.CustomOrderNumber;

                // Availability is checked after the order loads, so an "unavailable" Skipped row
                // still shows the order number.
                if (!await IsAvailableAsync())
                    return await BuildResultAsync(result, BulkResult.Skipped, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressValidationUnavailable"));

                var address = await GetShippingAddressAsync(order);
                if (address == null)
                    return await BuildResultAsync(result, BulkResult.Skipped, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressNoShippingAddress"));

                var check = await ValidateAddressAsync(address);
                if (check == null)
                    return await BuildResultAsync(result, BulkResult.Skipped, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressCheckFailed"));

                // Every check the validator returns is saved and overwrites the earlier one,
                // whatever its result, so a NotChecked or invalid outcome also replaces an older
                // valid check.
                check.Suggestions ??= new List<AddressCheckSuggestion>();
                check.Fingerprint = GetFingerprint(address);
                check.CheckedOnUtc = DateTime.UtcNow;
                await _genericAttributeService.SaveAttributeAsync(order, BulkOrderProcessingDefaults.AddressCheckAttribute, JsonConvert.SerializeObject(check));

                if (await GetShowDebugInfoAsync())
                    await _zendatraLogger.LogMessageAsync($"BulkOrderProcessing: Order {orderId} (batchId={batchId}) - address check result={check.Result}, suggestions={check.Suggestions.Count}, message={check.Message}");

                // IsValid is tested before IsNotValid, so it wins if a check somehow reports both.
                if (check.IsValid)
                    return await BuildResultAsync(result, BulkResult.Success, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressResult.Valid"));

                if (check.IsNotValid)
                {
                    var message = check.Message;
                    // The resource is formatted with the suggestion count, so with two suggestions
                    // the validator's message is followed by " | " and that text filled with 2.
                    if (check.Suggestions.Count > 0)
                        message += " | " + string.Format(await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressResult.DeclinedSuggestions"), check.Suggestions.Count);
                    return await BuildResultAsync(result, BulkResult.Declined, message);
                }

                // Could not verify (validator said NotChecked without a clear-cut invalid, or an unexpected result): a soft signal, not a block.
                if (string.Equals(check.Result, "NotChecked", StringComparison.OrdinalIgnoreCase))
                    return await BuildResultAsync(result, BulkResult.Error, check.Message);

                // Any result other than valid, invalid or NotChecked ends as Skipped.
                return await BuildResultAsync(result, BulkResult.Skipped, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressResult.Skipped"));
            }
            catch (Exception ex)
            {
                // A failing logger is ignored so the Error result is still returned; an exception
                // from the localization lookup in this catch block would still propagate.
                try { await _logger.ErrorAsync($"BulkOrderProcessing: Error validating address for order {orderId}.", ex); } catch { }
                return await BuildResultAsync(result, BulkResult.Error, string.Format(await _localizationService.GetResourceAsync("Plugins.MelveVo.BulkOrderProcessing.AddressValidationError"), ex.Message));
            }
        }

        /// <summary>
        /// Runs the installed address-validation plugin's own validator over <paramref name="address"/> by routing
        /// the request through nopCommerce's resolved IValidator&lt;AddressModel&gt; within the current HttpContext.
        /// Returns null when there is no HttpContext, the validator is not resolvable or no result was produced,
        /// so the caller can degrade to Skipped rather than throw.
        /// </summary>
        private async Task<AddressCheck> ValidateAddressAsync(Nop.Core.Domain.Common.Address address)
        {
            // Background callers without a request have no HttpContext and get null, which the
            // caller reports as Skipped.
            var httpContext = _httpContextAccessor.HttpContext;
            if (httpContext == null)
                return null;

            var model = new AddressModel
            {
                FirstName = address.FirstName,
                LastName = address.LastName,
                Email = address.Email,
                Company = address.Company,
                CountryId = address.CountryId,
                StateProvinceId = address.StateProvinceId,
                County = address.County,
                City = address.City,
                Address1 = address.Address1,
                Address2 = address.Address2,
                ZipPostalCode = address.ZipPostalCode,
                PhoneNumber = address.PhoneNumber,
                FaxNumber = address.FaxNumber
            };

            // The validator is resolved from the engine container on every call rather than
            // injected through the constructor.
            var validator = EngineContext.Current.Resolve<IValidator<AddressModel>>();
            if (validator == null)
                return null;

            // The flag is present only while ValidateAsync runs; the FluentValidation result
            // itself is discarded, and only what the validator writes under the response key is
            // used.
            httpContext.Items[BulkOrderProcessingDefaults.AddressValidationRequestItemKey] = "true";
            try
            {
                await validator.ValidateAsync(model);
            }
            finally
            {
                // Removal in finally keeps the flag from leaking into any later validation in the
                // same request, even when the validator throws.
                httpContext.Items.Remove(BulkOrderProcessingDefaults.AddressValidationRequestItemKey);
            }

            if (!httpContext.Items.TryGetValue(BulkOrderProcessingDefaults.AddressValidationResponseItemKey, out var raw))
                return null;

            // The response is removed once read, so the next order checked in the same request
            // cannot pick up this order's result.
            httpContext.Items.Remove(BulkOrderProcessingDefaults.AddressValidationResponseItemKey);
            var payload = raw as string;
            // Malformed JSON throws here; ValidateOrderAsync's catch turns that into an Error row.
            return !string.IsNullOrWhiteSpace(payload) ? JsonConvert.DeserializeObject<AddressCheck>(payload) : null;
        }

        public virtual async Task<IDictionary<int, AddressCheck>> GetChecksAsync(IList<int> orderIds)
        {
            var result = new Dictionary<int, AddressCheck>();
            if (orderIds == null || !orderIds.Any())
                return result;

            var keyGroup = BulkOrderProcessingDefaults.OrderEntityName;
            var key = BulkOrderProcessingDefaults.AddressCheckAttribute;
            // Distinct drops repeated ids before chunking, so each order is queried once.
            foreach (var ids in orderIds.Distinct().Chunk(BatchSize))
            {
                // The repository is queried directly so each chunk costs one query rather than one
                // per order; only StoreId 0 rows are read, which is the store SaveAttributeAsync
                // uses when no store id is given.
                var rows = await _genericAttributeRepository.Table
                    .Where(ga => ga.KeyGroup == keyGroup && ga.StoreId == 0 && ga.Key == key && ids.Contains(ga.EntityId))
                    .Select(ga => new { ga.EntityId, ga.Value })
                    .ToListAsync();
                // Orders with no row, a blank value or JSON that cannot be parsed are left out of
                // the dictionary without any error.
                foreach (var row in rows.Where(row => !string.IsNullOrWhiteSpace(row.Value)))
                {
                    try
                    {
                        var check = JsonConvert.DeserializeObject<AddressCheck>(row.Value);
                        if (check != null)
                        {
                            check.Suggestions ??= new List<AddressCheckSuggestion>();
                            // If an order has more than one matching row, the last one read
                            // replaces the others.
                            result[row.EntityId] = check;
                        }
                    }
                    catch { }
                }
            }
            return result;
        }

        public virtual async Task<AddressCheck> GetCheckAsync(Order order)
        {
            if (order == null)
                return null;

            // A single order goes through the batch path, so parsing and the empty-suggestions
            // default behave the same for both.
            var checks = await GetChecksAsync(new List<int> { order.Id });
            return checks.TryGetValue(order.Id, out var check) ? check : null;
        }

        public virtual async Task<(bool Success, string Message)> ApplySuggestionAsync(int orderId, int index)
        {
            var order = await _orderService.GetOrderByIdAsync(orderId);
            if (order == null || order.Deleted)
                return (false, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.OrderNotFound"));

            var address = await GetShippingAddressAsync(order);
            if (address == null)
                return (false, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.NoAddress"));

            var check = await GetCheckAsync(order);
            // Any change to a fingerprinted field since the check, or a check that is valid or
            // missing, blocks applying, because the suggestions may not fit the current address.
            if (check == null || !check.IsNotValid || check.Fingerprint != GetFingerprint(address))
                return (false, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.StaleCheck"));

            // The index is zero-based and must be within the stored suggestions; for three
            // suggestions, 0 to 2 are accepted.
            if (index < 0 || index >= check.Suggestions.Count)
                return (false, await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.SuggestionNotFound"));

            var suggestion = check.Suggestions[index];
            // The old address text is captured before it is changed so the order note can record
            // what was replaced.
            var before = FormatAddress(address);

            // Address1, City and ZipPostalCode are always overwritten, even with empty values;
            // Address2, country and state change only when the suggestion supplies them.
            address.Address1 = suggestion.Address1;
            if (!string.IsNullOrWhiteSpace(suggestion.Address2))
                address.Address2 = suggestion.Address2;
            address.City = suggestion.City;
            address.ZipPostalCode = suggestion.ZipPostalCode;
            if ((suggestion.CountryId ?? 0) > 0)
                address.CountryId = suggestion.CountryId;
            if ((suggestion.StateProvinceId ?? 0) > 0)
                address.StateProvinceId = suggestion.StateProvinceId;

            // The address is saved before the note is written, so a failed note does not undo the
            // change.
            await _addressService.UpdateAddressAsync(address);

            try
            {
                await _orderService.InsertOrderNoteAsync(new OrderNote
                {
                    OrderId = order.Id,
                    Note = BulkOrderProcessingDefaults.OrderNotePrefix + " " + string.Format(await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.OrderNote"), suggestion.Text, before),
                    DisplayToCustomer = false,
                    CreatedOnUtc = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                // Note failures are swallowed and only logged when debug output is on.
                if (await GetShowDebugInfoAsync())
                    await _zendatraLogger.LogMessageAsync($"BulkOrderProcessing: Failed to add audit order note for order {order.Id}: {ex.Message}");
            }

            // Validation runs again under a new batch id, which saves a fresh check for the
            // changed address; success is returned even if that new check is declined, with its
            // message passed on.
            var result = await ValidateOrderAsync(order.Id, Guid.NewGuid().ToString());
            return (true, string.Format(await TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.Applied"), result.Message));
        }

        #region Helpers

        /// <summary>
        /// Builds a BulkActionResult with its Result localized up-front.
        /// </summary>
        private async Task<BulkActionResult> BuildResultAsync(BulkActionResult result, BulkResult bulkResult, string message)
        {
            // ResultId holds the enum's numeric value and Result its localized name, so callers
            // get both without another lookup.
            result.ResultId = (int)bulkResult;
            result.Result = await _localizationService.GetLocalizedEnumAsync(bulkResult);
            result.Message = message;
            return result;
        }

        private static string FormatAddress(Nop.Core.Domain.Common.Address address)
        {
            if (address == null)
                return string.Empty;

            // Blank parts are dropped and the rest trimmed, so "12 Main St", null, " Paris",
            // "75001" becomes "12 Main St, Paris, 75001".
            return string.Join(", ", new[] { address.Address1, address.Address2, address.City, address.ZipPostalCode }
                .Where(part => !string.IsNullOrWhiteSpace(part))
                .Select(part => part.Trim()));
        }

        private async Task<bool> GetShowDebugInfoAsync()
        {
            // Settings are loaded on every call, so a change to showDebugInfo takes effect at
            // once.
            return (await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>()).showDebugInfo;
        }

        #endregion
    }
}
