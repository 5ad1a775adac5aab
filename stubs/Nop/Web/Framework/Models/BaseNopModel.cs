// Stand-in for nopCommerce (written from the plug-in's calls): base of the view models.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Base of the view models.
/// </summary>
public record BaseNopModel
{
}
