// Stand-in for nopCommerce (written from the plug-in's calls): locale string resource entity.
namespace Nop.Core.Domain.Localization;

/// <summary>
/// A translated text of a language.
/// </summary>
public partial class LocaleStringResource : BaseEntity
{
    public int LanguageId { get; set; }
    public string ResourceName { get; set; }
    public string ResourceValue { get; set; }
}
