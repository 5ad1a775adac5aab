/*
 * Drives the bulk order admin endpoints end to end through the shared test host. Orders are placed
 * through checkout and adjusted directly in repositories, then the endpoints are called over HTTP
 * and their JSON, HTML or PDF replies are checked against database rows and localized texts. All
 * tests share one HostFactory and so one database, so each test creates its own orders and asserts
 * only on those ids. Expected messages are built with the host's text lookup and the same
 * arguments the endpoints format in, so the tests hold whatever the resource wording is.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Xunit;

namespace BulkOrderProcessing.Tests;

/// <summary>
/// Shipments page and grid, ship, add shipment, notes, address validation, PDFs and customer orders
/// </summary>
public class ShipmentTests : IClassFixture<HostFactory>
{
    /// <summary>
    /// Route prefix that every endpoint URL is built from, for example Actions + "ShipSelected".
    /// </summary>
    private const string Actions = "/Admin/BulkOrderActions/";
    /// <summary>
    /// Account expected as the author in order notes written by the actions and in the notes popup.
    /// </summary>
    private const string Admin = "admin@example.com";
    private readonly HostFactory _host;

    /// <summary>
    /// xUnit passes the class fixture, so the same host and database serve every test in this
    /// class.
    /// </summary>
    public ShipmentTests(HostFactory host) => _host = host;

    #region Helpers

    /// <summary>
    /// Runs a callback with the host's service provider and returns its result, so repositories and
    /// helpers can be resolved inside a test.
    /// </summary>
    private Task<T> WithAsync<T>(Func<IServiceProvider, Task<T>> action) => _host.WithServicesAsync(action);

    /// <summary>
    /// Places an order through the checkout and marks it paid and processing (the card stand-in only authorizes)
    /// </summary>
    private async Task<int> PlacePaidOrderAsync(int quantity = 3, Action<Order> change = null, string email = "buyer@example.com",
        string city = "New York", string zip = "10001")
    {
        // Checkout leaves the payment only authorized, so the statuses are set below before any
        // shipping action sees the order.
        var id = await _host.PlaceOrderAsync(quantity: quantity, email: email, city: city, zip: zip);
        await WithAsync(async services =>
        {
            var repository = services.GetRequiredService<IRepository<Order>>();
            var order = await repository.GetByIdAsync(id);
            // Paid and processing is the state the ship checks accept; an order left authorized is
            // refused in ShipSelected_SkipsOrdersThatCannotBeShipped.
            order.PaymentStatus = PaymentStatus.Paid;
            order.OrderStatus = OrderStatus.Processing;
            // Applied after the defaults and before the single UpdateAsync, so a caller can
            // override them, for example set Cancelled or Deleted.
            change?.Invoke(order);
            await repository.UpdateAsync(order);
            return true;
        });
        return id;
    }

    /// <summary>
    /// Takes the first item found for the order, or null when it has none; the shipment helpers use
    /// only this one item.
    /// </summary>
    private Task<OrderItem> GetOrderItemAsync(int orderId) => WithAsync(services =>
        services.GetRequiredService<IRepository<OrderItem>>().Table.Where(item => item.OrderId == orderId).FirstOrDefaultAsync());

    /// <summary>
    /// Adds a shipment of the order's item with the given quantity
    /// </summary>
    private async Task<int> AddShipmentAsync(int orderId, int quantity, string trackingNumber = null, DateTime? shippedUtc = null)
    {
        // Read first because the new ShipmentItem needs this item's id.
        var orderItem = await GetOrderItemAsync(orderId);
        return await WithAsync(async services =>
        {
            // A null ShippedDateUtc leaves the shipment pending; a date makes it count as shipped.
            // The shipment is inserted first so its generated Id exists for the ShipmentItem.
            var shipment = new Shipment { OrderId = orderId, TrackingNumber = trackingNumber, ShippedDateUtc = shippedUtc, CreatedOnUtc = DateTime.UtcNow };
            await services.GetRequiredService<IRepository<Shipment>>().InsertAsync(shipment);
            // Only rows are inserted here; the order's own shipping status is left as it was.
            await services.GetRequiredService<IRepository<ShipmentItem>>().InsertAsync(
                new ShipmentItem { ShipmentId = shipment.Id, OrderItemId = orderItem.Id, Quantity = quantity });
            return shipment.Id;
        });
    }

    /// <summary>
    /// Sorted by Id so index 0 is the earliest shipment created.
    /// </summary>
    private Task<List<Shipment>> GetShipmentsAsync(int orderId) => WithAsync(services =>
        services.GetRequiredService<IRepository<Shipment>>().Table.Where(shipment => shipment.OrderId == orderId).OrderBy(shipment => shipment.Id).ToListAsync());

    /// <summary>
    /// Each id becomes its own repeated "selectedIds" field, which the batch endpoints read as a
    /// list; Selected(5, 8) gives two pairs.
    /// </summary>
    private static (string, object)[] Selected(params int[] ids) => ids.Select(id => ("selectedIds", (object)id)).ToArray();

    /// <summary>
    /// Runs a batch action and returns its per-order results by order id
    /// </summary>
    private async Task<Dictionary<int, JsonElement>> RunBatchAsync(string action, params (string, object)[] fields)
    {
        // Posts the fields as a form and parses the JSON reply.
        var json = await _host.PostJsonAsync(Actions + action, fields);
        // The reply is passed as the failure message so a refused batch shows why.
        Assert.True(json.GetProperty("success").GetBoolean(), json.ToString());
        // Results are keyed by OrderId; a result repeated for one order would make ToDictionary
        // throw.
        return json.GetProperty("Results").EnumerateArray().ToDictionary(result => result.GetProperty("OrderId").GetInt32());
    }

    /// <summary>
    /// Checks both the numeric result id and the exact localized message of one order's result.
    /// </summary>
    private static void AssertResult(JsonElement result, int resultId, string message)
    {
        Assert.Equal(resultId, result.GetProperty("ResultId").GetInt32());
        Assert.Equal(message, result.GetProperty("Message").GetString());
    }

    /// <summary>
    /// Refusals use lowercase "success" and "message", unlike the PascalCase properties of batch
    /// results.
    /// </summary>
    private static void AssertRefused(JsonElement json, string message)
    {
        Assert.False(json.GetProperty("success").GetBoolean());
        Assert.Equal(message, json.GetProperty("message").GetString());
    }

    /// <summary>
    /// Popups reply with JSON instead of HTML when they refuse, so the body is parsed.
    /// </summary>
    private async Task<JsonElement> GetJsonAsync(string url) => JsonDocument.Parse(await _host.GetStringAsync(url)).RootElement;

    #endregion

    [Fact]
    public async Task ShipmentsPage_OpensWithItsDefaultFilters()
    {
        // Line endings become spaces because "." in the patterns below does not match newlines and
        // each select spans several lines.
        var page = (await _host.GetStringAsync(Actions + "Shipments")).ReplaceLineEndings(" ");

        //processing, paid, not yet shipped are preselected; three orders per request (settings default); validation offered
        Assert.Matches(@"name=""OrderStatusId"">(?:(?!</select>).)*<option value=""20"" selected=""selected""", page);
        // The tempered group (?:(?!</select>).)* stops at the end of the named select, so the
        // selected option must belong to that same field.
        Assert.Matches(@"name=""PaymentStatusId"">(?:(?!</select>).)*<option value=""30"" selected=""selected""", page);
        Assert.Matches(@"name=""ShippingStatusId"">(?:(?!</select>).)*<option value=""20"" selected=""selected""", page);
        // The script's chunk size is rendered from settings and decides how many orders go in one
        // batch request.
        Assert.Contains("chunkSize = 3;", page);
        Assert.Contains("id=\"bulk-validate\"", page);
    }

    [Fact]
    public async Task ShipmentList_ShowsShipmentsWithTrackingCarrierStatusStateAndWhetherOneCanBeAdded()
    {
        // A fixed UTC time lets the expected State text be computed by converting this same value
        // to user time below.
        var shippedOn = new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Utc);
        // Three ordered and two shipments of one each leave one unshipped, so another shipment can
        // be added; the second order ships both of its two items, so it cannot.
        var partly = await PlacePaidOrderAsync(quantity: 3);
        // Padded tracking number; the list is expected to return it trimmed.
        var shipped = await AddShipmentAsync(partly, 1, " 1Z999AA10123456784 ", shippedOn);
        var pending = await AddShipmentAsync(partly, 1);
        var full = await PlacePaidOrderAsync(quantity: 2);
        await AddShipmentAsync(full, 2);
        await WithAsync(async services =>
        {
            // Carrier status is stored as a generic attribute on the Shipment in store 0; the list
            // reads status, delivered (a string here) and the scheduled date from this JSON.
            await services.GetRequiredService<IRepository<GenericAttribute>>().InsertAsync(new GenericAttribute
            {
                EntityId = shipped, KeyGroup = nameof(Shipment), Key = "MelveVo.BulkOrderProcessing.CarrierStatus", StoreId = 0,
                Value = "{\"status\":\"In transit\",\"delivered\":\"false\",\"scheduledDateTime\":\"2024-03-08\"}"
            });
            return true;
        });

        // Order and shipping status 0 with payment 30 must still return both paid test orders; the
        // Draw value is echoed back.
        var json = await _host.PostJsonAsync(Actions + "ShipmentList", ("OrderStatusId", 0), ("PaymentStatusId", 30), ("ShippingStatusId", 0),
            ("Start", 0), ("Length", 100), ("Draw", 7));

        // Draw comes back as a string, so it is compared to "7", not to 7.
        Assert.Equal("7", json.GetProperty("Draw").GetString());
        var rows = json.GetProperty("Data").EnumerateArray().ToDictionary(row => row.GetProperty("Id").GetInt32());
        var row = rows[partly];
        Assert.True(row.GetProperty("CanAddShipment").GetBoolean());
        Assert.False(rows[full].GetProperty("CanAddShipment").GetBoolean());
        // The checkout used by the host records this shipping method name.
        Assert.Equal("Ground", row.GetProperty("ShippingMethod").GetString());

        var shipments = row.GetProperty("Shipments").EnumerateArray().ToList();
        // Shipments come in id order, so the shipped one precedes the pending one.
        Assert.Equal(new[] { shipped, pending }, shipments.Select(shipment => shipment.GetProperty("Id").GetInt32()));
        var shippedLocal = await WithAsync(services => services.GetRequiredService<IDateTimeHelper>().ConvertToUserTimeAsync(shippedOn, DateTimeKind.Utc));
        Assert.Equal("1Z999AA10123456784", shipments[0].GetProperty("TrackingNumber").GetString());
        Assert.True(shipments[0].GetProperty("Shipped").GetBoolean());
        // The shown date is the user-time short date of the shipped time, inserted into the
        // localized shipped-on text.
        Assert.Equal(await _host.TextAsync("MelveVo.BulkOrderProcessing.Shipments.ShippedOnDate", shippedLocal.ToShortDateString()), shipments[0].GetProperty("State").GetString());
        Assert.Equal("In transit", shipments[0].GetProperty("CarrierStatus").GetString());
        Assert.False(shipments[0].GetProperty("CarrierStatusDelivered").GetBoolean());
        // The title starts with the scheduled date taken from the carrier status JSON.
        Assert.StartsWith("2024-03-08", shipments[0].GetProperty("CarrierStatusTitle").GetString());
        Assert.False(shipments[1].GetProperty("Shipped").GetBoolean());
        Assert.Equal(await _host.TextAsync("MelveVo.BulkOrderProcessing.Shipments.NotYetShipped"), shipments[1].GetProperty("State").GetString());
    }

    [Fact]
    public async Task ShipSelected_ShipsThePendingShipmentAndANewOneWithTheRemainingItems()
    {
        var orderId = await PlacePaidOrderAsync(quantity: 3);
        // One of three items is already in a pending shipment, so two remain to ship.
        var pending = await AddShipmentAsync(orderId, 1);

        // Ships the pending shipment and adds a new one for the items not yet in any shipment.
        var results = await RunBatchAsync("ShipSelected", Selected(orderId));

        var shipments = await GetShipmentsAsync(orderId);
        Assert.Equal(2, shipments.Count);
        Assert.All(shipments, shipment => Assert.NotNull(shipment.ShippedDateUtc));
        var added = shipments.Single(shipment => shipment.Id != pending);
        var quantity = await WithAsync(services => services.GetRequiredService<IRepository<ShipmentItem>>().Table
            .Where(item => item.ShipmentId == added.Id).Select(item => item.Quantity).FirstOrDefaultAsync());
        // Three ordered minus one in the pending shipment gives two in the added one.
        Assert.Equal(2, quantity);
        // The message lists both shipments as "#id", joined by ", ", pending first.
        AssertResult(results[orderId], 1, await _host.TextAsync("MelveVo.BulkOrderProcessing.ShipmentsShipped", $"#{pending}, #{added.Id}"));
        // With every item now in a shipped shipment the order itself reaches Shipped.
        Assert.Equal(ShippingStatus.Shipped, (await _host.GetOrderAsync(orderId)).ShippingStatus);
        // The note carries a fixed prefix followed by the localized text naming the admin.
        Assert.Contains("BulkOrderProcessing Shipment Processed - " + await _host.TextAsync("MelveVo.BulkOrderProcessing.ShippedOrderNote", Admin), await _host.GetNotesAsync(orderId));
    }

    [Fact]
    public async Task ShipSelected_SkipsOrdersThatCannotBeShipped()
    {
        // Placed without the paid helper, so its payment stays authorized.
        var notPaid = await _host.PlaceOrderAsync();
        var cancelled = await PlacePaidOrderAsync(change: order => order.OrderStatus = OrderStatus.Cancelled);
        var notRequired = await PlacePaidOrderAsync(change: order => order.ShippingStatus = ShippingStatus.ShippingNotRequired);
        var shipped = await PlacePaidOrderAsync(change: order => order.ShippingStatus = ShippingStatus.Shipped);

        var results = await RunBatchAsync("ShipSelected", Selected(notPaid, cancelled, notRequired, shipped));

        // The expected refusal embeds the localized name of the order's actual payment status.
        var authorized = await WithAsync(services => services.GetRequiredService<ILocalizationService>().GetLocalizedEnumAsync(PaymentStatus.Authorized));
        AssertResult(results[notPaid], 2, await _host.TextAsync("MelveVo.BulkOrderProcessing.NotPaid", authorized));
        AssertResult(results[cancelled], 2, await _host.TextAsync("MelveVo.BulkOrderProcessing.StateCancelled"));
        AssertResult(results[notRequired], 2, await _host.TextAsync("MelveVo.BulkOrderProcessing.ShippingNotRequired"));
        AssertResult(results[shipped], 2, await _host.TextAsync("MelveVo.BulkOrderProcessing.StateShipped"));
        // None of the refused orders received a shipment.
        foreach (var id in results.Keys)
            Assert.Empty(await GetShipmentsAsync(id));
    }

    [Fact]
    public async Task AddShipment_PopupOffersTheItemAndAPartialShipmentIsSavedAndShipped()
    {
        var orderId = await PlacePaidOrderAsync(quantity: 3);
        var orderItem = await GetOrderItemAsync(orderId);

        var popup = await _host.GetStringAsync($"{Actions}AddShipmentPopup?orderId={orderId}");
        // The popup renders one row per item, with the quantity still to ship as the value and the
        // maximum.
        Assert.Contains($"name=\"Items[0].OrderItemId\" value=\"{orderItem.Id}\"", popup);
        Assert.Contains("name=\"Items[0].Quantity\" value=\"3\" min=\"0\" max=\"3\"", popup);

        // Ship true saves and ships in one call; the padded tracking number should be stored
        // trimmed.
        var json = await _host.PostJsonAsync(Actions + "AddShipment", ("OrderId", orderId), ("Items[0].OrderItemId", orderItem.Id),
            ("Items[0].Quantity", 2), ("TrackingNumber", " TRK-42 "), ("AdminComment", "Left at the door"), ("Ship", true));

        Assert.True(json.GetProperty("success").GetBoolean(), json.ToString());
        var shipment = Assert.Single(await GetShipmentsAsync(orderId));
        Assert.Equal(shipment.Id, json.GetProperty("shipmentId").GetInt32());
        // The message takes the shipment as "#id" and the order id as plain text.
        Assert.Equal(await _host.TextAsync("MelveVo.BulkOrderProcessing.ShipmentAdded", $"#{shipment.Id}", orderId.ToString()), json.GetProperty("message").GetString());
        Assert.Equal(("TRK-42", "Left at the door"), (shipment.TrackingNumber, shipment.AdminComment));
        Assert.NotNull(shipment.ShippedDateUtc);
        Assert.Null(shipment.DeliveryDateUtc);
        // Two of three items shipped gives PartiallyShipped rather than Shipped.
        Assert.Equal(ShippingStatus.PartiallyShipped, (await _host.GetOrderAsync(orderId)).ShippingStatus);

        //one item is left to add
        popup = await _host.GetStringAsync($"{Actions}AddShipmentPopup?orderId={orderId}");
        // Three ordered minus two shipped leaves one, now both the default and the maximum.
        Assert.Contains("name=\"Items[0].Quantity\" value=\"1\" min=\"0\" max=\"1\"", popup);
    }

    [Fact]
    public async Task Notes_PopupShowsAndSaveWritesAnOrderNoteAndAShipmentComment()
    {
        var orderId = await PlacePaidOrderAsync();
        var shipmentId = await AddShipmentAsync(orderId, 1, "TRK-9");

        // The note is padded with spaces; the popup check below shows it stored trimmed.
        var json = await _host.PostJsonAsync(Actions + "SaveNotes", ("OrderId", orderId), ("NewNote", "  Call before delivery "),
            ("Shipments[0].ShipmentId", shipmentId), ("Shipments[0].AdminComment", "Fragile"));

        Assert.True(json.GetProperty("success").GetBoolean(), json.ToString());
        Assert.Contains("Call before delivery", await _host.GetNotesAsync(orderId));
        Assert.Equal("Fragile", Assert.Single(await GetShipmentsAsync(orderId)).AdminComment);

        var popup = await _host.GetStringAsync($"{Actions}NotesPopup?orderId={orderId}");
        // The author cell is followed directly by the trimmed note text.
        Assert.Matches($@"<td>{Admin}</td>\s*<td[^>]*>Call before delivery</td>", popup);
        // Notes written at checkout are not listed in the popup.
        Assert.DoesNotContain("Order placed", popup);
        Assert.Contains($"name=\"Shipments[0].ShipmentId\" value=\"{shipmentId}\"", popup);
        // Each shipment row shows its tracking number in parentheses.
        Assert.Contains("(TRK-9)", popup);
        Assert.Contains(">Fragile</textarea>", popup);
    }

    [Fact]
    public async Task ValidateAddressesSelected_ReportsValidAndNotValidAddresses()
    {
        var valid = await PlacePaidOrderAsync();
        // A zip of "ABC" makes the address check fail.
        var notValid = await PlacePaidOrderAsync(zip: "ABC");

        var results = await RunBatchAsync("ValidateAddressesSelected", Selected(valid, notValid));

        AssertResult(results[valid], 1, await _host.TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressResult.Valid"));
        // The check result is saved as a JSON order attribute, and the batch reply reuses its
        // message.
        var check = JsonDocument.Parse((await _host.OrderAttributesAsync(notValid))["MelveVo.BulkOrderProcessing.AddressCheck"]).RootElement;
        Assert.Equal("NotValid", check.GetProperty("result").GetString());
        AssertResult(results[notValid], 4, check.GetProperty("message").GetString());
    }

    [Fact]
    public async Task AddressSuggestions_PopupShowsTheSuggestionAndApplyChangesTheAddressAndWritesANote()
    {
        // A lower-case city and a nine-digit zip make the check return NotValid with suggestions.
        var orderId = await PlacePaidOrderAsync(city: "new york", zip: "100011234");
        var results = await RunBatchAsync("ValidateAddressesSelected", Selected(orderId));
        Assert.Equal(4, results[orderId].GetProperty("ResultId").GetInt32());
        var check = JsonDocument.Parse((await _host.OrderAttributesAsync(orderId))["MelveVo.BulkOrderProcessing.AddressCheck"]).RootElement;
        Assert.Equal("NotValid", check.GetProperty("result").GetString());
        // The first suggestion is the one applied with index 0 below.
        var suggestion = check.GetProperty("suggestions")[0];

        var popup = await _host.GetStringAsync($"{Actions}AddressSuggestionsPopup?orderId={orderId}");
        // Text is HTML-encoded with Plugin.Html, as the popup renders it.
        Assert.Contains($"<p>{Plugin.Html(check.GetProperty("message").GetString())}</p>", popup);
        Assert.Contains($"<div>{Plugin.Html(suggestion.GetProperty("text").GetString())}</div>", popup);
        Assert.Contains("name=\"index\" value=\"0\"", popup);

        var json = await _host.PostJsonAsync(Actions + "ApplyAddressSuggestion", ("orderId", orderId), ("index", 0));

        Assert.True(json.GetProperty("success").GetBoolean(), json.ToString());
        // The applied message is expected to carry the Valid result text.
        Assert.Equal(await _host.TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.Applied", await _host.TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressResult.Valid")),
            json.GetProperty("message").GetString());
        var order = await _host.GetOrderAsync(orderId);
        var address = await WithAsync(services => services.GetRequiredService<IRepository<Address>>().GetByIdAsync(order.ShippingAddressId));
        // City and zip on the shipping address now come from the chosen suggestion.
        Assert.Equal((suggestion.GetProperty("city").GetString(), suggestion.GetProperty("zipPostalCode").GetString()), (address.City, address.ZipPostalCode));
        // The note, after a prefix with two spaces, holds the suggestion text and the previous
        // address as it was before the change.
        Assert.Contains("BulkOrderProcessing Shipment Processed -  " + await _host.TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.OrderNote",
            suggestion.GetProperty("text").GetString(), "1 Main Street, new york, 100011234"), await _host.GetNotesAsync(orderId));
    }

    [Fact]
    public async Task PrintPdf_EachTypeReturnsAPdfAndReportsASkippedOrder()
    {
        var shippable = await PlacePaidOrderAsync();
        var notShippable = await PlacePaidOrderAsync(change: order => order.ShippingStatus = ShippingStatus.ShippingNotRequired);
        // A raw client is used because the reply is binary PDF, not JSON.
        var client = _host.CreateClient();

        foreach (var type in new[] { 1, 2, 3 })
        {
            // A dictionary cannot hold two "selectedIds" keys, so the second order is appended as
            // an extra pair.
            var response = await client.PostAsync(Actions + "PrintPdf", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["selectedIds"] = shippable.ToString(), ["pdfTypeId"] = type.ToString()
            }.Append(new("selectedIds", notShippable.ToString()))));
            var bytes = await response.Content.ReadAsByteArrayAsync();

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
            // Every PDF file starts with the ASCII bytes "%PDF".
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            //a page per order, but no packing slip for the order without shipping
            var reader = new iTextSharp.text.pdf.PdfReader(bytes);
            // Two orders give two pages, except type 2, where the order without shipping gets no
            // page.
            Assert.Equal(type == 2 ? 1 : 2, reader.NumberOfPages);
            //the order info totals carry the plug-in's labels
            if (type == 3)
                Assert.Contains(await _host.TextAsync("MelveVo.BulkOrderProcessing.avProducts"), System.Text.Encoding.Latin1.GetString(reader.GetPageContent(1)));
            // The skipped list arrives URL-escaped in a single header value, or is absent when
            // nothing was skipped.
            var skipped = response.Headers.TryGetValues("X-Skipped-Orders", out var values) ? Uri.UnescapeDataString(values.Single()) : null;
            //only a packing slip needs shipping
            Assert.Equal(type == 2 ? $"{notShippable}: " + await _host.TextAsync("BulkOrderProcessing.Pdf.PackingSlipSkippedShippingNotRequired") : null, skipped);
        }
    }

    [Fact]
    public async Task CustomerOrders_PageNamesTheCustomerAndTheGridListsOnlyTheirOrders()
    {
        // A fresh email makes a new customer whose only orders are the two placed here, despite
        // the shared database.
        var email = $"j14-{Guid.NewGuid():N}@example.com";
        var first = await _host.PlaceOrderAsync(email: email, quantity: 1, price: 7m);
        var second = await _host.PlaceOrderAsync(email: email, quantity: 2, price: 7m);
        // Another customer's order, which the grid must leave out.
        await _host.PlaceOrderAsync(email: "other@example.com");
        var customerId = (await _host.GetOrderAsync(first)).CustomerId;

        var page = await _host.GetStringAsync($"{Actions}CustomerOrders?customerId={customerId}");
        Assert.Contains(email, page);

        var json = await _host.PostJsonAsync(Actions + "CustomerOrderList", ("CustomerId", customerId), ("Start", 0), ("Length", 10), ("Draw", 1));
        var rows = json.GetProperty("Data").EnumerateArray().ToList();
        // Newest order first.
        Assert.Equal(new[] { second, first }, rows.Select(row => row.GetProperty("Id").GetInt32()));
        // Totals are quantity times price, 2 × 7 and 1 × 7, formatted as currency.
        Assert.Equal(new[] { "$14.00", "$7.00" }, rows.Select(row => row.GetProperty("OrderTotal").GetString()));
        Assert.Equal(2, json.GetProperty("RecordsTotal").GetInt32());
    }

    [Fact]
    public async Task PrintPdf_RefusesAnUnknownTypeTooManyOrdersAndOrdersThatDoNotExist()
    {
        var orderId = await _host.PlaceOrderAsync();

        // Type 4 is refused with the invalid-type text.
        AssertRefused(await _host.PostJsonAsync(Actions + "PrintPdf", ("pdfTypeId", 4), ("selectedIds", orderId)),
            await _host.TextAsync("MelveVo.BulkOrderProcessing.Fail.InvalidPdfType"));
        // 501 ids is one over the limit, and the message carries the limit, 500.
        AssertRefused(await _host.PostJsonAsync(Actions + "PrintPdf", Selected(Enumerable.Range(1, 501).ToArray()).Append(("pdfTypeId", 1)).ToArray()),
            await _host.TextAsync("MelveVo.BulkOrderProcessing.Filters.MaxOrdersPerPdf", 500));
        // An id with no matching order leaves nothing to print.
        AssertRefused(await _host.PostJsonAsync(Actions + "PrintPdf", ("pdfTypeId", 1), ("selectedIds", 900001)),
            await _host.TextAsync("MelveVo.BulkOrderProcessing.Fail.NoProcessablePdfOrder"));
    }

    [Fact]
    public async Task PopupsAndTheirSaves_RefuseADeletedOrder()
    {
        // The order is marked Deleted, which every popup and save below must treat as not found.
        var orderId = await PlacePaidOrderAsync(change: order => order.Deleted = true);
        var noOrderFound = await _host.TextAsync("Nop.Web.Areas.Admin.Controllers.OrderController.NoOrderFound");
        var notFound = await _host.TextAsync("MelveVo.BulkOrderProcessing.NotFound");

        // Each popup refuses with JSON instead of rendering its form.
        foreach (var popup in new[] { "AddShipmentPopup", "NotesPopup", "AddressSuggestionsPopup" })
            AssertRefused(await GetJsonAsync($"{Actions}{popup}?orderId={orderId}"), noOrderFound);
        // The saves refuse with the plugin's own not-found text, not the admin's.
        AssertRefused(await _host.PostJsonAsync(Actions + "AddShipment", ("OrderId", orderId), ("Items[0].OrderItemId", 1), ("Items[0].Quantity", 1)), notFound);
        AssertRefused(await _host.PostJsonAsync(Actions + "SaveNotes", ("OrderId", orderId), ("NewNote", "x")), notFound);
        AssertRefused(await _host.PostJsonAsync(Actions + "ApplyAddressSuggestion", ("orderId", orderId), ("index", 0)),
            await _host.TextAsync("Plugins.MelveVo.BulkOrderProcessing.AddressApply.OrderNotFound"));
    }
}
