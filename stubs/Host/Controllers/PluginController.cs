// Stand-in for the nopCommerce admin plug-in list: uninstalls the bulk order processing plug-in.
using HostApp.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Controllers;

namespace HostApp.Controllers;

/// <summary>
/// POST /Admin/Plugin/Uninstall
/// </summary>
public class PluginController : BaseAdminController
{
    #region Fields

    private readonly HostPlugins _hostPlugins;
    private readonly INotificationService _notificationService;

    #endregion

    #region Ctor

    public PluginController(HostPlugins hostPlugins, INotificationService notificationService)
    {
        _hostPlugins = hostPlugins;
        _notificationService = notificationService;
    }

    #endregion

    #region Methods

    [HttpPost]
    public async Task<IActionResult> Uninstall()
    {
        if (!_hostPlugins.BulkOrderProcessing.Installed)
            _notificationService.ErrorNotification("The plug-in is not installed.");
        else
        {
            // Uninstalls the plug-in at once; the nopCommerce admin only marks a plug-in for
            // uninstall and applies it after the application restarts.
            await HostPlugins.UninstallAsync(HttpContext.RequestServices);
            _notificationService.SuccessNotification("The plug-in has been uninstalled.");
        }

        return Redirect(Url.Content("~/Admin"));
    }

    #endregion
}
