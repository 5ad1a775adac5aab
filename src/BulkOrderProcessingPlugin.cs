/*
 * Handles the plugin's install, uninstall and update lifecycle and registers it as a widget.
 * InstallAsync adds locale resources and saves a full default settings object. It then adds the
 * plugin to the active widget list and starts a city database download without waiting for it.
 * UninstallAsync reverses this: it removes resources, the legacy scheduled task, the permission,
 * the widget entry, the settings and per-customer attributes. UpdateAsync only fills in settings
 * that are missing, deletes obsolete keys and the legacy task, raises the stored version when it
 * is below 103, and clears the settings cache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Components;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    /// <summary>
    /// Acts both as a misc plugin with a configuration page and as a widget plugin shown in the
    /// admin order details block.
    /// </summary>
    public class BulkOrderProcessingPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
    {
        private readonly IPermissionService _permissionService;
        private readonly IScheduleTaskService _scheduleTaskService;
        private readonly ISettingService _settingService;
        private readonly IWebHelper _webHelper;
        private readonly IRepository<GenericAttribute> _genericAttributeRepository;
        /// <summary>
        /// The shared widget settings; install and uninstall change its ActiveWidgetSystemNames
        /// list in place and then save the whole object.
        /// </summary>
        private readonly WidgetSettings _widgetSettings;

        public BulkOrderProcessingPlugin(
            IPermissionService permissionService,
            IScheduleTaskService scheduleTaskService,
            ISettingService settingService,
            IWebHelper webHelper,
            IRepository<GenericAttribute> genericAttributeRepository,
            WidgetSettings widgetSettings)
        {
            _permissionService = permissionService;
            _scheduleTaskService = scheduleTaskService;
            _settingService = settingService;
            _webHelper = webHelper;
            _genericAttributeRepository = genericAttributeRepository;
            _widgetSettings = widgetSettings;
        }

        /// <summary>
        /// Static so that UpdateAsync can pass in a service resolved from the engine. Keys with no
        /// stored setting are skipped, so calling it again does no harm.
        /// </summary>
        private static async Task DeleteObsoleteSettingsAsync(ISettingService settingService)
        {
            foreach (var key in BulkOrderProcessingDefaults.ObsoleteSettingKeys)
            {
                var setting = await settingService.GetSettingAsync(key);
                if (setting is not null)
                    await settingService.DeleteSettingAsync(setting);
            }
        }

        /// <summary>
        /// Looks up the scheduled task by its legacy type name; if none is registered, nothing
        /// happens.
        /// </summary>
        private static async Task DeleteTaskAsync(IScheduleTaskService scheduleTaskService)
        {
            var task = await scheduleTaskService.GetTaskByTypeAsync(BulkOrderProcessingDefaults.LegacyTaskType);
            if (task is not null)
                await scheduleTaskService.DeleteTaskAsync(task);
        }

        public override string GetConfigurationPageUrl() =>
            $"{_webHelper.GetStoreLocation()}Admin/BulkOrderProcessingSettings/Configure";

        /// <summary>
        /// Only one zone is returned, so the view component is rendered only in the admin order
        /// details block.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync() =>
            Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.OrderDetailsBlock });

        public Type GetWidgetViewComponent(string widgetZone)
        {
            // A null zone throws; any other zone string gets the same component.
            ArgumentNullException.ThrowIfNull(widgetZone);
            return typeof(BulkOrderProcessingViewComponent);
        }

        /// <summary>
        /// Hidden from the admin widget list because InstallAsync activates the widget itself.
        /// </summary>
        public bool HideInWidgetList => true;


        /// <summary>
        /// Resolves the service from the engine container and runs the download on the thread pool
        /// without awaiting it. Resolution errors are swallowed so installation continues; errors
        /// inside the started task are not observed here.
        /// </summary>
        private static void DownloadCityDbIfMissingInBackground()
        {
            try
            {
                var svc = EngineContext.Current.Resolve<ICityDatabaseDownloadService>();
                _ = Task.Run(() => svc.DownloadIfMissingAsync());
            }
            catch { /* intentional fallback - NOT throw in plugin installation */ }
        }

        public override async Task InstallAsync()
        {
            await InstallLocaleResources.InstallAsync();
            // Version 103 matches the threshold that UpdateAsync checks, so a fresh install is
            // never migrated again on its first update.
            await _settingService.SaveSettingAsync(new BulkOrderProcessingSettings
            {
                Enabled = true,
                CaptureAvsAtCheckout = true,
                AvsHoldCodes = "CVV/CVV2 NO MATCH,NO AVS DATA",
                AvsMatchCodes = BulkOrderProcessingDefaults.DefaultAvsMatchCodes,
                AvsCustomValueNames = BulkOrderProcessingDefaults.DefaultAvsCustomValueNames,
                Cvv2CustomValueNames = BulkOrderProcessingDefaults.DefaultCvv2CustomValueNames,
                PaymentSourceCustomValueNames = BulkOrderProcessingDefaults.DefaultPaymentSourceCustomValueNames,
                ParseOrderNotes = true,
                AvsRegex = BulkOrderProcessingDefaults.DefaultAvsRegex,
                Cvv2Regex = BulkOrderProcessingDefaults.DefaultCvv2Regex,
                FlagZipMismatch = true,
                FlagIpCountryMismatch = true,
                FlagIpStateMismatch = true,
                ApproveOnCapture = true,
                AddOrderNotes = true,
                OrdersPerRequest = 3,
                showDebugInfo = false,
                SerialNumber = string.Empty,
                Version = 103,
            });

            // The membership check stops a reinstall from adding the system name a second time.
            if (!_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }

            // Installation does not wait for the download to finish.
            DownloadCityDbIfMissingInBackground();

            // The base install runs last, after all plugin data is in place.
            await base.InstallAsync();
        }

        public override async Task UninstallAsync()
        {
            // Removes two separate resource prefixes, because resources are stored under both.
            await InstallLocaleResources.UnInstallAsync("BulkOrderProcessing");
            await InstallLocaleResources.UnInstallAsync("Plugins.ZENDATRA.BOP.");
            await DeleteTaskAsync(_scheduleTaskService);

            // A failure to delete the permission is swallowed so the remaining cleanup still runs.
            try
            {
                await _permissionService.DeletePermissionAsync(BulkOrderProcessingDefaults.Permission);
            }
            catch
            {
                /* intentional fallback */
            }

            if (_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }

            // Deletes the settings class first and then the loose obsolete keys that are not part
            // of that class.
            await _settingService.DeleteSettingAsync<BulkOrderProcessingSettings>();
            await DeleteObsoleteSettingsAsync(_settingService);

            // Removes, for every customer, the generic attributes whose key starts with the admin
            // page prefix.
            await _genericAttributeRepository.DeleteAsync(
                x => x.KeyGroup == nameof(Nop.Core.Domain.Customers.Customer)
                  && x.Key.StartsWith(BulkOrderProcessingDefaults.AdminPageAttributePrefix));

            await base.UninstallAsync();
        }

        /// <summary>
        /// Uses services resolved from the engine rather than the injected fields.
        /// </summary>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var settings = await settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
            // A stored version of 102 sets this to true; a version of 103 or higher sets it to
            // false.
            var needsMigration = settings.Version < 103;
            await InstallLocaleResources.UpdateAsync(needsMigration);

            var needsSave = false;

            // Each block saves only its own property, and only when no stored value exists, so
            // values the user already set are kept. For example, if FlagIpStateMismatch is absent,
            // only that key is written as true.
            if (!await settingService.SettingExistsAsync(settings, x => x.ApproveOnCapture))
            {
                settings.ApproveOnCapture = true;
                await settingService.SaveSettingAsync(settings, x => x.ApproveOnCapture);
                needsSave = true;
            }

            if (!await settingService.SettingExistsAsync(settings, x => x.FlagIpStateMismatch))
            {
                settings.FlagIpStateMismatch = true;
                await settingService.SaveSettingAsync(settings, x => x.FlagIpStateMismatch);
                needsSave = true;
            }

            if (!await settingService.SettingExistsAsync(settings, x => x.AvsMatchCodes))
            {
                settings.AvsMatchCodes = BulkOrderProcessingDefaults.DefaultAvsMatchCodes;
                await settingService.SaveSettingAsync(settings, x => x.AvsMatchCodes);
                needsSave = true;
            }

            if (!await settingService.SettingExistsAsync(settings, x => x.PaymentSourceCustomValueNames))
            {
                settings.PaymentSourceCustomValueNames = BulkOrderProcessingDefaults.DefaultPaymentSourceCustomValueNames;
                await settingService.SaveSettingAsync(settings, x => x.PaymentSourceCustomValueNames);
                needsSave = true;
            }

            // Obsolete keys and the legacy task are removed on every update, whatever the
            // versions.
            await DeleteObsoleteSettingsAsync(settingService);
            needsSave = true;

            await DeleteTaskAsync(EngineContext.Current.Resolve<IScheduleTaskService>());

            // Only the Version property is saved, so the other stored values stay unchanged.
            if (needsMigration)
            {
                settings.Version = 103;
                await settingService.SaveSettingAsync(settings, x => x.Version);
                needsSave = true;
            }

            if (needsSave)
            {
                // Clearing the cache makes later loads see the values written above.
                await settingService.ClearCacheAsync();
            }

            // The base update runs last, after the settings have been brought up to date.
            await base.UpdateAsync(currentVersion, targetVersion);
        }
    }
}
