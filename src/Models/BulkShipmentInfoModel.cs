/*
 * Holds the display data for one shipment: tracking details, carrier and link, state flags and the
 * carrier's own reported status. Because it is a record, two instances are equal only when every
 * property matches, yet each property can still be changed after creation.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models
{
    /// <summary>
    /// Represents a BulkShipment info model.
    /// </summary>
    public record BulkShipmentInfoModel
    {
        #region Properties

        public int Id
        {
            get; set;
        }

        public string TrackingNumber
        {
            get; set;
        }

        public string Carrier
        {
            get; set;
        }

        public string TrackingUrl
        {
            get; set;
        }

        public string State
        {
            get; set;
        }

        public bool Shipped
        {
            get; set;
        }

        public bool Delivered
        {
            get; set;
        }

        public string CarrierStatus
        {
            get; set;
        }

        /// <summary>
        /// This flag sits apart from Delivered, and nothing in this record keeps the two in step.
        /// </summary>
        public bool CarrierStatusDelivered
        {
            get; set;
        }

        public string CarrierStatusTitle
        {
            get; set;
        }

        #endregion
    }
}
