// Stand-in for nopCommerce (written from the plug-in's calls): product row of a PDF document.
using System.ComponentModel;

namespace Nop.Services.Common.Pdf;

/// <summary>
/// One product row; the display names are the resource keys of the column headers.
/// </summary>
public partial class ProductItem
{
    [DisplayName("Pdf.Product.Name")]
    public string Name { get; set; }

    [DisplayName("Pdf.Product.Sku")]
    public string Sku { get; set; }

    [DisplayName("Pdf.Product.Quantity")]
    public string Quantity { get; set; }

    public List<string> ProductAttributes { get; set; } = new();
}
