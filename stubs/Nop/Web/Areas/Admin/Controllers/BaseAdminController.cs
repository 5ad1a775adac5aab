// Stand-in for nopCommerce (written from the plug-in's calls): base of the admin area controllers.
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// Base of the controllers in the admin area (route <c>Admin/{controller}/{action}/{id?}</c>).
/// </summary>
[Area(AreaNames.ADMIN)]
public abstract class BaseAdminController : Controller
{
    /// <summary>
    /// The "access denied" page (HTTP 403).
    /// </summary>
    protected virtual IActionResult AccessDeniedView()
    {
        return AccessDeniedResults.Page();
    }
}
