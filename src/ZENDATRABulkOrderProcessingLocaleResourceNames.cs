/*
 * Gathers the resource keys of the configuration page's status messages (city database download
 * results, saved settings, restored resources) as constants, so each key is spelled in one place.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    /// <summary>
    /// Locale resource names of the configuration page (used with the "Admin." prefix)
    /// </summary>
    public static class ZENDATRABulkOrderProcessingLocaleResourceNames
    {
        /// <summary>
        /// Misc adds no prefix of its own; each value is the complete key as written.
        /// </summary>
        public static class Misc
        {
            public const string CityDatabaseNotFound = "MelveVo.Plugin.Misc.BulkOrderProcessing.CityDatabase.NotFound";
            public const string ErrorInDownloadReason = "MelveVo.Plugin.Misc.BulkOrderProcessing.CityDatabase.DownloadFailedReason";
            public const string ConfigurationUpdated = "MelveVo.Plugin.Misc.BulkOrderProcessing.Configuration.Updated";
            public const string ResourcesRestored = "MelveVo.Plugin.Misc.BulkOrderProcessing.Resources.Restored";
            public const string CityDatabaseDownloaded = "MelveVo.Plugin.Misc.BulkOrderProcessing.CityDatabase.Downloaded";
            public const string ErrorInDownloadFile = "MelveVo.Plugin.Misc.BulkOrderProcessing.CityDatabase.DownloadFailed";
        }
    }
}
