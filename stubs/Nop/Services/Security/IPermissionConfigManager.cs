// Stand-in for nopCommerce (written from the plug-in's calls): permission configuration manager contract.
namespace Nop.Services.Security;

/// <summary>
/// The permissions a plug-in declares.
/// </summary>
public partial interface IPermissionConfigManager
{
    IList<PermissionConfig> AllConfigs { get; }
}
