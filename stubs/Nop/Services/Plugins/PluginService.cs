// Stand-in for nopCommerce (written from the plug-in's calls): plug-in service.
namespace Nop.Services.Plugins;

/// <summary>
/// Looks plug-ins up among the descriptors registered in the service container.
/// </summary>
public partial class PluginService : IPluginService
{
    #region Fields

    private readonly IEnumerable<PluginDescriptor> _pluginDescriptors;

    #endregion

    #region Ctor

    public PluginService(IEnumerable<PluginDescriptor> pluginDescriptors)
    {
        _pluginDescriptors = pluginDescriptors;
    }

    #endregion

    #region Methods

    public virtual Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin
    {
        return Task.FromResult(_pluginDescriptors.FirstOrDefault(descriptor =>
            string.Equals(descriptor.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase)
            && (loadMode != LoadPluginsMode.InstalledOnly || descriptor.Installed)));
    }

    #endregion
}
