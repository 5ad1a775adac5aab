// Stand-in for nopCommerce (written from the plug-in's calls): order note entity.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// A note on an order.
/// </summary>
public partial class OrderNote : BaseEntity
{
    public int OrderId { get; set; }
    public string Note { get; set; }
    public bool DisplayToCustomer { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
