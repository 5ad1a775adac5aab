// Stand-in for nopCommerce (written from the plug-in's calls): payment plug-in manager contract.
namespace Nop.Services.Payments;

/// <summary>
/// Finds installed payment methods.
/// </summary>
public partial interface IPaymentPluginManager
{
    Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName);
}
