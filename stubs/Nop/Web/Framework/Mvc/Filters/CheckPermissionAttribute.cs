// Stand-in for nopCommerce (written from the plug-in's calls): permission filter of controller actions.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Services.Security;

namespace Nop.Web.Framework.Mvc.Filters;

/// <summary>
/// Refuses the request (403) unless the current customer has the permission. Several attributes on one
/// action must all pass. POST and AJAX requests get JSON <c>{success:false,message}</c>, others a plain page.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
public sealed class CheckPermissionAttribute : TypeFilterAttribute
{
    /// <param name="permission">Permission system name</param>
    public CheckPermissionAttribute(string permission) : base(typeof(CheckPermissionFilter))
    {
        Arguments = [permission];
    }

    #region Nested filter

    private sealed class CheckPermissionFilter : IAsyncAuthorizationFilter
    {
        private readonly string _permission;
        private readonly IPermissionService _permissionService;

        public CheckPermissionFilter(string permission, IPermissionService permissionService)
        {
            _permission = permission;
            _permissionService = permissionService;
        }

        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (context.Result != null || await _permissionService.AuthorizeAsync(_permission))
                return;

            context.Result = AccessDeniedResults.For(context.HttpContext.Request);
        }
    }

    #endregion
}
