// Stand-in for nopCommerce (written from the plug-in's calls): plug-in load mode.
namespace Nop.Services.Plugins;

/// <summary>
/// Which plug-ins a look-up considers.
/// </summary>
public enum LoadPluginsMode
{
    InstalledOnly = 10
}
