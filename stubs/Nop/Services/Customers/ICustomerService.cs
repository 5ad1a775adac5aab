// Stand-in for nopCommerce (written from the plug-in's calls): customer service contract.
using Nop.Core.Domain.Customers;

namespace Nop.Services.Customers;

/// <summary>
/// Customers and their roles.
/// </summary>
public partial interface ICustomerService
{
    Task<Customer> GetCustomerByIdAsync(int customerId);

    Task<IList<Customer>> GetCustomersByIdsAsync(int[] customerIds);

    Task<bool> IsGuestAsync(Customer customer);

    Task<string> GetCustomerFullNameAsync(Customer customer);
}
