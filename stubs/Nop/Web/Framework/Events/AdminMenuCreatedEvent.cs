// Stand-in for nopCommerce (written from the plug-in's calls): event published when the admin menu is built.
using Nop.Web.Framework.Menu;

namespace Nop.Web.Framework.Events;

/// <summary>
/// Published after the admin menu has been built, so that consumers can add their items.
/// </summary>
public class AdminMenuCreatedEvent
{
    public AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
    {
        RootMenuItem = rootMenuItem;
    }

    /// <summary>
    /// Gets the root of the admin menu.
    /// </summary>
    public AdminMenuItem RootMenuItem { get; }
}
