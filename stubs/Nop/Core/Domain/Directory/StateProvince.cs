// Stand-in for nopCommerce (written from the plug-in's calls): state/province entity.
namespace Nop.Core.Domain.Directory;

/// <summary>
/// A state or province of a country.
/// </summary>
public partial class StateProvince : BaseEntity
{
    public int CountryId { get; set; }
    public string Name { get; set; }
    public string Abbreviation { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}
