namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    /// <summary>
    /// Verdicts of the payment review. Values are ordered so the combination rank can be compared directly.
    /// </summary>
    public enum PaymentVerdict
    {
        Unknown = 0,
        Bad,
        GoodAvs,
        GoodAddresses,
        GoodAvsAndAddresses
    }
}
