// Stand-in for nopCommerce (written from the plug-in's calls): system names of the standard permissions.
namespace Nop.Services.Security;

/// <summary>
/// System names of the host's own permission records (the host seeds them for administrators).
/// </summary>
public static partial class StandardPermission
{
    public static partial class Orders
    {
        public const string ORDERS_VIEW = "Orders.View";
        public const string ORDERS_CREATE_EDIT_DELETE = "Orders.CreateEditDelete";
        public const string ORDERS_INVOICE = "Orders.Invoice";
        public const string ORDERS_SHIP = "Orders.Ship";
        public const string SHIPMENTS_CREATE_EDIT_DELETE = "Orders.ShipmentsCreateEditDelete";
    }

    public static partial class Configuration
    {
        public const string MANAGE_SETTINGS = "Configuration.ManageSettings";
    }

    public static partial class Cms
    {
        public const string MANAGE_PAGES = "Cms.ManagePages";
    }
}
