// Stand-in for the nopCommerce host program: the plug-in's descriptor from plugin.json, and its install, update and uninstall.
using System.Text.Json;
using MelveVo.Plugin.Misc.BulkOrderProcessing;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Security;

namespace HostApp.Infrastructure;

/// <summary>
/// The plug-in the host loads, and its installation (the installed version is kept as a setting)
/// </summary>
public class HostPlugins
{
    #region Ctor

    public HostPlugins(PluginDescriptor bulkOrderProcessing)
    {
        BulkOrderProcessing = bulkOrderProcessing;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the descriptor of the bulk order processing plug-in (from its plugin.json)
    /// </summary>
    public PluginDescriptor BulkOrderProcessing { get; }

    #endregion

    #region Utilities

    private static string GetVersionSettingKey(PluginDescriptor descriptor) => $"Host.InstalledPlugins.{descriptor.SystemName}.Version";

    private static void ApplyMigrations(IServiceProvider services) =>
        new MigrationManager(services.GetRequiredService<IConfiguration>()).ApplyUpMigrations(typeof(BulkOrderProcessingPlugin).Assembly);

    private static void RevertMigrations(IServiceProvider services) =>
        new MigrationManager(services.GetRequiredService<IConfiguration>()).ApplyDownMigrations(typeof(BulkOrderProcessingPlugin).Assembly);

    #endregion

    #region Methods

    /// <summary>
    /// Reads the plug-in's descriptor from Plugins/Misc.BulkOrderProcessing/plugin.json in the output folder
    /// </summary>
    public static PluginDescriptor ReadBulkOrderProcessingDescriptor() =>
        JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(
            Path.Combine(AppContext.BaseDirectory, "Plugins", BulkOrderProcessingDefaults.PluginSystemName, "plugin.json")));

    /// <summary>
    /// Installs the plug-in on first start (migrations, then InstallAsync); on a start whose plugin.json version is newer than the
    /// installed one, runs the migrations and UpdateAsync
    /// </summary>
    public static async Task InstallOrUpdateAsync(IServiceProvider services)
    {
        var descriptor = services.GetRequiredService<HostPlugins>().BulkOrderProcessing;
        var settingService = services.GetRequiredService<ISettingService>();
        var installedVersion = await settingService.GetSettingByKeyAsync<string>(GetVersionSettingKey(descriptor));

        if (string.IsNullOrEmpty(installedVersion))
        {
            await InstallAsync(services);
            return;
        }

        descriptor.Installed = true;
        if (Version.Parse(descriptor.Version) <= Version.Parse(installedVersion))
            return;

        ApplyMigrations(services);
        await services.GetRequiredService<BulkOrderProcessingPlugin>().UpdateAsync(installedVersion, descriptor.Version);
        await settingService.SetSettingAsync(GetVersionSettingKey(descriptor), descriptor.Version);
    }

    /// <summary>
    /// Provisions the permissions of every permission config (the plug-in's and the store's standard ones) for their default roles
    /// </summary>
    public static async Task ProvisionPermissionsAsync(IServiceProvider services)
    {
        var permissionService = services.GetRequiredService<IPermissionService>();
        foreach (var permissionConfigManager in services.GetServices<IPermissionConfigManager>())
            await permissionService.InsertPermissionsAsync(permissionConfigManager);
    }

    /// <summary>
    /// Installs the plug-in (its permissions are provisioned at start): its migrations, then InstallAsync; keeps the installed version
    /// </summary>
    private static async Task InstallAsync(IServiceProvider services)
    {
        var descriptor = services.GetRequiredService<HostPlugins>().BulkOrderProcessing;

        ApplyMigrations(services);
        await services.GetRequiredService<BulkOrderProcessingPlugin>().InstallAsync();
        await services.GetRequiredService<ISettingService>().SetSettingAsync(GetVersionSettingKey(descriptor), descriptor.Version);
        descriptor.Installed = true;
    }

    /// <summary>
    /// Uninstalls the plug-in (UninstallAsync), reverts its migrations, then forgets the installation
    /// </summary>
    public static async Task UninstallAsync(IServiceProvider services)
    {
        var descriptor = services.GetRequiredService<HostPlugins>().BulkOrderProcessing;
        var settingService = services.GetRequiredService<ISettingService>();

        await services.GetRequiredService<BulkOrderProcessingPlugin>().UninstallAsync();
        RevertMigrations(services);

        var setting = await settingService.GetSettingAsync(GetVersionSettingKey(descriptor));
        if (setting != null)
            await settingService.DeleteSettingAsync(setting);
        descriptor.Installed = false;
    }

    #endregion
}
