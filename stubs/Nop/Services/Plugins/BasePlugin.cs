// Stand-in for nopCommerce (written from the plug-in's calls): plug-in base class.
namespace Nop.Services.Plugins;

/// <summary>
/// Base of plug-ins; the host sets PluginDescriptor and records the installed state.
/// </summary>
public abstract partial class BasePlugin : IPlugin
{
    public virtual PluginDescriptor PluginDescriptor { get; set; }

    public virtual string GetConfigurationPageUrl() => null;

    public virtual Task InstallAsync() => Task.CompletedTask;

    public virtual Task UninstallAsync() => Task.CompletedTask;

    public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
}
