/*
 * An admin settings page for the bulk order processing plugin, reached only by users with the
 * manage-settings permission. Each GET of Configure first ensures the city database is present,
 * builds a ConfigurationModel from stored settings, license data and the database file's state,
 * then raises notifications for license messages and a missing database. POST actions save
 * settings, restore locale resources, force a database download or extend the trial; each ends
 * with a redirect back to Configure, so their notifications appear on the freshly rebuilt page.
 * Log file actions clear or stream the file kept by ZENDATRALogger.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;



namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Controllers;

public class BulkOrderProcessingSettingsController : BaseAdminController
{
    #region Fields
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly ZENDATRALogger _logger;
    private readonly ICityDatabaseDownloadService _cityDatabaseDownloadService;
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly IIpLocationService _ipLocationService;
    private readonly ILocalizationService _localizationService;
    private readonly INopFileProvider _fileProvider;
    private readonly INotificationService _notificationService;
    private readonly TestDataPlugin _testDataPlugin;
    #endregion


    #region Ctor
    public BulkOrderProcessingSettingsController(
        ZENDATRALogger zendatraLogger,
        ICityDatabaseDownloadService cityDatabaseDownloadService,
        IDateTimeHelper dateTimeHelper,
        IIpLocationService ipLocationService,
        ILocalizationService localizationService,
        INopFileProvider fileProvider,
        INotificationService notificationService,
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        TestDataPlugin testDataPlugin)
    {
        _logger = zendatraLogger;
        _cityDatabaseDownloadService = cityDatabaseDownloadService;
        _dateTimeHelper = dateTimeHelper;
        _ipLocationService = ipLocationService;
        _localizationService = localizationService;
        _fileProvider = fileProvider;
        _notificationService = notificationService;
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _testDataPlugin = testDataPlugin;
    }
    #endregion
    #region Utils
    /// <summary>
    /// Builds the plugin-relative Razor path, e.g. "Configuration" becomes ~/Plugins/{system
    /// name}/Views/Admin/Configuration.cshtml.
    /// </summary>
    private static string AdminViewPath(string file) =>
        $"~/Plugins/{BulkOrderProcessingDefaults.PluginSystemName}/Views/Admin/{file}.cshtml";
    
    /// <summary>
    /// Every action finishes here, so the page is always rendered by the GET Configure with current
    /// data, never by the POST that changed it.
    /// </summary>
    private IActionResult RedirectToSelf() =>
        RedirectToAction("Configure", "BulkOrderProcessingSettings", new { area = AreaNames.ADMIN });
    /// <summary>
    /// Null becomes an empty string. Entries are trimmed, blanks dropped, optionally upper-cased,
    /// and duplicates removed ignoring case with the first occurrence kept: " y, n ,Y,,x" with
    /// upperCase yields "Y,N,X".
    /// </summary>
    private static string NormalizeCsv(string s, bool upperCase = false)
    {
        var items = (s ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(item => upperCase ? item.ToUpperInvariant() : item)
            .Distinct(StringComparer.InvariantCultureIgnoreCase);

        return string.Join(",", items);
    }
    private async Task<ConfigurationModel> PrepareConfigurationModelAsync()
    {
        var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
        
        // Settings fields are copied one to one. License status, store URL and trial end come from
        // TestDataPlugin and are shown only, because SaveConfigurationAsync never writes them
        // back.
        var model = new ConfigurationModel
        {
            Enabled = settings.Enabled,
            AvsHoldCodes = settings.AvsHoldCodes,
            AvsMatchCodes = settings.AvsMatchCodes,
            FlagIpCountryMismatch = settings.FlagIpCountryMismatch,
            FlagIpStateMismatch = settings.FlagIpStateMismatch,
            showDebugInfo = settings.showDebugInfo,
            SerialNumber = settings.SerialNumber,
            LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync(),
            StoreUrl = await _testDataPlugin.GetStoreUrlAsync(),
            TrialPeriodEnd = _testDataPlugin.GetTrialPeriodEnd()
        };

        var dbInfo = _ipLocationService.GetCityDatabaseFile();
        model.CityDatabaseFound = dbInfo.exists;
        // The date is set only when the file reports an update time. It is stored as UTC and
        // converted to the current user's time zone for display.
        if (dbInfo.updateTime.HasValue)
            model.CityDatabaseDate = await _dateTimeHelper.ConvertToUserTimeAsync(dbInfo.updateTime.Value, DateTimeKind.Utc);
        
        return model;
    }

    /// <summary>
    /// Loads the current settings object and overwrites only the fields the form edits, so any
    /// other settings properties keep their stored values.
    /// </summary>
    private async Task SaveConfigurationAsync(ConfigurationModel model)
    {
        var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
        
        settings.Enabled = model.Enabled;
        // Both AVS code lists are saved upper-cased and de-duplicated, so later code reads a
        // canonical comma-separated list whatever the admin typed.
        settings.AvsHoldCodes = NormalizeCsv(model.AvsHoldCodes, true);
        settings.AvsMatchCodes = NormalizeCsv(model.AvsMatchCodes, true);
        settings.FlagIpCountryMismatch = model.FlagIpCountryMismatch;
        settings.FlagIpStateMismatch = model.FlagIpStateMismatch;
        settings.showDebugInfo = model.showDebugInfo;
        settings.SerialNumber = model.SerialNumber?.Trim() ?? string.Empty;

        await _settingService.SaveSettingAsync(settings);
        
        // Both the setting service cache and the all-settings dictionary entry are cleared, so the
        // next LoadSettingAsync after the redirect returns the values just saved.
        await _settingService.ClearCacheAsync();
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
    }

    /// <summary>
    /// Warns only when the city database file is absent. A recorded download error from the
    /// download service is appended through the localized reason template.
    /// </summary>
    private async Task CheckLastErrorAsync(ConfigurationModel model)
    {
        if (model.CityDatabaseFound)
            return;

        var message = await _localizationService.GetResourceAsync($"Admin.{ZENDATRABulkOrderProcessingLocaleResourceNames.Misc.CityDatabaseNotFound}");
        var error = _cityDatabaseDownloadService.LastError;
        if (!string.IsNullOrEmpty(error))
        {
            var errorMessageTemplate = await _localizationService.GetResourceAsync($"Admin.{ZENDATRABulkOrderProcessingLocaleResourceNames.Misc.ErrorInDownloadReason}");
            message += $", {string.Format(errorMessageTemplate, error)}";
        }
        _notificationService.WarningNotification(message);
    }

    /// <summary>
    /// An empty or null message from TestDataPlugin means nothing to report; any other text is
    /// shown as an error notification.
    /// </summary>
    private async Task CheckLicenseErrorsAsync()
    {
        var error = await _testDataPlugin.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(error))
            _notificationService.ErrorNotification(error);
    }
    #endregion
    #region Methods
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure()
    {
        // The download runs before the model is built, so CityDatabaseFound and CityDatabaseDate
        // reflect the file after this attempt.
        await _cityDatabaseDownloadService.DownloadIfMissingAsync();

        var model = await PrepareConfigurationModelAsync();

        await CheckLicenseErrorsAsync();
        await CheckLastErrorAsync(model);

        return View(AdminViewPath("Configuration"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // When validation fails, nothing is saved and the GET action runs again instead.
        if (!ModelState.IsValid)
            return await Configure();

        await SaveConfigurationAsync(model);
        // Register data is refreshed after the settings are saved, so it sees the new serial
        // number.
        await _testDataPlugin.RefreshRegisterAsync();

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync($"Admin.{ZENDATRABulkOrderProcessingLocaleResourceNames.Misc.ConfigurationUpdated}"));

        return RedirectToSelf();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> RestoreDefaultResources()
    {
        try
        {
            // Any exception from reinstalling resources becomes an error notification rather than
            // an error page, and the redirect still happens.
            await InstallLocaleResources.InstallAsync();
            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync($"Admin.{ZENDATRABulkOrderProcessingLocaleResourceNames.Misc.ResourcesRestored}"));
        }
        catch (Exception exception)
        {
            await _notificationService.ErrorNotificationAsync(exception);
        }

        return RedirectToSelf();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> DownloadCityDatabase()
    {
        try
        {
            // Passing true requests the download even when a file already exists.
            await _cityDatabaseDownloadService.DownloadAsync(true);
            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync($"Admin.{ZENDATRABulkOrderProcessingLocaleResourceNames.Misc.CityDatabaseDownloaded}"));
        }
        catch (Exception exception)
        {
            // The error is shown here only when a file is still on disk. With no file, the
            // redirect to Configure reports the missing database, with the service's LastError if
            // any, through CheckLastErrorAsync.
            if (_ipLocationService.GetCityDatabaseFile().exists)
                _notificationService.ErrorNotification(string.Format(
                    await _localizationService.GetResourceAsync($"Admin.{ZENDATRABulkOrderProcessingLocaleResourceNames.Misc.ErrorInDownloadFile}"),
                    exception.Message));
        }

        return RedirectToSelf();
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public IActionResult ClearLogFile()
    {
        _logger.ClearLogFile();
        return RedirectToSelf();
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> GetLogFile()
    {
        // A null result means there is nothing to send, and the admin is sent back to the settings
        // page without a message. Otherwise the bytes go out as plain text named after the log
        // file.
        var bytes = await _logger.ReadAllBytesAsync();
        if (bytes is not null)
            return File(bytes, MimeTypes.TextPlain, _fileProvider.GetFileName(_logger.GetLogFilePath()));

        return RedirectToSelf();
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> ExtendTrial()
    {
        // On failure, notifications appear only if TestDataPlugin reports errors, one per error; a
        // failure with no recorded errors redirects silently.
        if (!await _testDataPlugin.RenewTrialPeriodAsync())
        {
            if (_testDataPlugin.HasErrors())
            {
                foreach (var error in _testDataPlugin.GetErrors())
                    _notificationService.ErrorNotification(error);
            }
        }
        else
        {
            _notificationService.SuccessNotification("Trial period of 30 days has been activated successfully!");
        }

        return RedirectToSelf();
    }
    #endregion
}
