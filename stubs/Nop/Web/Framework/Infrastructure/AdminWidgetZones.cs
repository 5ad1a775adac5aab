// Stand-in for nopCommerce (written from the plug-in's calls): admin widget zone names.
namespace Nop.Web.Framework.Infrastructure;

/// <summary>
/// Widget zones of the admin pages.
/// </summary>
public static class AdminWidgetZones
{
    /// <summary>
    /// Zone on the order edit page; the widget gets the page's OrderModel as additional data.
    /// </summary>
    public const string OrderDetailsBlock = "admin_order_details_block";
}
