// Stand-in for nopCommerce (written from the plug-in's calls): plug-in contract.
namespace Nop.Services.Plugins;

/// <summary>
/// A plug-in the host installs, updates and uninstalls.
/// </summary>
public partial interface IPlugin
{
    PluginDescriptor PluginDescriptor { get; set; }
}
