using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Bulk action model factory.
/// </summary>
public partial class BulkActionModelFactory
{
    #region Methods

    /// <summary>
    /// Fills the payment-row preparation context: address + country/state lookups for the involved orders.
    /// </summary>
    /// <param name="context">Preparation context to fill.</param>
    /// <param name="orders">Orders being processed.</param>
    private async Task PreparePaymentRowContextAsync(PaymentRowContext context, IList<Order> orders)
    {
        context.Addresses = await LoadAddressesByIdAsync(orders
            .Select(order => order.BillingAddressId)
            .Concat(orders.Where(order => order.ShippingAddressId.HasValue).Select(order => order.ShippingAddressId.Value))
            .Concat(orders.Where(order => order.PickupInStore && order.PickupAddressId.HasValue).Select(order => order.PickupAddressId.Value)));

        var countries = await _countryService.GetCountriesByIdsAsync([.. context.Addresses.Values
            .Where(address => address.CountryId > 0)
            .Select(address => address.CountryId.Value)
            .Distinct()]);

        context.Countries = countries.ToDictionary(country => country.Id);
        context.CountryNames = [];
        foreach (var country in context.Countries.Values)
        {
            context.CountryNames[country.Id] = await _localizationService.GetLocalizedAsync(country, country => country.Name);
        }

        context.StateProvinces = [];
        foreach (var stateProvinceId in context.Addresses.Values
            .Where(address => address.StateProvinceId > 0)
            .Select(address => address.StateProvinceId.Value)
            .Distinct())
        {
            var stateProvince = await _stateProvinceService.GetStateProvinceByIdAsync(stateProvinceId);
            if (stateProvince != null)
            {
                context.StateProvinces[stateProvinceId] = stateProvince;
            }
        }
    }

    /// <summary>
    /// Prepares the old/new shipping-address comparison for a single order, including the suggestions
    /// (only populated when the current address fails validation and has not changed since the check).
    /// </summary>
    /// <param name="order">Order.</param>
    /// <param name="address">Current shipping address.</param>
    /// <param name="check">Result of the address check.</param>
    /// <param name="fingerprint">Fingerprint of the current address.</param>
    /// <returns>Shipping address suggestions model for the order.</returns>
    private async Task<BulkAddressSuggestionsModel> PrepareShippingAddressSuggestionsAsync(Order order, Address address,
        AddressCheck check, string fingerprint)
    {
        ArgumentNullException.ThrowIfNull(order);

        var countryNames = new Dictionary<int, string>();
        var country = await _countryService.GetCountryByIdAsync(address?.CountryId ?? 0);
        if (country != null)
        {
            countryNames[country.Id] = await _localizationService.GetLocalizedAsync(country, country => country.Name);
        }

        var stateProvinces = new Dictionary<int, StateProvince>();
        var stateProvince = await _stateProvinceService.GetStateProvinceByIdAsync(address?.StateProvinceId ?? 0);
        if (stateProvince != null)
        {
            stateProvinces[stateProvince.Id] = stateProvince;
        }

        var suggestionsModel = new BulkAddressSuggestionsModel
        {
            OrderId = order.Id,
            CustomOrderNumber = order.CustomOrderNumber,
            CurrentLines = GetAddressLines(address, countryNames, stateProvinces),
            Message = check?.Message,
            Changed = check != null && check.Fingerprint != fingerprint
        };

        if (check is { IsNotValid: true } && !suggestionsModel.Changed)
        {
            suggestionsModel.Suggestions = check.Suggestions ?? [];
        }

        return suggestionsModel;
    }

    #endregion
}
