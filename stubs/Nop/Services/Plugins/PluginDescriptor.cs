// Stand-in for nopCommerce (written from the plug-in's calls): plug-in descriptor.
namespace Nop.Services.Plugins;

/// <summary>
/// What the host knows about a plug-in (from its plugin.json and its installed state).
/// </summary>
public partial class PluginDescriptor
{
    public string SystemName { get; set; }

    public string FriendlyName { get; set; }

    public string Version { get; set; }

    public string Group { get; set; }

    public bool Installed { get; set; }
}
