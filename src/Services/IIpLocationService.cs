using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core.Domain.Orders;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Resolves the customer and ip fingerprint fields of the payment review against the GeoIP databases
    /// </summary>
    public interface IIpLocationService
    {
        #region Methods

        /// <summary>
        /// Look an ip address up in the ISP bundle and the city database
        /// </summary>
        IpLocation Lookup(string ipAddress);

        /// <summary>
        /// Fill the customer and ip fingerprint fields of the given order data rows
        /// </summary>
        void FillLocations(IList<Order> orders, IDictionary<int, BulkOrderData> orderData);

        /// <summary>
        /// Check the City database file: whether it exists and when it was last downloaded
        /// </summary>
        /// <returns>Exists flag and the download date (null when unknown)</returns>
        (bool exists, DateTime? updateTime) GetCityDatabaseFile();

        #endregion
    }
}
