// Stand-in for nopCommerce (written from the plug-in's calls): permission-to-role mapping entity.
namespace Nop.Core.Domain.Security;

/// <summary>
/// Grants a permission to a customer role.
/// </summary>
public partial class PermissionRecordCustomerRoleMapping : BaseEntity
{
    public int PermissionRecordId { get; set; }
    public int CustomerRoleId { get; set; }
}
