/*
 * Builds combined PDFs for a batch of orders: invoices, packing slips and an order-information
 * report. Invoices and packing slips are rendered one order at a time through the nopCommerce PDF
 * service into separate byte arrays, and Merge joins them into one document. Per-order failures
 * are caught, logged and returned as "number: reason" strings next to the merged bytes, so one bad
 * order does not stop the batch. Packing slips also cover quantities not yet placed in any
 * shipment, using an extra slip built here from the order's items and shipping address. The
 * order-information report is generated directly from prepared models and localized labels.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Common.Pdf;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services.Pdf;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Provides methods to print multiple orders into a single combined PDF document
    /// </summary>
    public class BulkPdfService : IBulkPdfService
    {
        #region Fields

        private readonly AddressSettings _addressSettings;
        private readonly CatalogSettings _catalogSettings;
        private readonly ZENDATRALogger _zendatraLogger;
        private readonly IAddressService _addressService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IHtmlFormatter _htmlFormatter;
        private readonly ILanguageService _languageService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        private readonly IOrderService _orderService;
        /// <summary>
        /// Renders the per-order invoices and per-shipment packing slips that Merge later joins.
        /// </summary>
        private readonly IPdfService _pdfService;
        private readonly IProductService _productService;
        /// <summary>
        /// Loads per-store PDF settings for the leftover-items slip and the plugin settings for
        /// debug logging, so those values are read at call time.
        /// </summary>
        private readonly ISettingService _settingService;
        private readonly IShipmentService _shipmentService;
        private readonly IWorkContext _workContext;
        /// <summary>
        /// Decides through GeneratePdfInvoiceInCustomerLanguage whether a single language is forced
        /// on the whole batch.
        /// </summary>
        private readonly OrderSettings _orderSettings;
        /// <summary>
        /// Injected PDF settings, used only by the order-information report; packing slips load
        /// store-specific PDF settings instead.
        /// </summary>
        private readonly PdfSettings _pdfSettings;

        #endregion

        #region Ctor

        public BulkPdfService(AddressSettings addressSettings,
            CatalogSettings catalogSettings,
            ZENDATRALogger zendatraLogger,
            IAddressService addressService,
            IDateTimeHelper dateTimeHelper,
            IHtmlFormatter htmlFormatter,
            ILanguageService languageService,
            ILocalizationService localizationService,
            ILogger logger,
            IOrderService orderService,
            IPdfService pdfService,
            IProductService productService,
            ISettingService settingService,
            IShipmentService shipmentService,
            IWorkContext workContext,
            OrderSettings orderSettings,
            PdfSettings pdfSettings)
        {
            _addressSettings = addressSettings;
            _catalogSettings = catalogSettings;
            _zendatraLogger = zendatraLogger;
            _addressService = addressService;
            _dateTimeHelper = dateTimeHelper;
            _htmlFormatter = htmlFormatter;
            _languageService = languageService;
            _localizationService = localizationService;
            _logger = logger;
            _orderService = orderService;
            _pdfService = pdfService;
            _productService = productService;
            _settingService = settingService;
            _shipmentService = shipmentService;
            _workContext = workContext;
            _orderSettings = orderSettings;
            _pdfSettings = pdfSettings;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Joins PDF byte arrays in list order into one document, e.g. a 3-page, a null and a
        /// 2-page input give a 5-page result.
        /// </summary>
        protected virtual byte[] Merge(IList<byte[]> documents)
        {
            // Null or zero-length entries come from orders that produced no output and are dropped
            // before any reader is created, because PdfReader cannot parse them.
            var usableDocuments = documents
                .Where(bytes => bytes is { Length: > 0 })
                .ToList();
            // With nothing usable, null is returned instead of a PDF with no pages, which iText
            // cannot close.
            if (!usableDocuments.Any())
                return null;

            using var stream = new MemoryStream();
            var document = new Document();
            // PdfSmartCopy shares identical resources such as fonts and images across the copied
            // pages, which keeps a large batch smaller than plain concatenation would.
            var smartCopy = new PdfSmartCopy(document, stream);

            // The document must be open before any page is added to the copy writer.
            document.Open();
            var pageCount = 0;
            foreach (var bytes in usableDocuments)
            {
                var reader = new PdfReader(bytes);
                try
                {
                    // iText page numbers are 1-based, so the loop runs from 1 through
                    // NumberOfPages inclusive.
                    for (var pageNumber = 1; pageNumber <= reader.NumberOfPages; pageNumber++)
                    {
                        smartCopy.AddPage(smartCopy.GetImportedPage(reader, pageNumber));
                        pageCount++;
                    }

                    // Releases the data the writer holds for this reader once all of its pages are
                    // copied, so memory does not keep growing over a long batch.
                    smartCopy.FreeReader(reader);
                }
                finally
                {
                    // Closing in finally releases the reader even when a page copy throws; that
                    // exception then leaves Merge and reaches the caller.
                    reader.Close();
                }
            }

            // Inputs that parsed but held no pages leave pageCount at zero, and this is treated
            // the same as having no documents.
            if (pageCount == 0)
                return null;

            // Closing the document writes the PDF trailer into the stream; ToArray before this
            // point would return an incomplete file.
            document.Close();
            return stream.ToArray();
        }

        /// <summary>
        /// Picks the font for the given language, treating a null language as left-to-right.
        /// </summary>
        private static Font GetFont(Language language, PdfSettings pdfSettings)
        {
            // An RTL language uses the configured RTL font or the nopCommerce default when that
            // setting is empty; any other language does the same with the LTR settings.
            var fontName = language?.Rtl == true
                ? !string.IsNullOrEmpty(pdfSettings.RtlFontName)
                    ? pdfSettings.RtlFontName
                    : NopCommonDefaults.PdfRtlFontName
                : !string.IsNullOrEmpty(pdfSettings.LtrFontName)
                    ? pdfSettings.LtrFontName
                    : NopCommonDefaults.PdfLtrFontName;

            // A zero or negative base size falls back to 10, e.g. BaseFontSize 0 gives a 10-point
            // font.
            var fontSize = pdfSettings.BaseFontSize > 0
                ? pdfSettings.BaseFontSize
                : 10;

            return PdfDocumentHelper.GetFont(fontName, fontSize);
        }

        /// <summary>
        /// Builds the address block for the leftover-items slip; an order that needs no shipping
        /// gets an empty item with no custom values or shipping method.
        /// </summary>
        protected virtual async Task<AddressItem> GetShippingAddressAsync(Language language, Order order)
        {
            //address
            var result = new AddressItem();

            //shipping not required?
            if (order.ShippingStatus == ShippingStatus.ShippingNotRequired)
                return result;

            // Stays null when the order has no address id or the id does not resolve, and then the
            // address fields of the result remain unset.
            Address address;

            //shipping address
            if (!order.PickupInStore)
            {
                // Delivery orders use the shipping address, which supplies company, name, phone
                // and the formatted address line.
                address = order.ShippingAddressId.HasValue
                    ? await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value)
                    : null;

                // The name is trimmed so a missing first or last name leaves no stray space, e.g.
                // "Ann" and "" give "Ann".
                if (address != null)
                {
                    //company
                    if (!string.IsNullOrEmpty(address.Company))
                        result.Company = address.Company;

                    //name
                    result.Name = (address.FirstName + " " + address.LastName).Trim();

                    //phone
                    if (_addressSettings.PhoneEnabled)
                        result.Phone = address.PhoneNumber;

                    //address
                    result.AddressLine = (await _addressService.FormatAddressAsync(address, language.Id, ", ", false)).Item1;
                }
            }
            else
            {
                //pickup in store, use pickup address
                var pickupAddress = order.PickupAddressId.HasValue
                    ? await _addressService.GetAddressByIdAsync(order.PickupAddressId.Value)
                    : null;

                // A pickup order shows only the pickup point's formatted address; company, name
                // and phone stay unset.
                if (pickupAddress != null)
                {
                    // FormatAddressAsync returns a tuple and only its formatted text (Item1) is
                    // kept, with parts joined by ", ".
                    result.AddressLine = (await _addressService.FormatAddressAsync(pickupAddress, language.Id, ", ", false)).Item1;
                }
            }

            //custom values
            var customValues = new CustomValues();
            // Custom values are read from the order XML even when no address was found, so they
            // still appear on the slip.
            customValues.FillByXml(order.CustomValuesXml, true);
            // Shipping-address values are added before shipping-method values, so on the slip each
            // group follows its own section.
            result.CustomValues.AddRange(customValues.Where(value => value.DisplayLocation == CustomValueDisplayLocation.ShippingAddress));

            //shipping method
            result.ShippingMethod = order.ShippingMethod;

            //shipping method custom values
            result.CustomValues.AddRange(customValues.Where(value => value.DisplayLocation == CustomValueDisplayLocation.ShippingMethod));

            return result;
        }

        /// <summary>
        /// Localize resource by key
        /// </summary>
        /// <param name="resourceKey">Resource key</param>
        /// <param name="languageId">Language id</param>
        /// <returns>Resource value</returns>
        private async Task<string> LocalizeAsync(string resourceKey, int languageId)
        {
            // Looks up the resource in the explicitly given language instead of the working
            // language.
            return await _localizationService.GetResourceAsync(resourceKey, languageId, true);
        }

        private async Task<string> LocalizeAsync(string key)
        {
            // Uses the working language, which is also how the order-information labels are
            // obtained.
            return await _localizationService.GetResourceAsync(key);
        }

        /// <summary>
        /// Collects every label the order-information report needs in one object, so the document
        /// itself does no lookups.
        /// </summary>
        protected virtual async Task<BulkOrderInfoTexts> PrepareOrderInfoTextsAsync()
        {
            return new BulkOrderInfoTexts
            {
                Title = await LocalizeAsync("BulkOrderProcessing.Pdf.OrderInformation"),
                Printed = await LocalizeAsync("BulkOrderProcessing.Pdf.Printed"),
                EmptyValue = await LocalizeAsync("BulkOrderProcessing.Pdf.EmptyValue"),
                OrderNumber = await LocalizeAsync("Order.OrderNumber"),
                CreatedOn = await LocalizeAsync("Order.OrderDate"),
                Store = await LocalizeAsync("Order.Store"),
                Customer = await LocalizeAsync("Order.Customer"),
                TotalOrders = await LocalizeAsync("BulkOrderProcessing.Pdf.TotalOrdersPrinted"),
                OrderStatus = await LocalizeAsync("Order.OrderStatus"),
                PaymentStatus = await LocalizeAsync("Order.PaymentStatus"),
                ShippingStatus = await LocalizeAsync("Order.ShippingStatus"),
                OrderTotal = await LocalizeAsync("Order.OrderTotal"),
                Payment = await LocalizeAsync("Order.PaymentMethod"),
                PaymentSource = await LocalizeAsync("Admin.Sales.Order.Payment.Sources"),
                CardNumber = await LocalizeAsync("Payment.CardNumber"),
                CardName = await LocalizeAsync("Payment.CardHolderName"),
                Avs = await LocalizeAsync("Admin.Sales.Order.Payment.AVSResult"),
                Cvv2 = await LocalizeAsync("Admin.Sales.Order.Payment.Cvv2"),
                Transaction = await LocalizeAsync("Admin.Sales.Order.Payment.AuthorizationTransID"),
                LastCaptureError = await LocalizeAsync("Admin.Sales.Order.Payment.LastError"),
                CaptureNotSupported = await LocalizeAsync("BulkOrderProcessing.Pdf.CaptureNotSupported") + " ",
                VoidNotSupported = await LocalizeAsync("Admin.Sales.Order.Payment.VoidResult.NotSupported"),
                Review = await LocalizeAsync("Admin.Sales.Order.Payment.FraudNote"),
                Ip = await LocalizeAsync("Admin.Sales.Order.Customer.BrowserSystemInfo"),
                IpCountryMismatch = await LocalizeAsync("Admin.Sales.Order.Payment.IpAddressCountry.Mismatch"),
                IpStateMismatch = await LocalizeAsync("Admin.Sales.Order.Payment.IpAddressState.Mismatch"),
                IpUnknown = await LocalizeAsync("Admin.Sales.Order.Payment.UnknownCountryOrState"),
                ZipDiffers = await LocalizeAsync("Admin.Sales.Order.Payment.ZipCode.Differs"),
                BillingAddress = await LocalizeAsync("Order.BillingAddress"),
                ShippingAddress = await LocalizeAsync("Order.ShippingAddress"),
                ShippingMethod = await LocalizeAsync("Order.ShippingMethod"),
                Products = await LocalizeAsync("Order.Product(s)"),
                ProductName = await LocalizeAsync("PDFInvoice.ProductName"),
                Sku = await LocalizeAsync("PDFInvoice.SKU"),
                Price = await LocalizeAsync("PDFInvoice.ProductPrice"),
                Quantity = await LocalizeAsync("PDFInvoice.ProductQuantity"),
                Total = await LocalizeAsync("PDFInvoice.ProductTotal"),
                CheckoutAttributes = await LocalizeAsync("PDFInvoice.CheckoutAttributes"),
                Shipments = await LocalizeAsync("PDFInvoice.Shipments.Shipment"),
                NoTrackingNumber = await LocalizeAsync("PDFInvoice.Shipments.NoTrackingNumber")
            };
        }

        /// <summary>
        /// Builds one extra packing slip for the order's ship-enabled items whose quantity is not
        /// yet fully in shipments; returns null when there is no such item.
        /// </summary>
        protected virtual async Task<byte[]> PrintItemsNotInShipmentsAsync(Order order, Language language)
        {
            var unshippedItems = new List<(OrderItem Item, int QuantityCanBeAdded)>();
            var orderItems = await _orderService.GetOrderItemsAsync(order.Id, isShipEnabled: true);

            foreach (var orderItem in orderItems)
            {
                // Only a positive remaining quantity is kept, and that remainder rather than the
                // ordered quantity is what the slip prints.
                var quantityCanBeAdded = await _orderService.GetTotalNumberOfItemsCanBeAddedToShipmentAsync(orderItem);
                if (quantityCanBeAdded > 0)
                    unshippedItems.Add((orderItem, quantityCanBeAdded));
            }

            if (!unshippedItems.Any())
                return null;

            // Settings come from the order's own store, so page size, font and image size follow
            // that store rather than the current one.
            var pdfSettings = await _settingService.LoadSettingAsync<PdfSettings>(order.StoreId);
            // A null language from GetInvoiceLanguageAsync means "use the customer's language"; an
            // unpublished or missing language then falls back to the working language.
            language ??= await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId);
            if (language?.Published != true)
                language = await _workContext.GetWorkingLanguageAsync();

            var products = new List<ProductItem>();
            foreach (var unshippedItem in unshippedItems)
            {
                var orderItem = unshippedItem.Item;

                // A deleted product yields an empty name and SKU while the line with its quantity
                // is still printed.
                var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
                var productItem = new ProductItem
                {
                    Name = product == null ? string.Empty : await _localizationService
                        .GetLocalizedAsync(product, x => x.Name, language.Id),
                    Sku = product != null && _catalogSettings.ShowSkuOnProductDetailsPage
                        ? await _productService.FormatSkuAsync(product, orderItem.AttributesXml)
                        : string.Empty,
                    Quantity = unshippedItem.QuantityCanBeAdded.ToString()
                };

                if (!string.IsNullOrEmpty(orderItem.AttributeDescription))
                {
                    // The HTML attribute description becomes plain text and is split per line,
                    // dropping blank lines, so each attribute prints as its own entry.
                    productItem.ProductAttributes = _htmlFormatter
                        .ConvertHtmlToPlainText(orderItem.AttributeDescription, true, true)
                        .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .ToList();
                }

                products.Add(productItem);
            }

            // Letter or A4 follows the store's setting, and the document resolves its own labels
            // through this service's localization.
            var packingSlip = new BulkPackingSlipDocument
            {
                PageSize = pdfSettings.LetterPageSizeEnabled ? PdfRpt.Core.Contracts.PdfPageSize.Letter : PdfRpt.Core.Contracts.PdfPageSize.A4,
                Language = language,
                Font = GetFont(language, pdfSettings),
                ImageTargetSize = pdfSettings.ImageTargetSize,
                OrderNumberText = order.CustomOrderNumber,
                Address = await GetShippingAddressAsync(language, order),
                Products = products,
                GetResourceAsync = LocalizeAsync
            };

            // The slip is rendered into memory so it can join the shipment slips in the same
            // merge.
            await using var stream = new MemoryStream();
            packingSlip.Generate(stream);
            return stream.ToArray();
        }

        #endregion

        /// <summary>
        /// Print orders to PDF
        /// </summary>
        /// <param name="orders">Orders</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public virtual async Task<(byte[] BytesArray, IList<string> ErrorMessages)> PrintInvoicesAsync(IList<Order> orders)
        {
            // Returns the merged PDF, or null when no order produced an invoice, together with one
            // message per skipped or failed order.
            ArgumentNullException.ThrowIfNull(orders);

            // Resolved once for the whole batch; null leaves the language choice to each order.
            var language = await GetInvoiceLanguageAsync();

            var documents = new List<byte[]>();
            var skipped = new List<string>();
            foreach (var order in orders)
            {
                try
                {
                    await using var stream = new MemoryStream();
                    await _pdfService.PrintOrderToPdfAsync(stream, order, language);
                    // An empty stream means the invoice service wrote nothing for this order,
                    // which is reported as a skip, not as an error.
                    if (stream.Length == 0)
                    {
                        skipped.Add(FormatSkip(order, await LocalizeAsync("BulkOrderProcessing.Pdf.InvoiceSkippedNoItems")));
                        continue;
                    }

                    documents.Add(stream.ToArray());
                }
                catch (Exception exception)
                {
                    // The exception message is shown to the user and the full exception goes to
                    // the logs; the loop goes on with the next order.
                    skipped.Add(FormatSkip(order, exception.Message));
                    await LogPrintingExceptionAsync("print invoice", order, exception);
                }
            }

            // Orders keep their input order in the merged file because documents are appended in
            // loop order.
            return (Merge(documents), skipped);
        }

        /// <summary>
        /// Print packing slips to PDF
        /// </summary>
        /// <param name="orders">Orders</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public virtual async Task<(byte[] BytesArray, IList<string> ErrorMessages)> PrintPackingSlipsAsync(IList<Order> orders)
        {
            // For each order, the merged file holds one slip per shipment followed by at most one
            // slip for items not yet shipped.
            ArgumentNullException.ThrowIfNull(orders);
            var language = await GetInvoiceLanguageAsync();

            var documents = new List<byte[]>();
            var skipped = new List<string>();
            foreach (var order in orders)
            {
                try
                {
                    // Orders that need no shipping produce no slip and are reported as skipped.
                    if (order.ShippingStatus == ShippingStatus.ShippingNotRequired)
                    {
                        skipped.Add(FormatSkip(order, await LocalizeAsync("BulkOrderProcessing.Pdf.PackingSlipSkippedShippingNotRequired")));
                        continue;
                    }

                    var currentOrderDocumentsCount = 0;
                    // Sorting by creation time, then Id, keeps shipment slips in a stable order
                    // even when two shipments share a timestamp.
                    var orderShipments = (await _shipmentService.GetShipmentsByOrderIdAsync(order.Id)).OrderBy(shipment => shipment.CreatedOnUtc).ThenBy(shipment => shipment.Id);
                    foreach (var shipment in orderShipments)
                    {
                        await using var stream = new MemoryStream();
                        await _pdfService.PrintPackagingSlipToPdfAsync(stream, shipment, language);
                        // Shipments that render to nothing are skipped silently; only an order
                        // that yields no slip at all is reported.
                        if (stream.Length == 0)
                            continue;

                        documents.Add(stream.ToArray());
                        currentOrderDocumentsCount++;
                    }

                    // Covers quantities not assigned to any shipment, so an order without
                    // shipments still gets a slip for its items.
                    var unshippedItemsDocument = await PrintItemsNotInShipmentsAsync(order, language);
                    if (unshippedItemsDocument != null)
                    {
                        documents.Add(unshippedItemsDocument);
                        currentOrderDocumentsCount++;
                    }

                    // Counting per order, not for the batch, lets the skip message name the exact
                    // order that produced nothing.
                    if (currentOrderDocumentsCount == 0)
                    {
                        skipped.Add(FormatSkip(order, await LocalizeAsync("BulkOrderProcessing.Pdf.PackingSlipSkippedNoItems")));
                    }
                }
                catch (Exception exception)
                {
                    skipped.Add(FormatSkip(order, exception.Message));
                    await LogPrintingExceptionAsync("print packing slip", order, exception);
                }
            }

            return (Merge(documents), skipped);
        }

        /// <summary>
        /// Print order information to PDF
        /// </summary>
        /// <param name="orders">Orders to include in the report</param>
        /// <returns>A task that represents the asynchronous operation containing the PDF document bytes</returns>
        public virtual async Task<byte[]> PrintOrderInfoAsync(IList<BulkOrderInfoModel> orders)
        {
            // An empty list returns null instead of a report with no rows.
            ArgumentNullException.ThrowIfNull(orders);

            if (!orders.Any())
                return null;

            var language = await _workContext.GetWorkingLanguageAsync();
            // The printed-on stamp uses the current user's time zone, e.g. 14:00 UTC appears as
            // 16:00 for a UTC+2 user.
            var printedOn = await _dateTimeHelper.ConvertToUserTimeAsync(DateTime.UtcNow, DateTimeKind.Utc);

            // The RTL flag follows the working language, and a null language counts as
            // left-to-right.
            var document = new BulkOrderInfoDocument(
                orders,
                await PrepareOrderInfoTextsAsync(),
                GetFont(language, _pdfSettings),
                _pdfSettings.LetterPageSizeEnabled ? PageSize.Letter : PageSize.A4,
                language?.Rtl ?? false,
                printedOn.ToShortDateString() + " " + printedOn.ToShortTimeString());

            await using var stream = new MemoryStream();
            document.Generate(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Logs a printing exception to the system log and, when debug info is enabled, to the plugin log
        /// </summary>
        /// <param name="document">Document type, which is part of log messages</param>
        /// <param name="order">Order which failed to print</param>
        /// <param name="exception">Exception which occurred while printing</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        private async Task LogPrintingExceptionAsync(string document, Order order, Exception exception)
        {
            // Plugin logs are optional diagnostics; logging failures must not break the printing operation that already failed.
            try
            {
                // Persistent nopCommerce log entry, keeps the original stack trace searchable in the system log.
                await _logger.ErrorAsync($"Failed to {document} for order {order.CustomOrderNumber} ({order.Id})", exception);

                // Loaded without a store id, so the debug switch is read from the settings that
                // apply across stores.
                var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
                if (settings.showDebugInfo)
                {
                    // Plugin log entry including the full exception details.
                    await _zendatraLogger.LogMessageAsync($"BulkPdfService: failed to {document} for order {order.Id}. Exception: {exception}");
                }
            }
            catch
            {
                // Intentionally empty: logging failures are ignored.
            }
        }

        /// <summary>
        /// Gets invoice language <see cref="Language"/>
        /// </summary>
        /// <returns>A task that represents the asynchronous operation containing a <see cref="Language"/></returns>
        private async Task<Language> GetInvoiceLanguageAsync()
        {
            // When invoices should use each customer's language, null is returned so no single
            // language is forced on the batch.
            if (_orderSettings.GeneratePdfInvoiceInCustomerLanguage)
                return null;

            return await _workContext.GetWorkingLanguageAsync();
        }

        /// <summary>
        /// Formats skipped order display, expected output: "ORDER-123: Reason"
        /// </summary>
        /// <param name="order">Order</param>
        /// <param name="reason">Skip reason</param>
        /// <returns>Formatted skip result</returns>
        private static string FormatSkip(Order order, string reason)
        {
            return order.CustomOrderNumber + ": " + reason;
        }
    }
}
