/*
 * Builds, for each order id, a list of shipment display models with state text, tracking number,
 * carrier, tracking link and carrier status. Shipments are loaded in chunks of order ids, and the
 * carrier status JSON is loaded in one call by shipment id. Shipments are processed oldest first,
 * so each order's list comes out in creation order. Trackers are cached per pickup flag and
 * shipping rate method, so each combination is resolved once per call. Orders without shipments
 * get no entry in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories
{
    public partial class BulkActionModelFactory
    {
        public async Task<Dictionary<int, List<BulkShipmentInfoModel>>> PrepareShipmentInfoModelsAsync(IList<Order> orders)
        {
            var ordersShipmentInfo = new Dictionary<int, List<BulkShipmentInfoModel>>();

            if (!orders.Any()) return ordersShipmentInfo;

            // ToDictionary throws if the same order id appears twice in the input.
            var allOrders = orders.ToDictionary(order => order.Id);

            //load shipments
            var shipments = new List<Shipment>();

            // Chunks of 1000 ids keep each Contains query bounded; for example, 2500 orders take
            // three queries.
            foreach (var ids in allOrders.Keys.Chunk(1000))
                shipments.AddRange(await _shipmentRepository.Table.Where(shipment => ids.Contains(shipment.OrderId)).ToListAsync());

            if (!shipments.Any()) return ordersShipmentInfo;

            //get some common information that does not depend on the specific shipment
            var notYetShippedString = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.NotYetShippedLocaleResource);
            var deliveredUnknownDateString = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.DeliveredUnknownDateLocaleResource);
            var deliveredOnDateString = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.DeliveredOnDateLocaleResource);
            var shippedUnknownDateString = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.ShippedUnknownDateLocaleResource);
            var shippedOnDateString = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.ShippedOnDateLocaleResource);
            var shipmentStatuses = await LoadCarrierStatusJsonByShipmentIdAsync(shipments.Select(shipment => shipment.Id).ToList());
            var trackers = new Dictionary<string, IShipmentTracker>(StringComparer.InvariantCultureIgnoreCase);
            // Sorting by creation time and then Id gives a stable order when times are equal.
            foreach (var shipment in shipments.OrderBy(shipment => shipment.CreatedOnUtc).ThenBy(shipment => shipment.Id))
            {
                // Every shipment was loaded by an id from allOrders, so this lookup always finds
                // its order.
                var order = allOrders[shipment.OrderId];
                var shipmentInfoModel = new BulkShipmentInfoModel { Id = shipment.Id };
                
                shipmentInfoModel.TrackingNumber = shipment.TrackingNumber?.Trim();
                shipmentInfoModel.Shipped = shipment.ShippedDateUtc.HasValue;
                shipmentInfoModel.Delivered = shipment.DeliveryDateUtc.HasValue;

                JObject shipmentStatus;

                // A delivery date takes precedence over a shipped date; either is converted to the
                // user's time zone and shown as a short date.
                if (shipment.DeliveryDateUtc.HasValue)
                    shipmentInfoModel.State = string.Format(deliveredOnDateString, (await _dateTimeHelper.ConvertToUserTimeAsync(shipment.DeliveryDateUtc.Value, DateTimeKind.Utc)).ToShortDateString());
                else if(shipment.ShippedDateUtc.HasValue)
                    shipmentInfoModel.State = string.Format(shippedOnDateString, (await _dateTimeHelper.ConvertToUserTimeAsync(shipment.ShippedDateUtc.Value, DateTimeKind.Utc)).ToShortDateString());
                else
                    shipmentInfoModel.State = notYetShippedString;

                shipmentStatuses.TryGetValue(shipment.Id, out shipmentStatus);

                if(!string.IsNullOrEmpty(shipmentInfoModel.TrackingNumber))
                {
                    string trackingUrl = null;
                    // Tracker and URL failures are swallowed, leaving the URL null, so one faulty
                    // tracker does not stop the list.
                    try
                    {
                        // The key combines the pickup flag and the rate method; the tracker
                        // resolved for the first shipment of a combination is reused, including a
                        // null result.
                        var trackerCacheKey = $"{order.PickupInStore} | {order.ShippingRateComputationMethodSystemName}";
                        if (!trackers.TryGetValue(trackerCacheKey, out var tracker))
                        {
                            tracker = await _shipmentService.GetShipmentTrackerAsync(shipment);
                            trackers[trackerCacheKey] = tracker;
                        }
                        if (tracker is not null)
                            trackingUrl = await tracker.GetUrlAsync(shipmentInfoModel.TrackingNumber, shipment);
                    }
                    catch
                    {
                    }
                    // Only absolute http or https URLs are kept; anything else becomes null.
                    if (string.IsNullOrWhiteSpace(trackingUrl) ||
                        !Uri.TryCreate(trackingUrl.Trim(), UriKind.Absolute, out var trackingUri) ||
                        trackingUri.Scheme != Uri.UriSchemeHttp && trackingUri.Scheme != Uri.UriSchemeHttps)
                    {
                        trackingUrl = null;
                    }
                    var carrierTracking = CarrierTracking.Find(
                        shipmentInfoModel.TrackingNumber,
                        shipmentStatus == null ? null : ReadJson(shipmentStatus, "tracking_number_serviceable"),
                        order.ShippingRateComputationMethodSystemName,
                        order.ShippingMethod,
                        trackingUrl is not null);
                    shipmentInfoModel.Carrier = carrierTracking.CarrierName;
                    // A URL from CarrierTracking takes precedence over the tracker's URL.
                    shipmentInfoModel.TrackingUrl = carrierTracking.TrackingUrl ?? trackingUrl?.Trim();
                }
                
                // Carrier status is applied only when stored JSON exists for this shipment.
                if (shipmentStatus != null)
                {
                    await SetCarrierStatusAsync(shipmentInfoModel, shipment, shipmentStatus, deliveredUnknownDateString);
                }

                // An order's list is created when its first shipment is processed.
                if (!ordersShipmentInfo.TryGetValue(shipment.OrderId, out var shipmentInfoModelList))
                {
                    shipmentInfoModelList = [];

                    ordersShipmentInfo[shipment.OrderId] = shipmentInfoModelList;
                }

                shipmentInfoModelList.Add(shipmentInfoModel);
            }

            return ordersShipmentInfo;
        }
    }
}
