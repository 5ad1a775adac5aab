// Stand-in for nopCommerce (written from the plug-in's calls): price formatter.
using System.Globalization;

namespace Nop.Services.Catalog;

/// <summary>
/// One currency (US dollar), invariant number format: "$12.34"; no tax suffix.
/// </summary>
public partial class PriceFormatter : IPriceFormatter
{
    public virtual Task<string> FormatPriceAsync(decimal price, bool showCurrency, bool showTax)
    {
        var text = Math.Abs(price).ToString("#,0.00", CultureInfo.InvariantCulture);

        return Task.FromResult((price < 0 ? "-" : string.Empty) + (showCurrency ? "$" : string.Empty) + text);
    }
}
