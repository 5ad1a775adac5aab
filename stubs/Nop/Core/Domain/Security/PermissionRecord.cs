// Stand-in for nopCommerce (written from the plug-in's calls): permission record entity.
namespace Nop.Core.Domain.Security;

/// <summary>
/// A permission.
/// </summary>
public partial class PermissionRecord : BaseEntity
{
    public string Name { get; set; }
    public string SystemName { get; set; }
    public string Category { get; set; }
}
