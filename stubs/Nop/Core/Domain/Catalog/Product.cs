// Stand-in for nopCommerce (written from the plug-in's calls): product entity.
namespace Nop.Core.Domain.Catalog;

/// <summary>
/// A product; the enum properties wrap the stored *Id columns.
/// </summary>
public partial class Product : BaseEntity
{
    public string Name { get; set; }
    public string Sku { get; set; }
    public bool IsShipEnabled { get; set; }
    public int ManageInventoryMethodId { get; set; }
    public bool UseMultipleWarehouses { get; set; }
    public int WarehouseId { get; set; }
    public int StockQuantity { get; set; }
    public int BackorderModeId { get; set; }
    public bool AvailableForPreOrder { get; set; }
    public DateTime? PreOrderAvailabilityStartDateTimeUtc { get; set; }
    public bool Deleted { get; set; }

    public ManageInventoryMethod ManageInventoryMethod
    {
        get => (ManageInventoryMethod)ManageInventoryMethodId;
        set => ManageInventoryMethodId = (int)value;
    }

    public BackorderMode BackorderMode
    {
        get => (BackorderMode)BackorderModeId;
        set => BackorderModeId = (int)value;
    }
}
