/*
 * Reasons an order item falls short of stock, with None as the zero default.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain
{
    public enum StockShortReason
    {
        None = 0,
        OutOfStock,
        InsufficientQuantity,
        Backorder,
        Preorder
    }
}
