// Stand-in for nopCommerce (written from the plug-in's calls): price calculation service contract.
namespace Nop.Services.Catalog;

/// <summary>
/// Price calculation (only passed on to the payment service; no member is called).
/// </summary>
public partial interface IPriceCalculationService
{
}
