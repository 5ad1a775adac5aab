// Stand-in for nopCommerce (written from the plug-in's calls): invoice and packing slip PDFs made with iTextSharp.
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common.Pdf;
using Nop.Services.Localization;
using Nop.Services.Orders;

namespace Nop.Services.Common;

/// <summary>
/// A plain PDF per order (invoice: number, date, addresses, items with prices, total) or per
/// shipment (packing slip: number, shipment, shipping address, shipped items); a shipment without
/// items writes nothing.
/// </summary>
public partial class PdfService : IPdfService
{
    #region Fields

    private readonly IAddressService _addressService;
    private readonly ILanguageService _languageService;
    private readonly ILocalizationService _localizationService;
    private readonly IOrderService _orderService;
    private readonly IPriceFormatter _priceFormatter;
    private readonly IProductService _productService;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<ShipmentItem> _shipmentItemRepository;
    private readonly IWorkContext _workContext;
    private readonly PdfSettings _pdfSettings;

    #endregion

    #region Ctor

    public PdfService(IAddressService addressService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        IOrderService orderService,
        IPriceFormatter priceFormatter,
        IProductService productService,
        IRepository<OrderItem> orderItemRepository,
        IRepository<ShipmentItem> shipmentItemRepository,
        IWorkContext workContext,
        PdfSettings pdfSettings)
    {
        _addressService = addressService;
        _languageService = languageService;
        _localizationService = localizationService;
        _orderService = orderService;
        _priceFormatter = priceFormatter;
        _productService = productService;
        _orderItemRepository = orderItemRepository;
        _shipmentItemRepository = shipmentItemRepository;
        _workContext = workContext;
        _pdfSettings = pdfSettings;
    }

    #endregion

    #region Utilities

    private async Task<Language> GetLanguageAsync(Language language, Order order)
    {
        language ??= await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId);

