// Stand-in for nopCommerce (written from the plug-in's calls): catalog settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog;

/// <summary>
/// Catalog settings.
/// </summary>
public partial class CatalogSettings : ISettings
{
    public bool ShowSkuOnProductDetailsPage { get; set; } = true;
}
