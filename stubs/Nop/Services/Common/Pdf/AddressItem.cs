// Stand-in for nopCommerce (written from the plug-in's calls): address block of a PDF document.
using System.ComponentModel;
using Nop.Core.Domain.Orders;

namespace Nop.Services.Common.Pdf;

/// <summary>
/// An address as printed: each non-empty value on its own line.
/// </summary>
public partial class AddressItem
{
    public string Company { get; set; }

    public string Name { get; set; }

    public string Phone { get; set; }

    public string AddressLine { get; set; }

    [DisplayName("Pdf.ShippingMethod")]
    public string ShippingMethod { get; set; }

    public List<CustomValue> CustomValues { get; set; } = new();
}
