using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

/// <summary>
/// Implements <see cref="IFulfillmentCheckService"/> against the nopCommerce catalog, order and
/// shipment repositories.
/// </summary>
/// <remarks>
/// All statuses and quantities are computed fresh on every call, from persisted order lines.
/// Shipped quantity comes from the Shipment/ShipmentItem repository — nopCommerce does not persist
/// it on OrderItem. Available stock respects each product's backorder mode and pre-order attributes.
/// </remarks>
public class FulfillmentCheckService : IFulfillmentCheckService
{      
    #region Fields

    private const int OrderItemChunkSize = 1000;
    private readonly ILocalizationService _localizationService;
    private readonly IProductAttributeParser _productAttributeParser;
    private readonly IProductService _productService;
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<Shipment> _shipmentRepository;
    private readonly IRepository<ShipmentItem> _shipmentItemRepository;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="FulfillmentCheckService"/> class.
    /// </summary>
    public FulfillmentCheckService(
        ILocalizationService localizationService,
        IProductAttributeParser productAttributeParser,
        IProductService productService,
        IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository,
        IRepository<Shipment> shipmentRepository,
        IRepository<ShipmentItem> shipmentItemRepository)
    {
        _localizationService = localizationService;
        _productAttributeParser = productAttributeParser;
        _productService = productService;
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _shipmentRepository = shipmentRepository;
        _shipmentItemRepository = shipmentItemRepository;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Sums the quantity already shipped for each of the specified order items.
    /// </summary>
    /// <param name="orderItemIds">The order item identifiers.</param>
    /// <returns>A task that contains a dictionary of order item identifier to quantity shipped.</returns>
    private async Task<Dictionary<int, int>> GetShippedQuantitiesAsync(IList<int> orderItemIds)
    {
        var shipped = new Dictionary<int, int>();

        foreach (var ids in orderItemIds.Distinct().Chunk(OrderItemChunkSize))
        {
            var rows = await (from shipmentItem in _shipmentItemRepository.Table
                    join shipment in _shipmentRepository.Table on shipmentItem.ShipmentId equals shipment.Id
                    where ids.Contains(shipmentItem.OrderItemId) && shipment.ShippedDateUtc != null
                    group shipmentItem by shipmentItem.OrderItemId into grouped
                    select new
                    {
                        OrderItemId = grouped.Key,
                        Quantity = grouped.Sum(shipmentItem => shipmentItem.Quantity)
                    })
                .ToListAsync();

            foreach (var row in rows)
                shipped[row.OrderItemId] = row.Quantity;
        }

        return shipped;
    }

    /// <summary>
    /// Gets the pending items of a product: items of orders that are neither deleted nor cancelled
    /// and are not yet shipped or only partially shipped, with their quantity still to ship.
    /// </summary>
    /// <param name="productId">The product identifier.</param>
    /// <returns>
    /// A task that contains each pending item with its unshipped quantity, most recently created
    /// order first.
    /// </returns>
    private async Task<IList<(CombinationHistoryItem Item, int Quantity)>> GetCombinationHistoryAsync(int productId)
    {
        const int cancelledId = (int)OrderStatus.Cancelled;
        const int notYetShippedId = (int)ShippingStatus.NotYetShipped;
        const int partiallyShippedId = (int)ShippingStatus.PartiallyShipped;

        var history = await (
            from orderItem in _orderItemRepository.Table
            join order in _orderRepository.Table on orderItem.OrderId equals order.Id
            where orderItem.ProductId == productId
                  && !order.Deleted
                  && order.OrderStatusId != cancelledId
                  && (order.ShippingStatusId == notYetShippedId || order.ShippingStatusId == partiallyShippedId)
            select new CombinationHistoryItem
            {
                OrderItemId = orderItem.Id,
                OrderId = orderItem.OrderId,
                Quantity = orderItem.Quantity,
                AttributesXml = orderItem.AttributesXml,
                OrderCreatedOnUtc = order.CreatedOnUtc
            }).ToListAsync();

        if (history.Count == 0)
            return new List<(CombinationHistoryItem, int)>();

        var alreadyShipped = await GetShippedQuantitiesAsync(history.Select(item => item.OrderItemId).ToList());

        // Highest-priority entries first: the most recently created orders, then the higher
        // order and order item identifiers.
        return history
            .Select(item => (Item: item, Quantity: Math.Max(0, item.Quantity - alreadyShipped.GetValueOrDefault(item.OrderItemId))))
            .Where(item => item.Quantity > 0)
            .OrderByDescending(item => item.Item.OrderCreatedOnUtc)
            .ThenByDescending(item => item.Item.OrderId)
            .ThenByDescending(item => item.Item.OrderItemId)
            .ToList();
    }

    /// <summary>
    /// Records the quantity of a fulfillment line that the stock pool cannot cover.
    /// </summary>
    /// <param name="line">The fulfillment line.</param>
    /// <param name="quantity">The short quantity attributed to this line.</param>
    /// <param name="canBackorder">
    /// Indicates whether the shortage can be backordered, i.e. the product is not on
    /// <see cref="BackorderMode.NoBackorders"/> or its combination allows out-of-stock orders.
    /// </param>
    /// <remarks>
    /// The quantity is capped at the quantity to ship. A smaller shortage than the one already
    /// recorded, or any shortage on a pre-order line, is ignored.
    /// </remarks>
    private static void RecordShortage(FulfillmentLine line, int quantity, bool canBackorder)
    {
        quantity = Math.Min(quantity, line.ToShip);
        if (quantity <= 0 || quantity <= line.Short || line.Reason == StockShortReason.Preorder)
            return;

        line.Short = quantity;
        line.Reason = canBackorder
            ? StockShortReason.Backorder
            : quantity == line.ToShip ? StockShortReason.OutOfStock : StockShortReason.InsufficientQuantity;
    }

    /// <summary>
    /// Determines whether the product is available for pre-order and its availability has not
    /// started yet.
    /// </summary>
    /// <param name="product">The product.</param>
    /// <param name="utcNow">The current date and time in UTC.</param>
    private static bool IsAwaitingPreorderAvailability(Product product, DateTime utcNow)
    {
        if (!product.AvailableForPreOrder)
            return false;

        return !product.PreOrderAvailabilityStartDateTimeUtc.HasValue
               || product.PreOrderAvailabilityStartDateTimeUtc.Value > utcNow;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Analyzes the specified orders and returns their fulfillments, one for each of them.
    /// Quantities to ship are the unshipped remainder, and stock is compared against available
    /// inventory, pre-order status and backorder settings.
    /// </summary>
    /// <param name="orders">The orders to analyze.</param>
    /// <param name="detailed">
    /// A value indicating whether SKUs and localized names shall be resolved for every order line,
    /// not only short ones.
    /// </param>
    /// <returns>
    /// A task that contains a dictionary of order identifier to fulfillment result.
    /// </returns>
    /// <remarks>
    /// When a stock pool is overdrawn, its deficit is attributed to the product's pending order
    /// items, most recent order first, so the newest orders are the ones reported short.
    /// Bundled sub-item demands take the deficit in proportion to their quantity per bundle.
    /// </remarks>
    public virtual async Task<IDictionary<int, FulfillmentResult>> CheckAsync(IList<Order> orders, bool detailed = false)
    {
        var results = new Dictionary<int, FulfillmentResult>();
        if (orders is not null && orders.Any())
        {
            foreach (var order in orders)
                results[order.Id] = new FulfillmentResult { OrderId = order.Id };

            var orderItems = new List<OrderItem>();
            foreach (var ids in results.Keys.Chunk(OrderItemChunkSize))
                orderItems.AddRange(
                        await _orderItemRepository.Table
                            .Where(item => ids.Contains(item.OrderId))
                            .OrderBy(item => item.Id)
                            .ToListAsync()
                    );

            var products = await _productService.GetProductsByIdsAsync(orderItems.Select(item => item.ProductId).Distinct().ToArray());
            var productsById = products.ToDictionary(product => product.Id);

            async Task<Product> GetSubProductAsync(int productId)
            {
                if (productsById.TryGetValue(productId, out var cachedProduct))
                    return cachedProduct;

                cachedProduct = await _productService.GetProductByIdAsync(productId);
                productsById[productId] = cachedProduct;
                return cachedProduct;
            }

            // Quantities already shipped for every order line being checked.
            var shippedByOrderItemId = await GetShippedQuantitiesAsync(orderItems.Select(item => item.Id).ToList());

            var utcNow = DateTime.UtcNow;

            // Available stock by pool key, read once per product or combination.
            var available = new Dictionary<string, int>();

            // Every demand holding stock — each line plus each bundled sub-item — together
            // with its pool key.
            var demands = new List<StockDemand>();

            // Order items of the orders being checked, keyed by their fulfillment line, so the
            // reporting pass can format SKUs from their attributes.
            var orderItemsByLine = new Dictionary<FulfillmentLine, OrderItem>();

            // One fulfillment line per order item, with a demand for its own stock plus one
            // per bundled sub-item.
            foreach (var orderItem in orderItems)
            {
                productsById.TryGetValue(orderItem.ProductId, out var product);

                var line = new FulfillmentLine
                {
                    OrderItemId = orderItem.Id,
                    ProductId = orderItem.ProductId,
                    Name = product?.Name,
                    Ordered = orderItem.Quantity,
                    Shipped = shippedByOrderItemId.GetValueOrDefault(orderItem.Id)
                };
                results[orderItem.OrderId].Lines.Add(line);
                orderItemsByLine[line] = orderItem;

                if (product is null || !product.IsShipEnabled)
                    continue;

                line.IsShippable = true;
                line.ToShip = Math.Max(0, orderItem.Quantity - line.Shipped);

                if (line.ToShip <= 0 && !detailed)
                    continue;

                switch (product.ManageInventoryMethod)
                {
                    case ManageInventoryMethod.ManageStock:
                        var totalStockQuantityKey = $"total-{product.Id}";
                        if (!available.TryGetValue(totalStockQuantityKey, out var totalStockQuantity))
                        {
                            totalStockQuantity = await _productService.GetTotalStockQuantityAsync(product);
                            available[totalStockQuantityKey] = totalStockQuantity;
                        }

                        line.Available = totalStockQuantity;

                        demands.Add(new StockDemand
                        {
                            Line = line,
                            AvailabilityKey = totalStockQuantityKey,
                            Product = product,
                            LineQuantity = line.ToShip,
                            CanBackorder = product.BackorderMode != BackorderMode.NoBackorders
                        });

                        break;
                    case ManageInventoryMethod.ManageStockByAttributes:
                        var combination = await _productAttributeParser.FindProductAttributeCombinationAsync(product, orderItem.AttributesXml);
                        if (combination is not null)
                        {
                            var combinationKey = $"combination-{combination.Id}";
                            available[combinationKey] = combination.StockQuantity;
                            line.Available = combination.StockQuantity;

                            demands.Add(new StockDemand
                            {
                                Line = line,
                                AvailabilityKey = combinationKey,
                                Product = product,
                                SourceId = combination.Id,
                                LineQuantity = line.ToShip,
                                CanBackorder = product.BackorderMode != BackorderMode.NoBackorders || combination.AllowOutOfStockOrders
                            });
                        }

                        break;
                }

                var attributeValues = await _productAttributeParser.ParseProductAttributeValuesAsync(orderItem.AttributesXml);
                foreach (var value in attributeValues.Where(value => value.AttributeValueType == AttributeValueType.AssociatedToProduct))
                {
                    var subProduct = await GetSubProductAsync(value.AssociatedProductId);
                    if (subProduct is null || subProduct.ManageInventoryMethod != ManageInventoryMethod.ManageStock)
                        continue;

                    var subKey = $"total-{subProduct.Id}";
                    if (!available.TryGetValue(subKey, out var subTotal))
                    {
                        subTotal = await _productService.GetTotalStockQuantityAsync(subProduct);
                        available[subKey] = subTotal;
                    }

                    line.Available ??= subTotal;

                    demands.Add(new StockDemand
                    {
                        Line = line,
                        AvailabilityKey = subKey,
                        Product = subProduct,
                        IsBundledItem = true,
                        LineQuantity = line.ToShip * Math.Max(1, value.Quantity),
                        QuantityScale = Math.Max(1, value.Quantity),
                        CanBackorder = subProduct.BackorderMode != BackorderMode.NoBackorders
                    });
                }

                // Pre-order items cannot ship before their availability starts.
                if (line.ToShip > 0 && IsAwaitingPreorderAvailability(product, utcNow))
                {
                    line.Short = line.ToShip;
                    line.Reason = StockShortReason.Preorder;
                }
            }

            // Demands sharing an availability key consume the same pool. Where the pool is
            // overdrawn, its deficit is attributed to the most recent pending orders first.
            foreach (var group in demands.Where(demand => demand.LineQuantity > 0).GroupBy(demand => demand.AvailabilityKey))
            {
                if (available[group.Key] >= 0)
                    continue;

                var deficit = -available[group.Key];
                var directDemands = group.Where(demand => !demand.IsBundledItem).ToList();

                if (directDemands.Any())
                {
                    var witness = directDemands.First();

                    var history = await GetCombinationHistoryAsync(witness.Product.Id);

                    // For a combination pool, only pending items of the same combination count.
                    if (witness.SourceId > 0)
                    {
                        var qualifyingHistory = new List<(CombinationHistoryItem Item, int Quantity)>();
                        foreach (var entry in history)
                        {
                            var entryCombination = await _productAttributeParser.FindProductAttributeCombinationAsync(
                                witness.Product, entry.Item.AttributesXml);
                            if (entryCombination?.Id == witness.SourceId)
                                qualifyingHistory.Add(entry);
                        }

                        history = qualifyingHistory;
                    }

                    var used = new Dictionary<int, int>();
                    var remaining = deficit;
                    foreach (var entry in history)
                    {
                        if (remaining <= 0)
                            break;

                        var consumed = Math.Min(entry.Quantity, remaining);
                        used[entry.Item.OrderItemId] = used.GetValueOrDefault(entry.Item.OrderItemId) + consumed;
                        remaining -= consumed;
                    }

                    foreach (var demand in directDemands)
                        RecordShortage(demand.Line, used.GetValueOrDefault(demand.Line.OrderItemId), demand.CanBackorder);
                }

                var bundledDeficit = deficit;
                foreach (var demand in group.Where(demand => demand.IsBundledItem).OrderByDescending(demand => demand.Line.OrderItemId))
                {
                    var charged = Math.Min(demand.LineQuantity, bundledDeficit);
                    bundledDeficit -= charged;
                    RecordShortage(
                        demand.Line,
                        (int)Math.Ceiling((double)charged / demand.QuantityScale),
                        demand.CanBackorder);
                }
            }

            // Generate the short-fall text (SKUs used as names if present).
            foreach (var result in results.Values)
            {
                foreach (var line in result.Lines.Where(line => detailed || line.Short > 0))
                {
                    var orderItem = orderItemsByLine[line];
                    if (!productsById.TryGetValue(line.ProductId, out var product) || product is null)
                        continue;

                    line.Sku = await _productService.FormatSkuAsync(product, orderItem.AttributesXml);
                    line.Name = await _localizationService.GetLocalizedAsync(product, x => x.Name);
                }

                var shortLines = result.Lines.Where(line => line.Short > 0).ToList();
                if (!shortLines.Any())
                    continue;

                var parts = new List<string>();
                foreach (var line in shortLines)
                    parts.Add(await ToShortageLabelAsync(line));

                result.ShortageText = CommonHelper.EnsureMaximumLength(
                    string.Join(", ", parts),
                    BulkOrderProcessingDefaults.MaxShortageTextLength,
                    "…");
            }
        }

        return results;
    }

    /// <summary>
    /// Formats one short line: its SKU (or the product name if no SKU is configured), followed for
    /// a pre-order by the pre-order note, otherwise by the short count and, for out-of-stock and
    /// backorder shortages, the reason in parentheses.
    /// </summary>
    private async Task<string> ToShortageLabelAsync(FulfillmentLine line)
    {
        var label = string.IsNullOrWhiteSpace(line.Sku) ? line.Name : line.Sku;

        if (line.Reason == StockShortReason.Preorder)
        {
            return label
                   + " "
                   + await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.Locales.ShortagePreorder);
        }

        var detail = string.Format(await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.Locales.ShortageLine), label, line.Short);

        return line.Reason switch
        {
            StockShortReason.OutOfStock => detail
                                           + " ("
                                           + await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.Locales.ShortageOutOfStock) + ")",
            StockShortReason.Backorder => detail
                                          + " ("
                                          + await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.Locales.ShortageBackorder) + ")",
            _ => detail
        };
    }

    #endregion

    #region Nested type

    /// <summary>
    /// A pending order item of a product, with the fields needed to rank and size it.
    /// </summary>
    private class CombinationHistoryItem
    {
        public int OrderItemId { get; set; }

        public int OrderId { get; set; }

        public int Quantity { get; set; }

        public string AttributesXml { get; set; }

        public DateTime OrderCreatedOnUtc { get; set; }
    }

    /// <summary>
    /// A demand on a stock pool during availability planning. Demands sharing the pool key
    /// consume the same stock.
    /// </summary>
    private class StockDemand
    {
        public FulfillmentLine Line { get; set; }

        public string AvailabilityKey { get; set; }

        public Product Product { get; set; }

        public int SourceId { get; set; }

        public bool IsBundledItem { get; set; }

        public int LineQuantity { get; set; }

        public int QuantityScale { get; set; }

        public bool CanBackorder { get; set; }
    }
    #endregion
}
