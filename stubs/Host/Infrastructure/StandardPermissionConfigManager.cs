// Stand-in for the nopCommerce host program: the store's standard permissions (those the plug-in uses), granted to Administrators.
using Nop.Core.Domain.Customers;
using Nop.Services.Security;

namespace HostApp.Infrastructure;

/// <summary>
/// Permission configs for every constant of <see cref="StandardPermission"/> (category = the nested class), default role Administrators
/// </summary>
public class StandardPermissionConfigManager : IPermissionConfigManager
{
    public IList<PermissionConfig> AllConfigs =>
        typeof(StandardPermission).GetNestedTypes()
            .SelectMany(category => category.GetFields()
                .Where(constant => constant.IsLiteral && constant.FieldType == typeof(string))
                .Select(constant => (string)constant.GetRawConstantValue())
                .Select(systemName => new PermissionConfig(systemName, systemName, category.Name, NopCustomerDefaults.AdministratorsRoleName)))
            .ToList();
}
