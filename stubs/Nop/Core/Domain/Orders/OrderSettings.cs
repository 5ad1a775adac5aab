// Stand-in for nopCommerce (written from the plug-in's calls): order settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Orders;

/// <summary>
/// Order settings.
/// </summary>
public partial class OrderSettings : ISettings
{
    public bool GeneratePdfInvoiceInCustomerLanguage { get; set; }
}
