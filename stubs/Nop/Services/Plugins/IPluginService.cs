// Stand-in for nopCommerce (written from the plug-in's calls): plug-in service contract.
namespace Nop.Services.Plugins;

/// <summary>
/// Plug-in descriptors known to the host.
/// </summary>
public partial interface IPluginService
{
    Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
}
