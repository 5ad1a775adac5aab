// Stand-in for nopCommerce (written from the plug-in's calls): customer defaults.
namespace Nop.Core.Domain.Customers;

/// <summary>
/// System names of the built-in customer roles.
/// </summary>
public static partial class NopCustomerDefaults
{
    public static string AdministratorsRoleName => "Administrators";

    public static string RegisteredRoleName => "Registered";

    public static string GuestsRoleName => "Guests";
}
