// Stand-in for nopCommerce (written from the plug-in's calls): generic attribute entity.
namespace Nop.Core.Domain.Common;

/// <summary>
/// A key/value attached to any entity (KeyGroup = entity class name).
/// </summary>
public partial class GenericAttribute : BaseEntity
{
    public int EntityId { get; set; }
    public string KeyGroup { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
    public int StoreId { get; set; }
    public DateTime? CreatedOrUpdatedDateUTC { get; set; }
}
