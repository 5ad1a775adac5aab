// Stand-in for nopCommerce (written from the plug-in's calls): customer role entity.
namespace Nop.Core.Domain.Customers;

/// <summary>
/// A customer role.
/// </summary>
public partial class CustomerRole : BaseEntity
{
    public string Name { get; set; }
    public string SystemName { get; set; }
    public bool Active { get; set; }
}
