using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Catalog;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Represents the bulk action model factory implementation.
/// </summary>
public partial class BulkActionModelFactory
{
    /// <summary>
    /// Prepare bulk customer order search model
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <param name="customerId">Customer ID from query string (optional)</param>
    /// <returns>Bulk customer order search model</returns>
    public virtual async Task<BulkCustomerOrderSearchModel> PrepareBulkCustomerOrderSearchModelAsync(BulkCustomerOrderSearchModel searchModel, int customerId = 0)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // Set customer ID
        searchModel.CustomerId = customerId;

        // Prepare page parameters
        searchModel.SetGridPageSize(BulkOrderProcessingDefaults.BulkGridPageSize, BulkOrderProcessingDefaults.BulkGridPageSizes);

        // Prepare available stores
        var stores = await _storeService.GetAllStoresAsync();
        searchModel.MultipleStores = stores.Count > 1;

        // Get customer information if customer ID is provided
        var customer = customerId > 0 ? await _customerService.GetCustomerByIdAsync(customerId) : null;
        if (customer != null)
        {
            searchModel.CustomerFound = true;
            searchModel.IsGuest = await _customerService.IsGuestAsync(customer);
            searchModel.CustomerEmail = customer.Email;
            searchModel.CustomerName = await _customerService.GetCustomerFullNameAsync(customer);
        }

        // If email or name is empty, try to get from billing address
        if (string.IsNullOrWhiteSpace(searchModel.CustomerName) || string.IsNullOrWhiteSpace(searchModel.CustomerEmail))
        {
            var lastOrder = await _orderRepository.Table
                .Where(o => !o.Deleted && o.CustomerId == customerId)
                .OrderByDescending(o => o.CreatedOnUtc)
                .Select(o => o.BillingAddressId)
                .FirstOrDefaultAsync();

            // Try to get billing address from order
            var address = lastOrder > 0
                ? (await LoadAddressesByIdAsync(new[] { lastOrder })).GetValueOrDefault(lastOrder)
                : null;

            if (string.IsNullOrWhiteSpace(searchModel.CustomerName))
                searchModel.CustomerName = $"{address?.FirstName} {address?.LastName}".Trim();
            if (string.IsNullOrWhiteSpace(searchModel.CustomerEmail))
                searchModel.CustomerEmail = address?.Email;
        }

        return searchModel;
    }
}
