// Stand-in for the nopCommerce admin home page: admin menu (AdminMenuCreatedEvent), system warnings, the plug-in's configure link, notifications.
using HostApp.Infrastructure;
using HostApp.Models;
using MelveVo.Plugin.Misc.BulkOrderProcessing;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace HostApp.Controllers;

/// <summary>
/// GET /Admin
/// </summary>
public class HomeController : BaseAdminController
{
    #region Fields

    private readonly IEventPublisher _eventPublisher;
    private readonly IPermissionService _permissionService;
    private readonly IRepository<Order> _orderRepository;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly HostPlugins _hostPlugins;

    #endregion

    #region Ctor

    public HomeController(IEventPublisher eventPublisher,
        IPermissionService permissionService,
        IRepository<Order> orderRepository,
        IStoreContext storeContext,
        IWorkContext workContext,
        HostPlugins hostPlugins)
    {
        _eventPublisher = eventPublisher;
        _permissionService = permissionService;
        _orderRepository = orderRepository;
        _storeContext = storeContext;
        _workContext = workContext;
        _hostPlugins = hostPlugins;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Visible nodes the current user may see (every listed permission), URLs relative to the site root
    /// </summary>
    private async Task<HostMenuNode> PrepareMenuNodeAsync(AdminMenuItem item)
    {
        if (item == null || !item.Visible)
            return null;

        foreach (var permission in item.PermissionNames ?? new List<string>())
            if (!await _permissionService.AuthorizeAsync(permission))
                return null;

        var node = new HostMenuNode
        {
            SystemName = item.SystemName,
            Title = item.Title,
            Url = string.IsNullOrEmpty(item.Url) || Uri.IsWellFormedUriString(item.Url, UriKind.Absolute)
                ? item.Url
                : Url.Content("~/" + item.Url.TrimStart('~', '/'))
        };

        foreach (var child in item.ChildNodes ?? new List<AdminMenuItem>())
            if (await PrepareMenuNodeAsync(child) is { } childNode)
                node.ChildNodes.Add(childNode);

        return node;
    }

    #endregion

    #region Methods

    public async Task<IActionResult> Index()
    {
        var rootMenuItem = new AdminMenuItem { SystemName = "Home", Title = "Administration", Url = "Admin", Visible = true };
        rootMenuItem.ChildNodes.Add(new AdminMenuItem { SystemName = "Dashboard", Title = "Dashboard", Url = "Admin", Visible = true });
        var salesMenuItem = new AdminMenuItem { SystemName = "Sales", Title = "Sales", Visible = true };
        // Orders points at Admin here, whereas in nopCommerce Sales > Orders opens the order list
        // at Admin/Order/List.
        salesMenuItem.ChildNodes.Add(new AdminMenuItem { SystemName = "Orders", Title = "Orders", Url = "Admin", Visible = true });
        rootMenuItem.ChildNodes.Add(salesMenuItem);
        await _eventPublisher.PublishAsync(new AdminMenuCreatedEvent(rootMenuItem));

        // Only warnings added by the event's handlers are listed; nopCommerce's warnings page
        // first adds its own built-in checks and then publishes this event.
        var systemWarnings = new SystemWarningCreatedEvent();
        await _eventPublisher.PublishAsync(systemWarnings);

        var descriptor = _hostPlugins.BulkOrderProcessing;
        var model = new HostAdminHomeModel
        {
            StoreName = (await _storeContext.GetCurrentStoreAsync())?.Name,
            CustomerEmail = (await _workContext.GetCurrentCustomerAsync())?.Email,
            Menu = await PrepareMenuNodeAsync(rootMenuItem),
            SystemWarnings = systemWarnings.SystemWarnings.ToList(),
            Notifications = NotificationService.TakeNotifications(TempData),
            PluginName = descriptor.FriendlyName ?? descriptor.SystemName,
            PluginVersion = descriptor.Version,
            PluginInstalled = descriptor.Installed,
            PluginConfigurationUrl = descriptor.Installed
                ? HttpContext.RequestServices.GetRequiredService<BulkOrderProcessingPlugin>().GetConfigurationPageUrl()
                : null,
            LatestOrders = (await _orderRepository.Table.Where(order => !order.Deleted).OrderByDescending(order => order.Id).Take(20).ToListAsync())
                .Select(HostOrderRow.From).ToList()
        };

        return View("~/Views/HostAdmin/Index.cshtml", model);
    }

    #endregion
}
