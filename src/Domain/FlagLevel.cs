namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    /// <summary>
    /// payment flag of the operator dialog: the payment verdict suggestion or an override
    /// </summary>
    public enum FlagLevel
    {
        Clear = 0,
        Review = 1,
        Hold = 2
    }
}
