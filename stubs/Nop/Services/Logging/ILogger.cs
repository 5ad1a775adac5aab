// Stand-in for nopCommerce (written from the plug-in's calls): system log contract.

namespace Nop.Services.Logging;

/// <summary>
/// The store's system log.
/// </summary>
public partial interface ILogger
{
    Task WarningAsync(string message, Exception exception = null);

    Task ErrorAsync(string message, Exception exception = null);
}
