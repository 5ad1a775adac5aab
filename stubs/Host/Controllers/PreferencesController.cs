// Stand-in for the nopCommerce admin preference save: stores a bool generic attribute on the current customer.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Common;
using Nop.Web.Areas.Admin.Controllers;

namespace HostApp.Controllers;

/// <summary>
/// POST /Admin/Preferences/SavePreference
/// </summary>
public class PreferencesController : BaseAdminController
{
    #region Fields

    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IWorkContext _workContext;

    #endregion

    #region Ctor

    public PreferencesController(IGenericAttributeService genericAttributeService, IWorkContext workContext)
    {
        _genericAttributeService = genericAttributeService;
        _workContext = workContext;
    }

    #endregion

    #region Methods

    [HttpPost]
    public async Task<IActionResult> SavePreference(string name, bool value)
    {
        // A blank name gives a 400 here; nopCommerce throws ArgumentNullException for an empty
        // name instead.
        if (string.IsNullOrWhiteSpace(name))
            return BadRequest(new { Result = false });

        var customer = await _workContext.GetCurrentCustomerAsync();
        await _genericAttributeService.SaveAttributeAsync(customer, name.Trim(), value);

        return Json(new { Result = true });
    }

    #endregion
}
