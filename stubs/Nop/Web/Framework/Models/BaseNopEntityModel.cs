// Stand-in for nopCommerce (written from the plug-in's calls): base of the view models of an entity.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Base of the view models that show one entity.
/// </summary>
public record BaseNopEntityModel : BaseNopModel
{
    public int Id { get; set; }
}
