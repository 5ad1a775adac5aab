/*
 * Narrows an order query by store and by a local-date window turned into UTC bounds, and loads
 * addresses and shipment carrier status by id into dictionaries keyed by id. The order filter only
 * composes the IQueryable, so the caller runs it. Both loaders query in chunks of at most 1000
 * ids, which keeps each Contains list bounded, and merge the rows into one result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Helpers;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

/// <summary>
/// Batch data source resolution for bulk actions (async LINQ chunks).
/// </summary>
public partial class BulkActionModelFactory
{
    /// <summary>
    /// Builds the orders query with optional store scope and UTC date window based on the store's current time zone.
    /// </summary>
    public async Task<IQueryable<Order>> FilterOrdersAsync(
        IQueryable<Order> query,
        int storeId,
        DateTime? startDate,
        DateTime? endDate)
    {
        // A storeId of zero or less leaves the query across all stores.
        if (storeId > 0)
            query = query.Where(order => order.StoreId == storeId);

        if (startDate.HasValue || endDate.HasValue)
        {
            // The time zone is fetched once, and only when at least one bound is given.
            var tz = await _dateTimeHelper.GetCurrentTimeZoneAsync();

            if (startDate.HasValue)
            {
                // Taking Date drops the time of day, so the lower bound is local midnight of the
                // start day.
                var fromUtc = _dateTimeHelper.ConvertToUtcTime(startDate.Value.Date, tz);
                query = query.Where(order => order.CreatedOnUtc >= fromUtc);
            }

            if (endDate.HasValue)
            {
                // Adding a day after converting makes the end date cover its whole local day; the
                // exclusive upper bound is the next local midnight in UTC.
                var toUtc = _dateTimeHelper
                    .ConvertToUtcTime(endDate.Value.Date, tz)
                    .AddDays(1);
                query = query.Where(order => order.CreatedOnUtc < toUtc);
            }
        }

        return query;
    }

    /// <summary>
    /// Loads addresses by id using batched <c>Where(id => ids.Contains(id))</c> queries.
    /// </summary>
    public async Task<Dictionary<int, Address>> LoadAddressesByIdAsync(IEnumerable<int> addressIds)
    {
        var result = new Dictionary<int, Address>();

        // Non-positive and repeated ids are dropped before chunking, so empty input runs no query
        // and returns an empty dictionary.
        foreach (var idChunk in addressIds
                     .Where(id => id > 0)
                     .Distinct()
                     .Chunk(1000))
        {
            var ids = idChunk.ToArray();
            var addresses = await _addressRepository.Table
                .Where(address => ids.Contains(address.Id))
                .ToListAsync();

            // Ids with no matching address are simply absent from the result.
            foreach (var address in addresses)
                result[address.Id] = address;
        }

        return result;
    }

    /// <summary>
    /// Loads carrier status JSON payloads for shipments using chunked queries.
    /// </summary>
    public async Task<Dictionary<int, JObject>> LoadCarrierStatusJsonByShipmentIdAsync(
        IList<int> shipmentIds)
    {
        var result = new Dictionary<int, JObject>();
        const string keyGroup = nameof(Shipment);
        const string key = BulkOrderProcessingDefaults.CarrierStatusAttribute;
        var jsonSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
        };

        // Ids are deduplicated but not filtered by sign.
        foreach (var idChunk in shipmentIds.Distinct().Chunk(1000))
        {
            var ids = idChunk.ToArray();
            var rows = await _genericAttributeRepository.Table
                .Where(attribute =>
                    attribute.KeyGroup == keyGroup
                    && attribute.StoreId == 0
                    && attribute.Key == key
                    && ids.Contains(attribute.EntityId))
                .Select(attribute => new { attribute.EntityId, attribute.Value })
                .ToListAsync();

            foreach (var row in rows.Where(item => !string.IsNullOrWhiteSpace(item.Value)))
            {
                try
                {
                    // Values that parse to arrays or plain values are ignored; only JSON objects
                    // are kept.
                    if (JsonConvert.DeserializeObject<JToken>(row.Value, jsonSettings) is JObject status)
                        result[row.EntityId] = status;
                }
                catch
                {
                    // Invalid JSON is skipped
                }
            }
        }

        return result;
    }
}
