// Stand-in for nopCommerce (written from the plug-in's calls): country entity.
namespace Nop.Core.Domain.Directory;

/// <summary>
/// A country.
/// </summary>
public partial class Country : BaseEntity
{
    public string Name { get; set; }
    public string TwoLetterIsoCode { get; set; }
    public string ThreeLetterIsoCode { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}
