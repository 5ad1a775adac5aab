// Stand-in for nopCommerce (written from the plug-in's calls): price formatter contract.
namespace Nop.Services.Catalog;

/// <summary>
/// Formats prices for display.
/// </summary>
public partial interface IPriceFormatter
{
    Task<string> FormatPriceAsync(decimal price, bool showCurrency, bool showTax);
}
