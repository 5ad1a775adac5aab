// Stand-in for nopCommerce (written from the plug-in's calls): the answers given when access is refused.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework;

/// <summary>
/// Builds the 403 answers of BaseAdminController.AccessDeniedView and CheckPermissionAttribute.
/// </summary>
internal static class AccessDeniedResults
{
    public const string Message = "Access denied";

    /// <summary>
    /// A plain HTML page with status 403.
    /// </summary>
    public static IActionResult Page()
    {
        return new ContentResult
        {
            StatusCode = StatusCodes.Status403Forbidden,
            ContentType = "text/html; charset=utf-8",
            Content = $"<!DOCTYPE html><html><head><title>{Message}</title></head><body><h1>{Message}</h1>"
                + "<p>You do not have permission to perform the selected operation.</p></body></html>"
        };
    }

    /// <summary>
    /// JSON <c>{success:false,message}</c> with status 403 for POST and AJAX requests, else the page.
    /// </summary>
    public static IActionResult For(HttpRequest request)
    {
        var isAjax = string.Equals(request.Headers.XRequestedWith, "XMLHttpRequest", StringComparison.OrdinalIgnoreCase);
        if (!HttpMethods.IsPost(request.Method) && !isAjax)
            return Page();

        return new JsonResult(new { success = false, message = Message })
        {
            StatusCode = StatusCodes.Status403Forbidden
        };
    }
}
