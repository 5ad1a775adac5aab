// Stand-in for nopCommerce (written from the plug-in's calls): price calculation service.
namespace Nop.Services.Catalog;

/// <summary>
/// Nothing is calculated: the service only has to exist for the payment service's constructor.
/// </summary>
public partial class PriceCalculationService : IPriceCalculationService
{
}
