// Stand-in for nopCommerce (written from the plug-in's calls): settings marker.
namespace Nop.Core.Configuration;

/// <summary>
/// Marks a settings class (stored as Setting rows by the settings service).
/// </summary>
public partial interface ISettings
{
}
