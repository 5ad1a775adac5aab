// Stand-in for nopCommerce (written from the plug-in's calls): admin menu node.
namespace Nop.Web.Framework.Menu;

/// <summary>
/// A node of the admin menu.
/// </summary>
public class AdminMenuItem
{
    #region Properties

    public string SystemName { get; set; }

    public string Title { get; set; }

    public string Url { get; set; }

    public string IconClass { get; set; }

    public bool Visible { get; set; }

    /// <summary>
    /// Gets or sets the permissions the current user needs, every one of them, to see the node (empty: no check).
    /// </summary>
    public IList<string> PermissionNames { get; set; } = new List<string>();

    public IList<AdminMenuItem> ChildNodes { get; set; } = new List<AdminMenuItem>();

    #endregion

    #region Methods

    /// <summary>
    /// Checks whether this node or any node below it has the system name.
    /// </summary>
    public bool ContainsSystemName(string systemName)
    {
        return IsNamed(this, systemName) || ChildNodes.Any(node => node.ContainsSystemName(systemName));
    }

    /// <summary>
    /// Inserts the item in front of the node (at any depth below this one) with the system name.
    /// </summary>
    /// <returns>True if the node was found and the item inserted</returns>
    public bool InsertBefore(string systemName, AdminMenuItem item)
    {
        return Insert(systemName, item, 0);
    }

    /// <summary>
    /// Inserts the item behind the node (at any depth below this one) with the system name.
    /// </summary>
    /// <returns>True if the node was found and the item inserted</returns>
    public bool InsertAfter(string systemName, AdminMenuItem item)
    {
        return Insert(systemName, item, 1);
    }

    private bool Insert(string systemName, AdminMenuItem item, int offset)
    {
        for (var i = 0; i < ChildNodes.Count; i++)
        {
            if (IsNamed(ChildNodes[i], systemName))
            {
                ChildNodes.Insert(i + offset, item);
                return true;
            }

            if (ChildNodes[i].Insert(systemName, item, offset))
                return true;
        }

        return false;
    }

    private static bool IsNamed(AdminMenuItem node, string systemName)
    {
        return string.Equals(node.SystemName, systemName, StringComparison.OrdinalIgnoreCase);
    }

    #endregion
}
