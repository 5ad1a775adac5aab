// Stand-in for nopCommerce (written from the plug-in's calls): customer service over the customer tables.
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Customers;

/// <summary>
/// Reads Customer rows and role mappings.
/// </summary>
public partial class CustomerService : ICustomerService
{
    #region Fields

    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<CustomerCustomerRoleMapping> _customerCustomerRoleMappingRepository;
    private readonly IRepository<CustomerRole> _customerRoleRepository;

    #endregion

    #region Ctor

    public CustomerService(IRepository<Customer> customerRepository,
        IRepository<CustomerCustomerRoleMapping> customerCustomerRoleMappingRepository,
        IRepository<CustomerRole> customerRoleRepository)
    {
        _customerRepository = customerRepository;
        _customerCustomerRoleMappingRepository = customerCustomerRoleMappingRepository;
        _customerRoleRepository = customerRoleRepository;
    }

    #endregion

    #region Methods

    public virtual Task<Customer> GetCustomerByIdAsync(int customerId)
    {
        return _customerRepository.GetByIdAsync(customerId);
    }

    public virtual async Task<IList<Customer>> GetCustomersByIdsAsync(int[] customerIds)
    {
        if (customerIds == null || customerIds.Length == 0)
            return new List<Customer>();

        return await _customerRepository.Table.Where(customer => customerIds.Contains(customer.Id)).ToListAsync();
    }

    public virtual async Task<bool> IsGuestAsync(Customer customer)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var guests = NopCustomerDefaults.GuestsRoleName;
        var roles = from mapping in _customerCustomerRoleMappingRepository.Table
                    join role in _customerRoleRepository.Table on mapping.CustomerRoleId equals role.Id
                    where mapping.CustomerId == customer.Id && role.SystemName == guests && role.Active
                    select role.Id;

        return await roles.FirstOrDefaultAsync() != 0;
    }

    public virtual Task<string> GetCustomerFullNameAsync(Customer customer)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var fullName = $"{customer.FirstName} {customer.LastName}".Trim();

        // With neither first nor last name this returns the customer's e-mail, whereas
        // nopCommerce's GetCustomerFullNameAsync returns an empty string.
        return Task.FromResult(string.IsNullOrEmpty(fullName) ? customer.Email : fullName);
    }

    #endregion
}
