namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    /// <summary>
    /// Result of a single bulk processing step
    /// </summary>
    public enum BulkResult
    {
        Success = 1,
        Skipped,
        Blocked,
        Declined,
        Error
    }
}
