// Stand-in for nopCommerce (written from the plug-in's calls): language entity.
namespace Nop.Core.Domain.Localization;

/// <summary>
/// A store language.
/// </summary>
public partial class Language : BaseEntity
{
    public string Name { get; set; }
    public string LanguageCulture { get; set; }
    public bool Rtl { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}
