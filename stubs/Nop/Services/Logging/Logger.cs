// Stand-in for nopCommerce (written from the plug-in's calls): system log written to the .NET logger.
using Microsoft.Extensions.Logging;

namespace Nop.Services.Logging;

/// <summary>
/// Writes log entries to the host's .NET logging (category "Nop.Log").
/// </summary>
public partial class Logger : ILogger
{
    #region Fields

    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    #endregion

    #region Ctor

    public Logger(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("Nop.Log");
    }

    #endregion

    #region Methods

    public virtual Task WarningAsync(string message, Exception exception = null)
    {
        _logger.LogWarning(exception, "{Message}", message);

        return Task.CompletedTask;
    }

    public virtual Task ErrorAsync(string message, Exception exception = null)
    {
        _logger.LogError(exception, "{Message}", message);

        return Task.CompletedTask;
    }

    #endregion
}