        return language?.Published == true ? language : await _workContext.GetWorkingLanguageAsync();
    }

    /// <summary>
    /// Writes one document: the heading lines, the address blocks, then a table with a header row
    /// </summary>
    private static void Write(Stream stream, bool letter, Font font, int runDirection, IEnumerable<string> heading,
        IEnumerable<(string Title, IList<string> Lines)> addresses, IList<string> columns, IEnumerable<string[]> rows, string footer)
    {
        var bold = new Font(font.BaseFont, font.Size, Font.BOLD);
        var document = new Document(letter ? PageSize.Letter : PageSize.A4, 36, 36, 36, 36);
        var writer = PdfWriter.GetInstance(document, stream);
        writer.CloseStream = false;
        document.Open();

        var head = PdfDocumentHelper.BuildPdfGrid(1, runDirection);
        foreach (var line in heading)
            head.AddCell(new Phrase(line, head.Rows.Count == 0 ? new Font(font.BaseFont, font.Size + 6, Font.BOLD) : font));
        head.SpacingAfter = 12;
        document.Add(head);

        var addressList = addresses.ToList();
        if (addressList.Any())
        {
            var addressTable = PdfDocumentHelper.BuildPdfGrid(addressList.Count, runDirection);
            foreach (var (title, lines) in addressList)
                addressTable.AddCell(new Phrase(string.Join("\n", new[] { title }.Concat(lines.Where(line => !string.IsNullOrWhiteSpace(line)))), font));
            addressTable.SpacingAfter = 12;
            document.Add(addressTable);
        }

        var table = new PdfPTable(columns.Count) { WidthPercentage = 100, RunDirection = runDirection, HeaderRows = 1 };
        foreach (var column in columns)
            table.AddCell(new PdfPCell(new Phrase(column, bold)) { BackgroundColor = BaseColor.LightGray });
        foreach (var cell in rows.SelectMany(row => row))
            table.AddCell(new Phrase(cell ?? string.Empty, font));
        document.Add(table);

        if (!string.IsNullOrEmpty(footer))
            document.Add(new Paragraph(footer, bold) { Alignment = Element.ALIGN_RIGHT, SpacingBefore = 8 });

        document.Close();
    }

    private async Task<IList<string>> GetAddressLinesAsync(int? addressId, int languageId)
    {
        var address = await _addressService.GetAddressByIdAsync(addressId ?? 0);
        if (address == null)
            return new List<string>();

        return new List<string>
        {
            address.Company,
            $"{address.FirstName} {address.LastName}".Trim(),
            (await _addressService.FormatAddressAsync(address, languageId)).Address,
            address.PhoneNumber
        };
    }

    /// <summary>
    /// The localized name and the SKU of the item's product
    /// </summary>
    private async Task<(string Name, string Sku)> GetProductAsync(OrderItem orderItem, int languageId)
    {
        var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
        if (product == null)
            return (string.Empty, string.Empty);

        return (await _localizationService.GetLocalizedAsync(product, x => x.Name, languageId), await _productService.FormatSkuAsync(product, orderItem.AttributesXml));
    }

    private Font GetFont(Language language)
    {
        var fontName = language?.Rtl == true
            ? (string.IsNullOrEmpty(_pdfSettings.RtlFontName) ? NopCommonDefaults.PdfRtlFontName : _pdfSettings.RtlFontName)
            : (string.IsNullOrEmpty(_pdfSettings.LtrFontName) ? NopCommonDefaults.PdfLtrFontName : _pdfSettings.LtrFontName);

        return PdfDocumentHelper.GetFont(fontName, _pdfSettings.BaseFontSize > 0 ? _pdfSettings.BaseFontSize : 10);
    }

    #endregion

    #region Methods

    public virtual async Task PrintOrderToPdfAsync(Stream stream, Order order, Language language = null)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(order);

        language = await GetLanguageAsync(language, order);
        var languageId = language?.Id ?? 0;
        Task<string> T(string key) => _localizationService.GetResourceAsync(key, languageId);

        // Prices are formatted as stored, in the primary store currency; nopCommerce's invoice
        // first converts them with the order's CurrencyRate and shows them in the customer's
        // currency.
        var inclTax = order.CustomerTaxDisplayType == TaxDisplayType.IncludingTax;
        var rows = new List<string[]>();
        foreach (var item in await _orderService.GetOrderItemsAsync(order.Id))
        {
            var (name, sku) = await GetProductAsync(item, languageId);
            rows.Add([
                name + (string.IsNullOrEmpty(item.AttributeDescription) ? string.Empty : "\n" + item.AttributeDescription.Replace("<br />", "\n")),
                sku,
                await _priceFormatter.FormatPriceAsync(inclTax ? item.UnitPriceInclTax : item.UnitPriceExclTax, true, false),
                item.Quantity.ToString(),
                await _priceFormatter.FormatPriceAsync(inclTax ? item.PriceInclTax : item.PriceExclTax, true, false)
            ]);
        }

        var addresses = new List<(string, IList<string>)> { (await T("Order.BillingAddress"), await GetAddressLinesAsync(order.BillingAddressId, languageId)) };
        if (order.ShippingAddressId.HasValue || order.PickupAddressId.HasValue)
        {
            var lines = await GetAddressLinesAsync(order.PickupInStore ? order.PickupAddressId : order.ShippingAddressId, languageId);
            lines.Add($"{await T("Order.ShippingMethod")}: {order.ShippingMethod}");
            addresses.Add((await T("Order.ShippingAddress"), lines));
        }

        // The order date is printed in UTC as yyyy-MM-dd HH:mm, whereas nopCommerce converts it to
        // the customer's time zone and formats it with the language culture. Only the order total
        // is printed, whereas nopCommerce's invoice also lists subtotal, shipping and tax lines.
        Write(stream, _pdfSettings.LetterPageSizeEnabled, GetFont(language), language?.Rtl == true ? PdfWriter.RUN_DIRECTION_RTL : PdfWriter.RUN_DIRECTION_LTR,
            [string.Format(await T("Order.OrderNumber"), order.CustomOrderNumber), $"{await T("Order.OrderDate")} {order.CreatedOnUtc:yyyy-MM-dd HH:mm} UTC"],
            addresses,
            [await T("PDFInvoice.ProductName"), await T("PDFInvoice.SKU"), await T("PDFInvoice.ProductPrice"), await T("PDFInvoice.ProductQuantity"), await T("PDFInvoice.ProductTotal")],
            rows,
            $"{await T("Order.OrderTotal")} {await _priceFormatter.FormatPriceAsync(order.OrderTotal, true, false)}");
    }

    public virtual async Task PrintPackagingSlipToPdfAsync(Stream stream, Shipment shipment, Language language = null)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(shipment);

        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
        var items = await (from shipmentItem in _shipmentItemRepository.Table
                           join orderItem in _orderItemRepository.Table on shipmentItem.OrderItemId equals orderItem.Id
                           where shipmentItem.ShipmentId == shipment.Id
                           orderby shipmentItem.Id
                           select new { orderItem, shipmentItem.Quantity }).ToListAsync();
        if (order == null || !items.Any())
            return;

        language = await GetLanguageAsync(language, order);
        var languageId = language?.Id ?? 0;
        Task<string> T(string key) => _localizationService.GetResourceAsync(key, languageId);

        var rows = new List<string[]>();
        foreach (var item in items)
        {
            var (name, sku) = await GetProductAsync(item.orderItem, languageId);
            rows.Add([name, sku, item.Quantity.ToString()]);
        }

        var lines = await GetAddressLinesAsync(order.PickupInStore ? order.PickupAddressId : order.ShippingAddressId, languageId);
        lines.Add($"{await T("Order.ShippingMethod")}: {order.ShippingMethod}");

        Write(stream, _pdfSettings.LetterPageSizeEnabled, GetFont(language), language?.Rtl == true ? PdfWriter.RUN_DIRECTION_RTL : PdfWriter.RUN_DIRECTION_LTR,
            [string.Format(await T("Order.OrderNumber"), order.CustomOrderNumber), $"{await T("PDFInvoice.Shipments.Shipment")} #{shipment.Id}"],
            [(await T("Order.ShippingAddress"), lines)],
            [await T("PDFInvoice.ProductName"), await T("PDFInvoice.SKU"), await T("PDFInvoice.ProductQuantity")],
            rows,
            null);
    }

    #endregion
}
