namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    /// <summary>
    /// Order actions of the single order processing endpoints
    /// </summary>
    public enum BulkAction
    {
        /// <summary>
        /// Approve the order
        /// </summary>
        Approve = 1,

        /// <summary>
        /// Capture the order payment
        /// </summary>
        Capture = 2,

        /// <summary>
        /// Unapprove the order
        /// </summary>
        Unapprove = 4,

        /// <summary>
        /// Void the order payment
        /// </summary>
        Void = 8,
        
        Ship = 9,

        ChangeOrderStatus = 10,
    }
}
