/*
 * Fills a payment search model with grid paging, flags from the plugin settings and the option
 * lists behind each filter dropdown. The settings are loaded once and supply the batch size, the
 * plugin-disabled flag, the payment-source names and the AVS hold codes. Several lists come from
 * live order data: the distinct payment method system names, the payment-source kinds parsed from
 * the custom values of the newest orders, and the AVS codes stored as order generic attributes.
 * Every list starts with an "any" item whose value is an empty string, so an empty value means no
 * filter. EnsureRecentCodesAsync runs before the AVS codes are read, so recent orders can add
 * their codes to that list.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Web.Framework.Models.Extensions;
using System.Linq.Expressions;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Represents the bulk action model factory
/// </summary>
public partial class BulkActionModelFactory
{
    public async Task<BulkPaymentSearchModel> PrepareSearchModelAsync(BulkPaymentSearchModel searchModel)
    {
        // A null model throws ArgumentNullException before any settings or data are loaded.
        ArgumentNullException.ThrowIfNull(searchModel);
        var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
        var any = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.AnyResourceName);
        searchModel.SetGridPageSize(BulkOrderProcessingDefaults.BulkGridPageSize, BulkOrderProcessingDefaults.BulkGridPageSizes);
        // Keeps the batch size between 1 and MaxOrdersPerRequest: a stored 0 becomes 1, and a
        // value above the maximum becomes the maximum.
        searchModel.OrdersPerRequest = Math.Clamp(settings.OrdersPerRequest, 1, BulkOrderProcessingDefaults.MaxOrdersPerRequest);
        searchModel.PluginDisabled = !settings.Enabled;
        searchModel.ApproveOnCapture = settings.ApproveOnCapture;

        (searchModel.MultipleStores, searchModel.AvailableStores) = await PrepareStoresAsync();
        // Each status list is built by the same generic helper from its enum and is headed by the
        // shared "any" text.
        searchModel.AvailableOrderStatuses = await PrepareStatusItemsAsync<OrderStatus>(any);
        searchModel.AvailablePaymentStatuses = await PrepareStatusItemsAsync<PaymentStatus>(any);
        searchModel.AvailableShippingStatuses = await PrepareStatusItemsAsync<ShippingStatus>(any);
        searchModel.AvailablePaymentMethods.Add(new SelectListItem(any, string.Empty));
        // Distinct system names are taken in the database from non-deleted orders only; null and
        // blank names are removed in memory below.
        var paymentSystemNames = await _orderRepository.Table
            .Where(order => !order.Deleted)
            .Select(order => order.PaymentMethodSystemName)
            .Distinct()
            .ToListAsync();
        var paymentMethodItems = new List<SelectListItem>();
        // The item's text is the resolved display name, while its value stays the raw system name
        // that the search filters on.
        foreach (var systemName in paymentSystemNames.Where(systemName => !string.IsNullOrWhiteSpace(systemName)))
        {
            paymentMethodItems.Add(new SelectListItem(await GetPaymentMethodNameAsync(systemName!), systemName!));
        }
        // Sorting happens after the loop because the display names are only known once the async
        // lookups finish; the sort uses the current culture and ignores case.
        foreach (var item in paymentMethodItems.OrderBy(item => item.Text, StringComparer.CurrentCultureIgnoreCase))
        {
            searchModel.AvailablePaymentMethods.Add(item);
        }

        searchModel.AvailablePaymentSources.Add(new SelectListItem(any, string.Empty));
        var paymentSourceNames = GetPaymentSourceNames(settings);
        // The order scan runs only when payment-source names are configured; otherwise the list
        // holds just the "any" and "none" items.
        if (paymentSourceNames.Any())
        {
            // Only the newest PaymentSourceScanOrders orders by Id are scanned, so a source kind
            // that appears only on older orders gets no item.
            var recentCustomValues = await _orderRepository.Table
                .Where(order => !order.Deleted && order.CustomValuesXml != null && order.CustomValuesXml != string.Empty)
                .OrderByDescending(order => order.Id)
                .Take(BulkOrderProcessingDefaults.PaymentSourceScanOrders)
                .Select(order => order.CustomValuesXml!)
                .ToListAsync();
            // Kinds are deduplicated ignoring case, so "Card" and "card" give one item. The first
            // spelling seen is kept, which comes from the newest order.
            foreach (var kind in recentCustomValues
                         .Select(value => TryGetPaymentSourceKind(value, paymentSourceNames, out var knownKind) ? knownKind : null)
                         .Where(kind => !string.IsNullOrEmpty(kind))
                         .Distinct(StringComparer.InvariantCultureIgnoreCase)
                         .OrderBy(kind => kind, StringComparer.CurrentCultureIgnoreCase))
            {
                // The prefix keeps kind values apart from the empty "any" value and the
                // PaymentSourceNone value.
                searchModel.AvailablePaymentSources.Add(new SelectListItem(kind!, BulkOrderProcessingDefaults.PaymentSourceFilterPrefix + kind));
            }
        }

        // The "none" item is always added last, even when no scan ran.
        searchModel.AvailablePaymentSources.Add(new SelectListItem(
            await _localizationService.GetResourceAsync(BulkOrderProcessingResources.PaymentSourceNone), BulkOrderProcessingDefaults.PaymentSourceNone));

        // Refreshes stored AVS codes for recent orders first, so the attribute query below can see
        // them.
        await EnsureRecentCodesAsync(settings);
        searchModel.AvailableAvsFilters.Add(new SelectListItem(any, string.Empty));
        var holdCodes = GetHoldCodes(settings);
        // The hold item is added only when hold codes are configured; its label lists them joined
        // by ", ".
        if (holdCodes.Any())
        {
            searchModel.AvailableAvsFilters.Add(new SelectListItem(
                string.Format(await _localizationService.GetResourceAsync(BulkOrderProcessingResources.AvsFilterHold),
                    string.Join(", ", holdCodes)),
                BulkOrderProcessingDefaults.AvsHoldFilterValue));
        }
        // The AVS "none" item reuses the PaymentSourceNone value as its sentinel.
        searchModel.AvailableAvsFilters.Add(new SelectListItem(
            await _localizationService.GetResourceAsync(BulkOrderProcessingResources.AvsFilterNone), BulkOrderProcessingDefaults.PaymentSourceNone));
        // Joins non-deleted orders to their AVS code attributes and drops null or empty values.
        var codeQuery = from order in _orderRepository.Table
                        join attribute in GetAvsCodeAttributes() on order.Id equals attribute.EntityId
                        where !order.Deleted && attribute.Value != null && attribute.Value != string.Empty
                        select attribute.Value;
        // Values are made distinct in the database, then trimmed, upper-cased and made distinct
        // again, so " y" and "Y" collapse to one "Y" item.
        var normalized = (await codeQuery.Distinct().ToListAsync())
            .Select(code => code.Trim().ToUpperInvariant()).Distinct();
        foreach (var code in normalized.OrderBy(code => code))
        {
            var label = await _avsResultService.DescribeAsync(code, false);
            // When the description is empty or equals the code, only the code is shown; otherwise
            // the text reads "Y " followed by the description.
            var text = string.IsNullOrEmpty(label) || label == code ? code : $"{code} {label}";
            searchModel.AvailableAvsFilters.Add(new SelectListItem(text, BulkOrderProcessingDefaults.AvsFilterPrefix + code));
        }
        // The verdict list is "any", then "none", then the verdicts in a fixed order. Each value
        // is the verdict's integer, which MatchesVerdictFilter parses back.
        searchModel.AvailableVerdicts.Add(new SelectListItem(any, string.Empty));
        searchModel.AvailableVerdicts.Add(new SelectListItem(
            await _localizationService.GetResourceAsync(BulkOrderProcessingResources.VerdictNone), BulkOrderProcessingDefaults.VerdictNoneValue));
        foreach (var verdict in new[]
        {
            PaymentVerdict.GoodAvsAndAddresses,
            PaymentVerdict.GoodAddresses,
            PaymentVerdict.GoodAvs,
            PaymentVerdict.Bad,
            PaymentVerdict.Unknown,
        })
        {
            searchModel.AvailableVerdicts.Add(new SelectListItem(
                await _reviewRuleService.GetVerdictNameAsync(verdict), ((int)verdict).ToString()));
        }

        // Returns the same instance that was passed in, now filled.
        return searchModel;
    }
}
