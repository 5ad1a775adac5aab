/*
 * Builds the short note lists shown inside grid rows for a batch of orders. Each list holds the
 * administrator-marked order notes, newest first and capped per order, followed by every non-blank
 * shipment admin comment. Order ids are queried in chunks of 1000, and the rows are gathered into
 * per-order lists before the cap is applied. The returned map has an entry only for orders that
 * have at least one note of either kind.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

public partial class BulkActionModelFactory
{
    private async Task<Dictionary<int, (IList<BulkNoteModel> Notes, int HiddenNotesCount)>> PrepareCompactNotesAsync(IList<Order> orders)
    {
        var map = new Dictionary<int, (IList<BulkNoteModel> Notes, int HiddenNotesCount)>();

        // A null or empty batch returns an empty map without querying.
        if (orders == null || !orders.Any())
            return map;

        var adminNoteMarks = GetAdminNoteMarks();
        var orderNotesByOrder = new Dictionary<int, List<BulkNoteModel>>();
        var shipmentNotesByOrder = new Dictionary<int, List<BulkNoteModel>>();

        // The ids are made distinct first, so each order falls in exactly one chunk and the
        // sorting done inside a chunk holds for that order's whole list.
        foreach (var ids in orders.Select(order => order.Id).Distinct().Chunk(1000))
        {
            var orderNotes = await (
                from orderNote in _orderNoteRepository.Table
                join genericAttribute in adminNoteMarks on orderNote.Id equals genericAttribute.EntityId
                where ids.Contains(orderNote.OrderId)
                select new
                {
                    orderNote.Id,
                    orderNote.OrderId,
                    orderNote.Note,
                    orderNote.CreatedOnUtc,
                    Author = genericAttribute.Value
                })
                .ToListAsync();

            // The join yields one row per matching mark, so a note with several marks comes back
            // more than once; grouping by note id keeps the first. Sorting newest first, with the
            // higher id first on equal times, decides which notes survive the cap below.
            foreach (var note in orderNotes
                         .GroupBy(note => note.Id)
                         .Select(group => group.First())
                         .OrderByDescending(note => note.CreatedOnUtc)
                         .ThenByDescending(note => note.Id))
            {
                if (!orderNotesByOrder.TryGetValue(note.OrderId, out var items))
                    orderNotesByOrder[note.OrderId] = items = new List<BulkNoteModel>();

                // A note whose author is the no-author marker gets a null author.
                items.Add(new BulkNoteModel
                {
                    Id = note.Id,
                    Text = note.Note,
                    Author = note.Author == BulkOrderProcessingDefaults.AdminNoteNoAuthorMarker ? null : note.Author,
                    CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(note.CreatedOnUtc, DateTimeKind.Utc)
                });
            }

            var shipmentNotes = await _shipmentRepository.Table
                .Where(shipment => ids.Contains(shipment.OrderId) &&
                    shipment.AdminComment != null &&
                    shipment.AdminComment != string.Empty)
                .OrderBy(shipment => shipment.Id)
                .Select(shipment => new
                {
                    shipment.Id,
                    shipment.OrderId,
                    shipment.AdminComment
                })
                .ToListAsync();

            // Whitespace-only comments pass the database filter, which rejects only null and empty
            // values, and are dropped here. Kept comments are trimmed.
            foreach (var shipment in shipmentNotes.Where(shipment => !string.IsNullOrWhiteSpace(shipment.AdminComment)))
            {
                if (!shipmentNotesByOrder.TryGetValue(shipment.OrderId, out var items))
                    shipmentNotesByOrder[shipment.OrderId] = items = new List<BulkNoteModel>();

                items.Add(new BulkNoteModel
                {
                    ShipmentId = shipment.Id,
                    Text = shipment.AdminComment.Trim()
                });
            }
        }

        // The union covers orders that have only order notes, only shipment notes, or both.
        foreach (var orderId in orderNotesByOrder.Keys.Union(shipmentNotesByOrder.Keys))
        {
            var orderNotes = orderNotesByOrder.GetValueOrDefault(orderId) ?? [];
            var notes = orderNotes.Take(BulkOrderProcessingDefaults.MaxNotesInGrid).ToList();

            notes.AddRange(shipmentNotesByOrder.GetValueOrDefault(orderId) ?? []);

            // The hidden count is what the cap cut off. With 7 order notes and a cap of 3, three
            // are shown and 4 are reported hidden. Shipment notes are never capped or counted.
            map[orderId] = (notes, orderNotes.Count - Math.Min(orderNotes.Count, BulkOrderProcessingDefaults.MaxNotesInGrid));
        }

        return map;
    }
}
