// Stand-in for nopCommerce (written from the plug-in's calls): admin order edit model.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Orders;

/// <summary>
/// Model of the admin order edit page (handed to its widgets as additional data).
/// </summary>
public record OrderModel : BaseNopEntityModel
{
}
