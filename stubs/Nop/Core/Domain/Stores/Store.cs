// Stand-in for nopCommerce (written from the plug-in's calls): store entity.
namespace Nop.Core.Domain.Stores;

/// <summary>
/// A store.
/// </summary>
public partial class Store : BaseEntity
{
    public string Name { get; set; }
    public string Url { get; set; }
    public int DisplayOrder { get; set; }
}
