// Stand-in for nopCommerce (written from the plug-in's calls): setting entity.
namespace Nop.Core.Domain.Configuration;

/// <summary>
/// A stored setting (Name = "{settingsclass}.{property}" lower-case).
/// </summary>
public partial class Setting : BaseEntity
{
    public string Name { get; set; }
    public string Value { get; set; }
    public int StoreId { get; set; }
}
