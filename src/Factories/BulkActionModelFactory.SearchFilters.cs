using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Models.Extensions;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Core.Domain.Common;
using System.Linq.Expressions;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Represents the bulk order action model factory
/// </summary>
public partial class BulkActionModelFactory
{
    #region Utilities

    /// <summary>
    /// Apply filter by order number, addresses, admin notes and shipment comments
    /// </summary>
    /// <param name="query">Query</param>
    /// <param name="orderNumber">Order number search text</param>
    /// <param name="billingAddress">Billing address search text</param>
    /// <param name="shippingAddress">Shipping address search text</param>
    /// <param name="notes">Notes search text</param>
    /// <returns>Filtered query</returns>
    protected virtual IQueryable<Order> FilterBySearch(IQueryable<Order> query, string orderNumber, string billingAddress, string shippingAddress, string notes)
    {
        var orderNumbers = GetSearchWords(orderNumber, MaxSearchWordsCount)
             .Select(number => number.TrimStart('#').Trim())
             .Where(number => number.Length > 0)
             .Distinct(StringComparer.InvariantCultureIgnoreCase)
             .ToArray();

        var words = GetSearchWords(notes, 6);
        if (words.Any())
        {
            var adminNotes = GetAdminNotesQuery();
            var shipments = _shipmentRepository.Table;

            foreach (var word in words)
            {
                query = query.Where(order => adminNotes.Any(note =>
                    note.OrderId == order.Id && note.Note.Contains(word))
                    || shipments.Any(shipment =>
                    shipment.OrderId == order.Id && shipment.AdminComment.Contains(word)));
            }
        }

        if (orderNumbers.Length == 1)
            query = query.Where(order => order.CustomOrderNumber.Contains(orderNumbers[0]));
        else if (orderNumbers.Length > 1)
            query = query.Where(order => orderNumbers.Contains(order.CustomOrderNumber));

        var billingAddresses = GetAddressSearchQuery(billingAddress);
        if (billingAddresses != null)
            query = query.Where(order => billingAddresses.Any(address => address.Id == order.BillingAddressId));

        var shippingAddresses = GetAddressSearchQuery(shippingAddress);
        if (shippingAddresses != null)
            query = query.Where(order => order.PickupInStore && shippingAddresses.Any(address => address.Id == order.PickupAddressId)
            || shippingAddresses.Any(address => address.Id == order.ShippingAddressId));

        return query;
    }

    /// <summary>
    /// Get the admin notes (order notes marked as written from the bulk pages)
    /// </summary>
    /// <returns>Admin notes query</returns>
    protected virtual IQueryable<OrderNote> GetAdminNotesQuery()
    {
        var adminNoteMarks = GetAdminNoteMarks();

        return _orderNoteRepository.Table.Where(note => adminNoteMarks.Any(mark => mark.EntityId == note.Id));
    }

    /// <summary>
    /// Get the addresses containing every word of the search text
    /// </summary>
    /// <param name="text">Address search text</param>
    /// <returns>Addresses query; null when there is nothing to search</returns>
    protected virtual IQueryable<Address> GetAddressSearchQuery(string text)
    {
        var words = GetSearchWords(text, 6);
        if (!words.Any())
            return null;

        var addresses = _addressRepository.Table;
        foreach (var word in words)
        {
            addresses = addresses.Where(address => address.FirstName.Contains(word) || address.LastName.Contains(word)
                || address.Company.Contains(word) || address.Address1.Contains(word) || address.Address2.Contains(word)
                || address.City.Contains(word) || address.ZipPostalCode.Contains(word)
                || address.Email.Contains(word) || address.PhoneNumber.Contains(word));
        }

        return addresses;
    }

    /// <summary>
    /// Prepare status items
    /// </summary>
    /// <typeparam name="TEnum">Enum type</typeparam>
    /// <param name="allText">All text</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<IList<SelectListItem>> PrepareStatusItemsAsync<TEnum>(string allText)
        where TEnum : struct, Enum
    {
        var items = new List<SelectListItem>
        {
            new(allText, "0")
        };

        foreach (var value in Enum.GetValues<TEnum>())
        {
            items.Add(new SelectListItem(
                await GetEnumNameAsync(value),
                Convert.ToInt32(value).ToString()));
        }

        return items;
    }

    #endregion
}
