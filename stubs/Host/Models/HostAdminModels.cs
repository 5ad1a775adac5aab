// Stand-in for the nopCommerce admin pages' models (host pages: admin home, order edit).
using Nop.Core.Domain.Orders;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Orders;

namespace HostApp.Models;

/// <summary>
/// A node of the admin menu as the host renders it
/// </summary>
public class HostMenuNode
{
    public string SystemName { get; set; }
    public string Title { get; set; }
    public string Url { get; set; }
    public List<HostMenuNode> ChildNodes { get; set; } = new();
}

/// <summary>
/// The admin home page
/// </summary>
public class HostAdminHomeModel
{
    public string StoreName { get; set; }
    public string CustomerEmail { get; set; }
    public HostMenuNode Menu { get; set; }
    public IList<SystemWarningModel> SystemWarnings { get; set; } = new List<SystemWarningModel>();
    public IList<NotificationService.NotifyData> Notifications { get; set; } = new List<NotificationService.NotifyData>();
    public string PluginName { get; set; }
    public string PluginVersion { get; set; }
    public bool PluginInstalled { get; set; }
    public string PluginConfigurationUrl { get; set; }
    public IList<HostOrderRow> LatestOrders { get; set; } = new List<HostOrderRow>();
}

/// <summary>
/// An order in the admin home's latest orders
/// </summary>
public class HostOrderRow
{
    public int Id { get; set; }
    public string CustomOrderNumber { get; set; }
    public string OrderStatus { get; set; }
    public string PaymentStatus { get; set; }
    public string ShippingStatus { get; set; }
    public decimal OrderTotal { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    public static HostOrderRow From(Order order) => new()
    {
        Id = order.Id,
        CustomOrderNumber = order.CustomOrderNumber,
        OrderStatus = order.OrderStatus.ToString(),
        PaymentStatus = order.PaymentStatus.ToString(),
        ShippingStatus = order.ShippingStatus.ToString(),
        OrderTotal = order.OrderTotal,
        CreatedOnUtc = order.CreatedOnUtc
    };
}

/// <summary>
/// The order edit page: the order and the widget zone of its details block
/// </summary>
public class HostOrderEditModel
{
    public HostOrderRow Order { get; set; }
    public string CustomerEmail { get; set; }
    public string PaymentMethodSystemName { get; set; }
    public string CustomerIp { get; set; }
    public string BillingAddress { get; set; }
    public string ShippingAddress { get; set; }
    public IList<(string Product, string Sku, int Quantity, decimal Price)> Items { get; set; } = new List<(string, string, int, decimal)>();
    public IList<NotificationService.NotifyData> Notifications { get; set; } = new List<NotificationService.NotifyData>();
    public string WidgetZone { get; set; }
    public IList<Type> WidgetViewComponents { get; set; } = new List<Type>();
    public OrderModel OrderModel { get; set; }
}
