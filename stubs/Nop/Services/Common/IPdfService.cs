// Stand-in for nopCommerce (written from the plug-in's calls): PDF service contract.
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;

namespace Nop.Services.Common;

/// <summary>
/// Invoices and packing slips as PDF.
/// </summary>
public partial interface IPdfService
{
    Task PrintOrderToPdfAsync(Stream stream, Order order, Language language = null);

    Task PrintPackagingSlipToPdfAsync(Stream stream, Shipment shipment, Language language = null);
}
