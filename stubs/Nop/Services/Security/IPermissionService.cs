// Stand-in for nopCommerce (written from the plug-in's calls): permission service contract.
namespace Nop.Services.Security;

/// <summary>
/// Permission records and their customer roles.
/// </summary>
public partial interface IPermissionService
{
    Task<bool> AuthorizeAsync(string permissionSystemName);

    Task InsertPermissionsAsync(IPermissionConfigManager permissionConfigManager);

    Task DeletePermissionAsync(string permissionSystemName);
}
