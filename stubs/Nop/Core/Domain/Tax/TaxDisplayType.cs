// Stand-in for nopCommerce (written from the plug-in's calls): tax display type.
namespace Nop.Core.Domain.Tax;

/// <summary>
/// Whether prices are shown with or without tax.
/// </summary>
public enum TaxDisplayType
{
    IncludingTax = 0
}
