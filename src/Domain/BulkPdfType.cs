namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    /// <summary>
    /// Type of a bulk processing pdf print request
    /// </summary>
    public enum BulkPdfType
    {
        /// <summary>
        /// Order invoices
        /// </summary>
        Invoice = 1,

        /// <summary>
        /// Order packing slips
        /// </summary>
        PackingSlip = 2,

        /// <summary>
        /// Order information sheet
        /// </summary>
        OrderInfo = 3
    }
}
