// Stand-in for nopCommerce (written from the plug-in's calls): payment settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Payments;

/// <summary>
/// Payment settings (only passed to the payment service).
/// </summary>
public partial class PaymentSettings : ISettings
{
}
