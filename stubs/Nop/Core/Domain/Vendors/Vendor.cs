// Stand-in for nopCommerce (written from the plug-in's calls): vendor entity.
namespace Nop.Core.Domain.Vendors;

/// <summary>
/// A vendor (the current vendor is the one of the current customer's VendorId).
/// </summary>
public partial class Vendor : BaseEntity
{
}
