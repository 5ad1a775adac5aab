// Stand-in for nopCommerce (written from the plug-in's calls): order processing (capture, void, ship, deliver).
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Payments;
using Nop.Services.Shipping;

namespace Nop.Services.Orders;

/// <summary>
/// Capture and void go through the order's payment method; ship, ready-for-pickup and deliver date
/// the shipment and recompute the order's shipping status. Customers get no e-mail in the stand-in.
/// </summary>
public partial class OrderProcessingService : IOrderProcessingService
{
    #region Fields

    private readonly IOrderService _orderService;
    private readonly IPaymentService _paymentService;
    private readonly IRepository<Shipment> _shipmentRepository;
    private readonly IRepository<ShipmentItem> _shipmentItemRepository;
    private readonly IShipmentService _shipmentService;

    #endregion

    #region Ctor

    public OrderProcessingService(IOrderService orderService,
        IPaymentService paymentService,
        IRepository<Shipment> shipmentRepository,
        IRepository<ShipmentItem> shipmentItemRepository,
        IShipmentService shipmentService)
    {
        _orderService = orderService;
        _paymentService = paymentService;
        _shipmentRepository = shipmentRepository;
        _shipmentItemRepository = shipmentItemRepository;
        _shipmentService = shipmentService;
    }

    #endregion

    #region Utilities

    private async Task AddOrderNoteAsync(int orderId, string note)
    {
        await _orderService.InsertOrderNoteAsync(new OrderNote { OrderId = orderId, Note = note, DisplayToCustomer = false, CreatedOnUtc = DateTime.UtcNow });
    }

    /// <summary>
    /// Delivered when every shippable item is in delivered shipments, Shipped when every one is in
    /// shipped (or delivered) shipments, PartiallyShipped when some are, else NotYetShipped.
    /// </summary>
    private async Task UpdateShippingStatusAsync(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null || order.ShippingStatus == ShippingStatus.ShippingNotRequired)
            return;

        var orderItems = await _orderService.GetOrderItemsAsync(order.Id, isShipEnabled: true);
        var shipmentItems = await (from shipmentItem in _shipmentItemRepository.Table
                                   join shipment in _shipmentRepository.Table on shipmentItem.ShipmentId equals shipment.Id
                                   where shipment.OrderId == order.Id
                                   select new { shipmentItem.OrderItemId, shipmentItem.Quantity, Shipped = shipment.ShippedDateUtc.HasValue, Delivered = shipment.DeliveryDateUtc.HasValue })
                                  .ToListAsync();

        bool AllIn(Func<bool, bool, bool> counted) => orderItems.All(orderItem =>
            shipmentItems.Where(item => item.OrderItemId == orderItem.Id && counted(item.Shipped, item.Delivered)).Sum(item => item.Quantity) >= orderItem.Quantity);

        order.ShippingStatus = AllIn((_, delivered) => delivered) ? ShippingStatus.Delivered
            : AllIn((shipped, delivered) => shipped || delivered) ? ShippingStatus.Shipped
            : shipmentItems.Any(item => item.Shipped || item.Delivered) ? ShippingStatus.PartiallyShipped
            : ShippingStatus.NotYetShipped;

