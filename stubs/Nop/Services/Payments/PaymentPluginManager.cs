// Stand-in for nopCommerce (written from the plug-in's calls): payment plug-in manager.
namespace Nop.Services.Payments;

/// <summary>
/// Finds a payment method among those registered in the service container.
/// </summary>
public partial class PaymentPluginManager : IPaymentPluginManager
{
    #region Fields

    private readonly IEnumerable<IPaymentMethod> _paymentMethods;

    #endregion

    #region Ctor

    public PaymentPluginManager(IEnumerable<IPaymentMethod> paymentMethods)
    {
        _paymentMethods = paymentMethods;
    }

    #endregion

    #region Methods

    public virtual Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName)
    {
        return Task.FromResult(string.IsNullOrEmpty(systemName) ? null
            : _paymentMethods.FirstOrDefault(method => string.Equals(method.PluginDescriptor?.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase)));
    }

    #endregion
}
