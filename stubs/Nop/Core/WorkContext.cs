// Stand-in for nopCommerce (written from the plug-in's calls): work context of the host's admin user.
using Microsoft.Extensions.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Vendors;
using Nop.Data;

namespace Nop.Core;

/// <summary>
/// The current user is the customer with the configured admin e-mail (Host:AdminEmail), else the first administrator;
/// the vendor is the current customer's vendor (VendorId); the working language is the first published language.
/// </summary>
public partial class WorkContext : IWorkContext
{
    #region Fields

    private readonly IConfiguration _configuration;
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<CustomerCustomerRoleMapping> _customerRoleMappingRepository;
    private readonly IRepository<CustomerRole> _customerRoleRepository;
    private readonly IRepository<Language> _languageRepository;
    private readonly IRepository<Vendor> _vendorRepository;
    private Customer _cachedCustomer;
    private Language _cachedLanguage;

    #endregion

    #region Ctor

    public WorkContext(IConfiguration configuration,
        IRepository<Customer> customerRepository,
        IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository,
        IRepository<CustomerRole> customerRoleRepository,
        IRepository<Language> languageRepository,
        IRepository<Vendor> vendorRepository)
    {
        _configuration = configuration;
        _customerRepository = customerRepository;
        _customerRoleMappingRepository = customerRoleMappingRepository;
        _customerRoleRepository = customerRoleRepository;
        _languageRepository = languageRepository;
        _vendorRepository = vendorRepository;
    }

    #endregion

    #region Methods

    public async Task<Customer> GetCurrentCustomerAsync()
    {
        if (_cachedCustomer != null)
            return _cachedCustomer;

        // The current customer is the one with the configured e-mail, else the first
        // administrator, and is never created; nopCommerce takes it from the authentication cookie
        // and falls back to a guest customer.
        var email = _configuration["Host:AdminEmail"] ?? "admin@example.com";

        _cachedCustomer = await _customerRepository.Table
            .Where(customer => !customer.Deleted && customer.Email == email)
            .FirstOrDefaultAsync();

        _cachedCustomer ??= await (from customer in _customerRepository.Table
                                   join mapping in _customerRoleMappingRepository.Table on customer.Id equals mapping.CustomerId
                                   join role in _customerRoleRepository.Table on mapping.CustomerRoleId equals role.Id
                                   where !customer.Deleted && role.SystemName == NopCustomerDefaults.AdministratorsRoleName
                                   orderby customer.Id
                                   select customer).FirstOrDefaultAsync();

        return _cachedCustomer;
    }

    public async Task<Vendor> GetCurrentVendorAsync()
    {
        var customer = await GetCurrentCustomerAsync();

        // Returns the vendor even when it is inactive or deleted; nopCommerce returns null for
        // such a vendor.
        return customer?.VendorId > 0 ? await _vendorRepository.GetByIdAsync(customer.VendorId) : null;
    }

    public async Task<Language> GetWorkingLanguageAsync()
    {
        return _cachedLanguage ??= await _languageRepository.Table
            .Where(language => language.Published)
            .OrderBy(language => language.DisplayOrder).ThenBy(language => language.Id)
            .FirstOrDefaultAsync();
    }

    #endregion
}
