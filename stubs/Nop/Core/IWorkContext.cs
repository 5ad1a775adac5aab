// Stand-in for nopCommerce (written from the plug-in's calls): work context.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Vendors;

namespace Nop.Core;

/// <summary>
/// The current user, vendor and language.
/// </summary>
public partial interface IWorkContext
{
    Task<Customer> GetCurrentCustomerAsync();

    Task<Vendor> GetCurrentVendorAsync();

    Task<Language> GetWorkingLanguageAsync();
}
