// Stand-in for nopCommerce (written from the plug-in's calls): customer entity.
namespace Nop.Core.Domain.Customers;

/// <summary>
/// A customer (also the admin user).
/// </summary>
public partial class Customer : BaseEntity
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public int VendorId { get; set; }
    public bool Deleted { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
