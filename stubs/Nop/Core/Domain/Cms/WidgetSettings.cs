// Stand-in for nopCommerce (written from the plug-in's calls): widget settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Cms;

/// <summary>
/// Widget settings: the system names of the active widget plug-ins.
/// </summary>
public partial class WidgetSettings : ISettings
{
    public List<string> ActiveWidgetSystemNames { get; set; } = new();
}
