// Stand-in for nopCommerce (written from the plug-in's calls): widget plug-in contract.
using Nop.Services.Plugins;

namespace Nop.Services.Cms;

/// <summary>
/// A plug-in that renders view components in widget zones.
/// </summary>
public partial interface IWidgetPlugin : IPlugin
{
    Task<IList<string>> GetWidgetZonesAsync();

    Type GetWidgetViewComponent(string widgetZone);
}