        await _orderService.UpdateOrderAsync(order);
    }

    #endregion

    #region Methods

    public virtual async Task<bool> CanCaptureAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        return order.OrderStatus != OrderStatus.Cancelled && order.PaymentStatus == PaymentStatus.Authorized
            && await _paymentService.SupportCaptureAsync(order.PaymentMethodSystemName);
    }

    public virtual async Task<IList<string>> CaptureAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (!await CanCaptureAsync(order))
            throw new InvalidOperationException("Cannot do capture for order.");

        CapturePaymentResult result;
        try
        {
            result = await _paymentService.CaptureAsync(new CapturePaymentRequest { Order = order });
        }
        catch (Exception exception)
        {
            result = new CapturePaymentResult();
            result.Errors.Add(exception.Message);
        }

        if (!result.Success)
        {
            await AddOrderNoteAsync(order.Id, $"Unable to capture order. {string.Join(". ", result.Errors)}");
            return result.Errors;
        }

        order.CaptureTransactionId = result.CaptureTransactionId;
        order.CaptureTransactionResult = result.CaptureTransactionResult;
        order.PaymentStatus = result.NewPaymentStatus;
        // Here only Pending moves to Processing. After a capture, nopCommerce rechecks the whole
        // order status, which can set Complete on a paid and delivered order, and publishes an
        // order-paid event; neither happens in this stub.
        if (order.PaymentStatus == PaymentStatus.Paid)
        {
            order.PaidDateUtc = DateTime.UtcNow;
            if (order.OrderStatus == OrderStatus.Pending)
                order.OrderStatus = OrderStatus.Processing;
        }

        await _orderService.UpdateOrderAsync(order);
        await AddOrderNoteAsync(order.Id, "Order has been captured");

        return result.Errors;
    }

    public virtual async Task<bool> CanVoidAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        return order.OrderTotal != decimal.Zero && order.PaymentStatus == PaymentStatus.Authorized
            && await _paymentService.SupportVoidAsync(order.PaymentMethodSystemName);
    }

    public virtual async Task<IList<string>> VoidAsync(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (!await CanVoidAsync(order))
            throw new InvalidOperationException("Cannot do void for order.");

        VoidPaymentResult result;
        try
        {
            result = await _paymentService.VoidAsync(new VoidPaymentRequest { Order = order });
        }
        catch (Exception exception)
        {
            result = new VoidPaymentResult();
            result.Errors.Add(exception.Message);
        }

        if (!result.Success)
        {
            await AddOrderNoteAsync(order.Id, $"Unable to void payment transaction. {string.Join(". ", result.Errors)}");
            return result.Errors;
        }

        order.PaymentStatus = result.NewPaymentStatus;
        await _orderService.UpdateOrderAsync(order);
        await AddOrderNoteAsync(order.Id, "Order has been voided");

        return result.Errors;
    }

    public virtual async Task ShipAsync(Shipment shipment, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(shipment);

        if (shipment.ShippedDateUtc.HasValue)
            throw new InvalidOperationException("This shipment is already shipped.");

        shipment.ShippedDateUtc = DateTime.UtcNow;
        await _shipmentService.UpdateShipmentAsync(shipment);
        await UpdateShippingStatusAsync(shipment.OrderId);
        await AddOrderNoteAsync(shipment.OrderId, $"Shipment #{shipment.Id} has been sent");
    }

    public virtual async Task ReadyForPickupAsync(Shipment shipment, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(shipment);

        if (shipment.ReadyForPickupDateUtc.HasValue)
            throw new InvalidOperationException("This shipment is already ready for pickup.");

        shipment.ReadyForPickupDateUtc = DateTime.UtcNow;
        await _shipmentService.UpdateShipmentAsync(shipment);
        await UpdateShippingStatusAsync(shipment.OrderId);
        await AddOrderNoteAsync(shipment.OrderId, $"Shipment #{shipment.Id} is ready for pickup");
    }

    public virtual async Task DeliverAsync(Shipment shipment, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(shipment);

        if (!shipment.ShippedDateUtc.HasValue && !shipment.ReadyForPickupDateUtc.HasValue)
            throw new InvalidOperationException("This shipment is not shipped yet.");

        if (shipment.DeliveryDateUtc.HasValue)
            throw new InvalidOperationException("This shipment is already delivered.");

        shipment.DeliveryDateUtc = DateTime.UtcNow;
        await _shipmentService.UpdateShipmentAsync(shipment);
        // Only the shipping status is recomputed here, whereas nopCommerce also rechecks the order
        // status, so a paid order can become Complete on delivery.
        await UpdateShippingStatusAsync(shipment.OrderId);
        await AddOrderNoteAsync(shipment.OrderId, $"Shipment #{shipment.Id} has been delivered");
    }

    #endregion
}
