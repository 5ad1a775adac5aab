namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    /// <summary>
    /// reason why a filtered order is visible for review
    /// </summary>
    public enum ReviewReason
    {
        AvsHold = 1,
        CannotShipInFull,
        Preorder,
        CaptureFailed,
        ZipMismatch,
        IpCountryMismatch = 8,
        NoShippingRequired,

        IpStateMismatch
    }
}
