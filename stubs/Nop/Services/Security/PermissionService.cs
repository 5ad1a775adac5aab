// Stand-in for nopCommerce (written from the plug-in's calls): permission service over the permission tables.
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Data;

namespace Nop.Services.Security;

/// <summary>
/// A permission is granted when one of the current customer's active roles is mapped to its record.
/// </summary>
public partial class PermissionService : IPermissionService
{
    #region Fields

    private readonly IRepository<CustomerCustomerRoleMapping> _customerCustomerRoleMappingRepository;
    private readonly IRepository<CustomerRole> _customerRoleRepository;
    private readonly IRepository<PermissionRecord> _permissionRecordRepository;
    private readonly IRepository<PermissionRecordCustomerRoleMapping> _permissionRecordCustomerRoleMappingRepository;
    private readonly IWorkContext _workContext;

    #endregion

    #region Ctor

    public PermissionService(IRepository<CustomerCustomerRoleMapping> customerCustomerRoleMappingRepository,
        IRepository<CustomerRole> customerRoleRepository,
        IRepository<PermissionRecord> permissionRecordRepository,
        IRepository<PermissionRecordCustomerRoleMapping> permissionRecordCustomerRoleMappingRepository,
        IWorkContext workContext)
    {
        _customerCustomerRoleMappingRepository = customerCustomerRoleMappingRepository;
        _customerRoleRepository = customerRoleRepository;
        _permissionRecordRepository = permissionRecordRepository;
        _permissionRecordCustomerRoleMappingRepository = permissionRecordCustomerRoleMappingRepository;
        _workContext = workContext;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Roles and mappings are read from the tables on every call, where nopCommerce caches them, so
    /// a role or vendor change written straight to the database shows at once here.
    /// </summary>
    public virtual async Task<bool> AuthorizeAsync(string permissionSystemName)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (string.IsNullOrEmpty(permissionSystemName) || customer == null)
            return false;

        var granted = from customerRoleMapping in _customerCustomerRoleMappingRepository.Table
                      join role in _customerRoleRepository.Table on customerRoleMapping.CustomerRoleId equals role.Id
                      join permissionRoleMapping in _permissionRecordCustomerRoleMappingRepository.Table on role.Id equals permissionRoleMapping.CustomerRoleId
                      join permission in _permissionRecordRepository.Table on permissionRoleMapping.PermissionRecordId equals permission.Id
                      where customerRoleMapping.CustomerId == customer.Id && role.Active && permission.SystemName == permissionSystemName
                      select permission.Id;

        return await granted.FirstOrDefaultAsync() != 0;
    }

    public virtual async Task InsertPermissionsAsync(IPermissionConfigManager permissionConfigManager)
    {
        foreach (var config in permissionConfigManager.AllConfigs)
        {
            if (await _permissionRecordRepository.Table.Where(record => record.SystemName == config.SystemName).FirstOrDefaultAsync() != null)
                continue;

            var permission = new PermissionRecord { Name = config.Name, SystemName = config.SystemName, Category = config.Category };
            await _permissionRecordRepository.InsertAsync(permission);

            var roleNames = config.DefaultCustomerRoles.ToArray();
            var roles = await _customerRoleRepository.Table.Where(role => roleNames.Contains(role.SystemName)).ToListAsync();
            foreach (var role in roles)
                await _permissionRecordCustomerRoleMappingRepository.InsertAsync(new PermissionRecordCustomerRoleMapping { PermissionRecordId = permission.Id, CustomerRoleId = role.Id });
        }
    }

    public virtual async Task DeletePermissionAsync(string permissionSystemName)
    {
        var permission = await _permissionRecordRepository.Table.Where(record => record.SystemName == permissionSystemName).FirstOrDefaultAsync();
        if (permission == null)
            return;

        await _permissionRecordCustomerRoleMappingRepository.DeleteAsync(mapping => mapping.PermissionRecordId == permission.Id);
        await _permissionRecordRepository.DeleteAsync(permission);
    }

    #endregion
}
