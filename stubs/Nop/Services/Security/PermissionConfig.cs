// Stand-in for nopCommerce (written from the plug-in's calls): permission configuration.
namespace Nop.Services.Security;

/// <summary>
/// A permission a plug-in declares, with the customer roles (system names) that get it on install.
/// </summary>
public partial class PermissionConfig
{
    public PermissionConfig(string name, string systemName, string category, params string[] defaultCustomerRoles)
    {
        Name = name;
        SystemName = systemName;
        Category = category;
        DefaultCustomerRoles = defaultCustomerRoles;
    }

    public string Name { get; }

    public string SystemName { get; }

    public string Category { get; }

    public IList<string> DefaultCustomerRoles { get; }
}
