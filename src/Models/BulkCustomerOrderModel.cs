using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

/// <summary>
/// Search model for finding customer orders in bulk processing.
/// </summary>
public record BulkCustomerOrderSearchModel : BaseSearchModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the customer's ID.
    /// </summary>
    public int CustomerId { get; set; }

    /// <summary>
    /// Gets or sets transaction's customer Name.
    /// </summary>
    public string CustomerName { get; set; }

    /// <summary>
    /// Gets or sets transaction's customer's email.
    /// </summary>
    public string CustomerEmail { get; set; }

    /// <summary>
    /// Gets or sets transactions is guest transaction.
    /// </summary>
    public bool IsGuest { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the customer was found.
    /// </summary>
    public bool CustomerFound { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether orders from multiple stores are selected.
    /// </summary>
    public bool MultipleStores { get; set; }

    #endregion
}

/// <summary>
/// Model representing an order available for bulk processing.
/// </summary>
public record BulkCustomerOrderModel : BaseNopEntityModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the user-defined order number.
    /// </summary>
    public string CustomOrderNumber { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the current order status.
    /// </summary>
    public int OrderStatusId { get; set; }

    /// <summary>
    /// Gets or sets the current order status name.
    /// </summary>
    public string OrderStatus { get; set; }

    /// <summary>
    /// Gets or sets the payment status name.
    /// </summary>
    public string PaymentStatus { get; set; }

    /// <summary>
    /// Gets or sets the shipping status name.
    /// </summary>
    public string ShippingStatus { get; set; }

    /// <summary>
    /// Gets or sets the name of the payment method used for the order.
    /// </summary>
    public string PaymentMethod { get; set; }

    /// <summary>
    /// Gets or sets the name of the store where the order was placed.
    /// </summary>
    public string StoreName { get; set; }

    /// <summary>
    /// Gets or sets the date and time the order was created.
    /// </summary>
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the total order amount.
    /// </summary>
    public string OrderTotal { get; set; }

    #endregion
}

/// <summary>
/// Paged list model containing orders available for bulk processing.
/// </summary>
public record BulkCustomerOrderListModel : BasePagedListModel<BulkCustomerOrderModel>;
