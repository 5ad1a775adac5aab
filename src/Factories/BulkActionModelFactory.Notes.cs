/*
 * Builds the full notes view for one order. It lists every administrator-marked order note newest
 * first, with its author and a creation date in user time, then every shipment of the order in id
 * order with its tracking number and admin comment. Unlike the grid's compact notes, nothing is
 * capped, and shipments without a comment are still listed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Vendors;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Represents the bulk action model factory
/// </summary>
public partial class BulkActionModelFactory
{
    /// <summary>
    /// Prepare bulk notes model
    /// </summary>
    public async Task<BulkNotesModel> PrepareBulkNotesModelAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        var model = new BulkNotesModel
        {
            OrderId = order.Id,
            CustomOrderNumber = order.CustomOrderNumber
        };

        var adminNoteMarks = GetAdminNoteMarks();

        // The join keeps only notes that carry an admin mark; a note with several marks comes back
        // once per mark.
        var notes = await _orderNoteRepository.Table
            .Join(adminNoteMarks,
                note => note.Id,
                attr => attr.EntityId,
                (note, mark) => new { note, mark })
            .Where(joined => joined.note.OrderId == order.Id)
            .Select(joined => new
            {
                Id = joined.note.Id,
                Note = joined.note.Note,
                CreatedOnUtc = joined.note.CreatedOnUtc,
                Author = joined.mark.Value
            })
            .ToListAsync();

        // Duplicates collapse to the first row per note id. The rest are sorted by creation time,
        // with the higher id first on equal times.
        var orderedNotes = notes.GroupBy(note => note.Id)
            .Select(group => group.First())
            .OrderByDescending(note => note.CreatedOnUtc)
            .ThenByDescending(note => note.Id);

        foreach (var note in orderedNotes)
        {
            // The no-author marker becomes a null author.
            var noteModel = new BulkNoteModel
            {
                Id = note.Id,
                Text = note.Note,
                Author = note.Author == BulkOrderProcessingDefaults.AdminNoteNoAuthorMarker ? null : note.Author,
                CreatedOn = (await _dateTimeHelper.ConvertToUserTimeAsync(note.CreatedOnUtc, DateTimeKind.Utc))
            };
            model.OrderNotes.Add(noteModel);
        }

        var shipments = await _shipmentService.GetShipmentsByOrderIdAsync(order.Id);
        // Shipments are listed in ascending id order, whatever order the service returns them in.
        foreach (var shipment in shipments.OrderBy(shipment => shipment.Id))
        {
            model.Shipments.Add(new BulkNotesShipmentModel
            {
                ShipmentId = shipment.Id,
                TrackingNumber = shipment.TrackingNumber,
                AdminComment = shipment.AdminComment,
            });
        }
        return model;
    }
}
