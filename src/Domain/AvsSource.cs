namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    /// <summary>
    /// Where the payment provider delivered the avs and cvv2 codes from
    /// </summary>
    public enum AvsSource
    {
        None = 0,
        Checkout,
        CustomValues,
        TransactionResult,
        OrderNote
    }
}
