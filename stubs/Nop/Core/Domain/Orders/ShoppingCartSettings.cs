// Stand-in for nopCommerce (written from the plug-in's calls): shopping cart settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Orders;

/// <summary>
/// Shopping cart settings (only passed to the payment service).
/// </summary>
public partial class ShoppingCartSettings : ISettings
{
}
