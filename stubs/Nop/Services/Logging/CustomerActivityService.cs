// Stand-in for nopCommerce (written from the plug-in's calls): activity log written to the .NET logger.
using Microsoft.Extensions.Logging;
using Nop.Core;

namespace Nop.Services.Logging;

/// <summary>
/// Writes activities of the current customer to the host's .NET logging (category "Nop.Activity").
/// </summary>
public partial class CustomerActivityService : ICustomerActivityService
{
    #region Fields

    private readonly Microsoft.Extensions.Logging.ILogger _logger;
    private readonly IWorkContext _workContext;

    #endregion

    #region Ctor

    public CustomerActivityService(ILoggerFactory loggerFactory, IWorkContext workContext)
    {
        _logger = loggerFactory.CreateLogger("Nop.Activity");
        _workContext = workContext;
    }

    #endregion

    #region Methods

    public virtual async Task InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();

        _logger.LogInformation("{Keyword} by customer {CustomerId}: {Comment} ({EntityName} {EntityId})",
            systemKeyword, customer?.Id, comment, entity?.GetType().Name, entity?.Id);
    }

    #endregion
}
