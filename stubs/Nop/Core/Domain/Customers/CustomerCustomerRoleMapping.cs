// Stand-in for nopCommerce (written from the plug-in's calls): customer-to-role mapping entity.
namespace Nop.Core.Domain.Customers;

/// <summary>
/// Puts a customer in a role.
/// </summary>
public partial class CustomerCustomerRoleMapping : BaseEntity
{
    public int CustomerId { get; set; }
    public int CustomerRoleId { get; set; }
}
