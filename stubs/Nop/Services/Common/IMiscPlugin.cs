// Stand-in for nopCommerce (written from the plug-in's calls): miscellaneous plug-in marker.
using Nop.Services.Plugins;

namespace Nop.Services.Common;

/// <summary>
/// A plug-in of the "Misc" group.
/// </summary>
public partial interface IMiscPlugin : IPlugin
{
}
