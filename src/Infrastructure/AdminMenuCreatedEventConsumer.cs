/*
 * Adds this plugin's entries to the admin menu each time the menu is built, changing the event's
 * root item in place. It first loads the plugin settings, the current vendor and several
 * permissions. From these it builds a plugin node with Payments, Shipments and Configuration
 * children and places that node under a shared "Third party plugins" group. For users allowed to
 * process orders, it also adds Payments and Shipments shortcuts at the root level near Orders.
 * Both sets of entries reuse the same localized titles and URLs.
 */
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Infrastructure
{
    /// <summary>
    /// Event consumer that adds the admin menu item for the Bulk Order Processing plugin
    /// </summary>
    public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IWorkContext _workContext;

        public AdminMenuCreatedEventConsumer(
            ILocalizationService localizationService,
            IPermissionService permissionService,
            ISettingService settingService,
            IWorkContext workContext)
        {
            _localizationService = localizationService;
            _permissionService = permissionService;
            _settingService = settingService;
            _workContext = workContext;
        }

        public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            // Without a root item there is nothing to attach to, so the handler adds nothing.
            if (eventMessage.RootMenuItem == null)
                return;

            var rootMenuItem = eventMessage.RootMenuItem;

            var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
            var menuName = await _localizationService.GetResourceAsync("Admin.Misc.BulkOrderProcessing");
            // A vendor account always gets false here, so vendors never see the processing
            // entries, even when the plugin is enabled.
            var pluginEnabled = settings.Enabled && (await _workContext.GetCurrentVendorAsync()) == null;
            var canViewPages = pluginEnabled && await _permissionService.AuthorizeAsync(StandardPermission.Cms.MANAGE_PAGES);
            // The && chain means each permission check runs only if the earlier conditions passed:
            // canProcess needs enabled settings, no vendor, MANAGE_PAGES and PROCESS_ORDERS.
            var canProcess = canViewPages && await _permissionService.AuthorizeAsync(BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS);

            var pluginMenuItem = new AdminMenuItem
            {
                Title = menuName,
                Visible = true,
                SystemName = "Admin.Misc.BulkOrderProcessing",
                IconClass = "far fa-dot-circle"
            };

            // These titles are fetched once because both the plugin's child items and the
            // root-level shortcuts use them.
            var paymentsTitle = await _localizationService.GetResourceAsync("Admin.Misc.BulkOrderProcessing.Payments");
            var shipmentsTitle = await _localizationService.GetResourceAsync("Admin.Misc.BulkOrderProcessing.Shipments");

            if (canProcess)
            {
                pluginMenuItem.ChildNodes.Add(new AdminMenuItem
                {
                    Title = paymentsTitle,
                    Url = BulkOrderProcessingDefaults.PaymentsUrl,
                    Visible = true,
                    SystemName = "Admin.Misc.BulkOrderProcessing.Payments",
                    IconClass = "far fa-circle"
                });

                pluginMenuItem.ChildNodes.Add(new AdminMenuItem
                {
                    Title = shipmentsTitle,
                    Url = BulkOrderProcessingDefaults.ShipmentsUrl,
                    Visible = true,
                    SystemName = "Admin.Misc.BulkOrderProcessing.Shipments",
                    IconClass = "far fa-circle"
                });
            }

            // This check does not use the enabled setting or the vendor check, so the
            // Configuration entry appears for anyone with MANAGE_SETTINGS, even when processing is
            // off.
            if (await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_SETTINGS))
            {
                pluginMenuItem.ChildNodes.Add(new AdminMenuItem
                {
                    Title = await _localizationService.GetResourceAsync("Admin.Misc.BulkOrderProcessing.Configuration"),
                    Url = "/Admin/BulkOrderProcessingSettings/Configure",
                    Visible = true,
                    SystemName = "Admin.Misc.BulkOrderProcessing.Configuration",
                    IconClass = "far fa-circle"
                });
            }

            // The plugin node is attached only if it has at least one child: a user with neither
            // processing nor settings rights gets no plugin node and no new group.
            if (pluginMenuItem.ChildNodes.Any())
            {
                // Reuses a "Third party plugins" group created by another consumer when there is
                // one, and creates it only if it is missing.
                var contentMenuItem = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "Third party plugins");
                if (contentMenuItem == null)
                {
                    contentMenuItem = new AdminMenuItem
                    {
                        Visible = true,
                        SystemName = "Third party plugins",
                        Title = "Third party plugins",
                        IconClass = "fa fa-gear"
                    };
                    rootMenuItem.ChildNodes.Add(contentMenuItem);
                }
                contentMenuItem.ChildNodes.Add(pluginMenuItem);

                // Re-sorting by title puts the new node in alphabetical order among the group's
                // entries instead of at the end.
                contentMenuItem.ChildNodes = contentMenuItem.ChildNodes.OrderBy(p => p.Title).ToList();
            }

            // The root-level shortcuts below are added only for users who pass every canProcess
            // condition.
            if (!canProcess)
                return;

            var menus = new List<AdminMenuItem>
            {
                new AdminMenuItem
                {
                    SystemName = BulkOrderProcessingDefaults.PaymentsMenuSystemName,
                    Title = paymentsTitle,
                    Url = BulkOrderProcessingDefaults.PaymentsUrl,
                    IconClass = "far fa-dot-circle",
                    Visible = true,
                    PermissionNames = new List<string>
                    {
                        StandardPermission.Orders.ORDERS_VIEW,
                        BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS
                    }
                },
                new AdminMenuItem
                {
                    SystemName = BulkOrderProcessingDefaults.ShipmentsMenuSystemName,
                    Title = shipmentsTitle,
                    Url = BulkOrderProcessingDefaults.ShipmentsUrl,
                    IconClass = "far fa-dot-circle",
                    Visible = true,
                    PermissionNames = new List<string>
                    {
                        StandardPermission.Orders.ORDERS_VIEW,
                        BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS
                    }
                }
            };

            // Each shortcut is inserted before Orders in list order, so Payments should end up
            // ahead of Shipments.
            if (rootMenuItem.ContainsSystemName("Orders"))
            {
                foreach (var menu in menus)
                    rootMenuItem.InsertBefore("Orders", menu);
            }
            else
            {
                // Chains the insertions: after Payments is placed after Customers, Shipments goes
                // after Payments. If an insertion fails, the anchor stays Customers, so the next
                // item tries Customers again.
                var previousSiblingSystemName = "Customers";
                foreach (var menu in menus)
                    if (rootMenuItem.InsertAfter(previousSiblingSystemName, menu))
                        previousSiblingSystemName = menu.SystemName;
            }

        }
    }
}
