// Stand-in for nopCommerce (written from the plug-in's calls): activity log contract.
using Nop.Core;

namespace Nop.Services.Logging;

/// <summary>
/// Records what customers (admins) did.
/// </summary>
public partial interface ICustomerActivityService
{
    Task InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null);
}
