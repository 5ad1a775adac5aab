using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Bulk Pdf service interface
    /// </summary>
    public interface IBulkPdfService
    {
        #region Methods

        /// <summary>
        /// Print invoices
        /// </summary>
        /// <param name="orders">Orders</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the resulting bytes array if everything was OK, and error messages if something went wrong
        /// </returns>
        Task<(byte[] BytesArray, IList<string> ErrorMessages)> PrintInvoicesAsync(IList<Order> orders);

        /// <summary>
        /// Print packing slips
        /// </summary>
        /// <param name="orders">Orders</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the resulting bytes array if everything was OK, and error messages if something went wrong
        /// </returns>
        Task<(byte[] BytesArray, IList<string> ErrorMessages)> PrintPackingSlipsAsync(IList<Order> orders);

        /// <summary>
        /// Print the order information sheet for the given orders
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the resulting bytes array
        /// </returns>
        Task<byte[]> PrintOrderInfoAsync(IList<BulkOrderInfoModel> orders);

        #endregion
    }
}
