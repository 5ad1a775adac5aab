/*
 * Builds the view model for one order's bulk-processing summary card. PrepareOrderCardModelAsync
 * loads the plugin settings and the order's stored BulkOrderData, then tries to enrich that data
 * with AVS codes and IP locations. It runs a fulfillment check, loads the billing and shipping
 * addresses in one query and looks up their country and state, and passes all of this to the
 * review rule service. The review result, the approve state and the stored data are then mapped
 * onto the card, with the approval time shown in user time and the AVS and CVV2 codes given as
 * text.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Represents the order card model factory.
/// </summary>
public class BulkOrderModelFactory
{
    private readonly ZENDATRALogger _zendatraLogger;
    private readonly IAvsResultService _avsResultService;
    private readonly IBulkOrderDataService _orderDataService;
    private readonly ICountryService _countryService;
    private readonly ICustomerService _customerService;
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly IFulfillmentCheckService _fulfillmentCheckService;
    private readonly IIpLocationService _ipLocationService;
    private readonly ILocalizationService _localizationService;
    private readonly IRepository<Address> _addressRepository;
    private readonly IReviewRuleService _reviewRuleService;
    private readonly ISettingService _settingService;
    private readonly IStateProvinceService _stateProvinceService;

    /// <summary>
    /// Initializes a new instance of the <see cref="BulkOrderModelFactory"/> class.
    /// </summary>
    /// <param name="zendatraLogger">The logger.</param>
    /// <param name="avsResultService">The AVS result service.</param>
    /// <param name="orderDataService">The order data service.</param>
    /// <param name="countryService">The country service.</param>
    /// <param name="customerService">The customer service.</param>
    /// <param name="dateTimeHelper">The date time helper.</param>
    /// <param name="fulfillmentCheckService">The fulfillment check service.</param>
    /// <param name="ipLocationService">The IP location service.</param>
    /// <param name="localizationService">The localization service.</param>
    /// <param name="addressRepository">The address repository.</param>
    /// <param name="reviewRuleService">The review rule service.</param>
    /// <param name="settingService">The setting service.</param>
    /// <param name="stateProvinceService">The state province service.</param>
    public BulkOrderModelFactory(
        ZENDATRALogger zendatraLogger,
        IAvsResultService avsResultService,
        IBulkOrderDataService orderDataService,
        ICountryService countryService,
        ICustomerService customerService,
        IDateTimeHelper dateTimeHelper,
        IFulfillmentCheckService fulfillmentCheckService,
        IIpLocationService ipLocationService,
        ILocalizationService localizationService,
        IRepository<Address> addressRepository,
        IReviewRuleService reviewRuleService,
        ISettingService settingService,
        IStateProvinceService stateProvinceService)
    {
        _zendatraLogger = zendatraLogger;
        _avsResultService = avsResultService;
        _orderDataService = orderDataService;
        _countryService = countryService;
        _customerService = customerService;
        _dateTimeHelper = dateTimeHelper;
        _fulfillmentCheckService = fulfillmentCheckService;
        _ipLocationService = ipLocationService;
        _localizationService = localizationService;
        _addressRepository = addressRepository;
        _reviewRuleService = reviewRuleService;
        _settingService = settingService;
        _stateProvinceService = stateProvinceService;
    }

    /// <summary>
    /// Prepares the bulk order summary card.
    /// </summary>
    /// <param name="order">The order.</param>
    /// <returns>A task with the bulk order summary card.</returns>
    public virtual async Task<BulkOrderCardModel> PrepareOrderCardModelAsync(Order order)
    {
        // Rejects a null order before any setting or data lookup runs.
        ArgumentNullException.ThrowIfNull(order);

        var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
        // The data, AVS, IP and fulfillment services take collections, so the single order is
        // wrapped in a one-element list to reuse those calls.
        var orders = new List<Order> { order };
        IDictionary<int, BulkOrderData> orderData = await _orderDataService.GetByOrdersAsync(orders);

        // An enrichment failure does not stop the card from being built; it falls back to whatever
        // orderData already holds. The exception is logged only when showDebugInfo is set and is
        // otherwise dropped.
        try
        {
            await _avsResultService.EnsureCodesAsync(orders, orderData);
            _ipLocationService.FillLocations(orders, orderData);
        }
        catch (Exception ex)
        {
            if (settings.showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync($"Order {order.Id}: Enrichment failed after evaluation: {ex}");
            }
        }

        // Requires the data service to have returned an entry keyed by this order's id, because
        // the indexer is used rather than TryGetValue.
        var data = orderData[order.Id];
        var fulfillment = await _fulfillmentCheckService.CheckAsync(orders, detailed: false);

        // The fulfillment map may lack this order, in which case fulfillmentResult stays null and
        // is passed to the rule evaluation as null.
        fulfillment.TryGetValue(order.Id, out FulfillmentResult? fulfillmentResult);

        // Keeps only positive, distinct ids, so ToDictionary below never sees a duplicate key. For
        // example, billing 5 with shipping 5 gives [5], and billing 5 with no shipping gives [5]
        // because the null maps to 0 and is filtered out.
        var addressIds = new[] { order.BillingAddressId, order.ShippingAddressId ?? 0 }
            .Where(id => id > 0)
            .Distinct()
            .ToArray();

        // Fetches both addresses in a single query and indexes them by id for the lookups below.
        var addresses = (await _addressRepository.Table
            .Where(address => addressIds.Contains(address.Id))
            .ToListAsync())
            .ToDictionary(address => address.Id);

        // billingAddress is left null when no row with that id was found.
        addresses.TryGetValue(order.BillingAddressId, out var billingAddress);

        Address? shippingAddress = null;

        if (order.ShippingAddressId.HasValue)
            addresses.TryGetValue(order.ShippingAddressId.Value, out shippingAddress);

        // The country is fetched only for a positive CountryId; otherwise it is null and a null
        // ISO code reaches the evaluation.
        var billingCountry = billingAddress?.CountryId is > 0
            ? await _countryService.GetCountryByIdAsync(billingAddress.CountryId.Value)
            : null;

        var shippingCountry = shippingAddress?.CountryId is > 0
            ? await _countryService.GetCountryByIdAsync(shippingAddress.CountryId.Value)
            : null;

        // Only the billing state is resolved; the evaluation receives no shipping state
        // abbreviation.
        var billingStateProvince = billingAddress?.StateProvinceId is > 0
            ? await _stateProvinceService.GetStateProvinceByIdAsync(billingAddress.StateProvinceId.Value)
            : null;

        var reviewResult = await _reviewRuleService.EvaluateAsync(order, data, fulfillmentResult, billingAddress, shippingAddress, billingCountry?.TwoLetterIsoCode, shippingCountry?.TwoLetterIsoCode, billingStateProvince?.Abbreviation, settings);

        // Whether the current user may approve is computed separately from the review reasons and
        // only drives CanApprove.
        var approveState = await _reviewRuleService.GetApproveStateAsync(order, data);
        return new BulkOrderCardModel
        {
            OrderId = order.Id,
            CustomOrderNumber = order.CustomOrderNumber,
            Approved = data.Approved,
            ApprovedOn = data.ApprovedOnUtc.HasValue ? await _dateTimeHelper.ConvertToUserTimeAsync(data.ApprovedOnUtc.Value, DateTimeKind.Utc) : null,
            ApprovedBy = data.ApprovedByCustomerId > 0 ? (await _customerService.GetCustomerByIdAsync(data.ApprovedByCustomerId))?.Email : null,
            CanApprove = approveState.CanAssign,
            AvsCode = data.AvsCode,
            AvsText = await _avsResultService.DescribeAsync(data.AvsCode),
            AvsHold = reviewResult.AvsHold,
            AvsSource = data.AvsSource != AvsSource.None
                ? await _localizationService.GetLocalizedEnumAsync(data.AvsSource)
                : null,
            Cvv2Code = data.Cvv2Code,
            Cvv2Text = await _avsResultService.DescribeAsync(data.Cvv2Code, isCvv: true),
            Reasons = reviewResult.Reasons.Select(reason => new BulkOrderReasonModel
            {
                Text = reason.Text,
                Level = (int) reason.Level
            }).ToList()
        };
    }
}
