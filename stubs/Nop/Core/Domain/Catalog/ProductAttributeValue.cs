// Stand-in for nopCommerce (written from the plug-in's calls): product attribute value entity.
namespace Nop.Core.Domain.Catalog;

/// <summary>
/// A value of a product attribute; the enum property wraps AttributeValueTypeId.
/// </summary>
public partial class ProductAttributeValue : BaseEntity
{
    public int AttributeValueTypeId { get; set; }
    public int AssociatedProductId { get; set; }
    public int Quantity { get; set; }

    public AttributeValueType AttributeValueType
    {
        get => (AttributeValueType)AttributeValueTypeId;
        set => AttributeValueTypeId = (int)value;
    }
}
