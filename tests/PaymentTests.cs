/*
 * End-to-end tests of the plug-in's payment review grid and its batch capture, void and status
 * actions. Each test places real orders through the host's checkout, calls the admin endpoints
 * over HTTP, and checks the JSON answers, the order rows, the generic attributes and the notes.
 * All tests in the class share one HostFactory and one database. Each test therefore tags its
 * orders with a unique email and searches the grid by that tag to see only its own rows. Tests
 * that change settings or the admin's vendor restore them in finally blocks, so later tests start
 * from the same state.
 */
using System.Net;
using System.Text.Json;
using MaxMind.GeoIP2;
using MaxMind.GeoIP2.Responses;
using MelveVo.Plugin.Misc.BulkOrderProcessing;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;

namespace BulkOrderProcessing.Tests;

/// <summary>
/// Payments page and grid, capture, void, change status and the AVS/CVV2 codes of the checkout, then their rules
/// </summary>
public class PaymentTests : IClassFixture<HostFactory>
{
    private const string Actions = "/Admin/BulkOrderActions/";
    /// <summary>
    /// The email of the admin account; the tests expect notes and approvals to be recorded under
    /// it, so the host's requests act as this customer.
    /// </summary>
    private const string Admin = "admin@example.com";
    /// <summary>
    /// Prefix of the plug-in's localization resource keys.
    /// </summary>
    private const string P = "MelveVo.BulkOrderProcessing.";
    /// <summary>
    /// An IP that the GeoLite City database locates. Tests use the city it gives as the billing
    /// city, so addresses and IP match.
    /// </summary>
    private const string CityIp = "24.24.24.24";
    /// <summary>
    /// The grid test expects this address to resolve to GB, so the default US addresses mismatch
    /// it. PlaceOrderAsync uses the same IP by default.
    /// </summary>
    private const string GbIp = "81.2.69.160";
    private const string DeclinedCard = "4000000000000002";

    /// <summary>
    /// The location the GeoLite2 City database gives for <see cref="CityIp"/>: billing addresses in that city match the IP
    /// </summary>
    private static readonly Lazy<CityResponse> IpCity = new(() =>
    {
        // Reads the same database file that the host is configured with. Lazy reads it only when a
        // test first needs the city, and only once per run.
        using var reader = new DatabaseReader(HostFactory.GeoLiteDatabase);
        return reader.City(CityIp);
    });

    private readonly HostFactory _host;

    public PaymentTests(HostFactory host) => _host = host;

    #region Helpers

    private Task<T> WithAsync<T>(Func<IServiceProvider, Task<T>> action) => _host.WithServicesAsync(action);

    /// <summary>
    /// The localized display text of an enum value, used to build the exact messages that the
    /// actions return.
    /// </summary>
    private Task<string> EnumTextAsync<TEnum>(TEnum value) where TEnum : struct =>
        WithAsync(services => services.GetRequiredService<ILocalizationService>().GetLocalizedEnumAsync(value));

    /// <summary>
    /// "t" plus the first 10 hex digits of a new Guid, e.g. "t3f9a0c1b2d". Used as the local part
    /// of the buyer's email, it makes the grid's billing-address search match only this test's
    /// orders.
    /// </summary>
    private static string NewTag() => "t" + Guid.NewGuid().ToString("N")[..10];

    private async Task<JsonElement[]> RowsAsync(string tag, params (string Name, object Value)[] filters)
    {
        // The tag search and a page size of 100 come first, and the spread appends any extra
        // filter fields. A test that placed more than 100 tagged orders would not see all of them.
        var json = await _host.PostJsonAsync(Actions + "PaymentList", [("SearchBillingAddress", tag), ("Length", 100), .. filters]);
        return json.GetProperty("Data").EnumerateArray().ToArray();
    }

    /// <summary>
    /// Single throws when the order is missing from the rows or appears twice.
    /// </summary>
    private static JsonElement Row(JsonElement[] rows, int orderId) => rows.Single(row => row.GetProperty("Id").GetInt32() == orderId);

    /// <summary>
    /// Sorted so that comparisons do not depend on the grid's row order.
    /// </summary>
    private static int[] Ids(JsonElement[] rows) => rows.Select(row => row.GetProperty("Id").GetInt32()).Order().ToArray();

    /// <summary>
    /// Each id is posted as one more "selectedIds" field, so duplicates and non-positive ids reach
    /// the server as given.
    /// </summary>
    private Task<JsonElement> BatchAsync(string action, params object[] orderIds) =>
        _host.PostJsonAsync(Actions + action, orderIds.Select(id => ("selectedIds", id)).ToArray());

    private static JsonElement SingleResult(JsonElement json) => json.GetProperty("Results").EnumerateArray().Single();

    /// <summary>
    /// Loads, changes and saves the order directly through the repository inside one scope, to set
    /// states that the checkout cannot produce.
    /// </summary>
    private Task ChangeOrderAsync(int orderId, Action<Order> change) => WithAsync(async services =>
    {
        var repository = services.GetRequiredService<IRepository<Order>>();
        var order = await repository.GetByIdAsync(orderId);
        change(order);
        await repository.UpdateAsync(order);
        return true;
    });

    /// <summary>
    /// Saved through ISettingService so that the plug-in reads the change. The change stays in the
    /// shared database, so callers put the value back in finally.
    /// </summary>
    private Task UpdateSettingsAsync(Action<BulkOrderProcessingSettings> change) => WithAsync(async services =>
    {
        var settingService = services.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
        change(settings);
        await settingService.SaveSettingAsync(settings);
        return true;
    });

    /// <summary>
    /// Waits (bounded) until the plug-in's install has downloaded the city database from the download stand-in
    /// </summary>
    private async Task WaitForCityDatabaseAsync()
    {
        var path = await WithAsync(services =>
            Task.FromResult(services.GetRequiredService<INopFileProvider>().MapPath(BulkOrderProcessingDefaults.CityDatabasePath)));
        // Polls every 500 ms for at most 240 tries, about two minutes, before failing with a clear
        // message.
        for (var attempt = 0; attempt < 240 && !File.Exists(path); attempt++)
            await Task.Delay(500);
        Assert.True(File.Exists(path), "The city database was not downloaded at install.");
    }

    #endregion

    #region Jobs

    [Fact]
    public async Task PaymentsPage_OpensWithTheFiltersOfTheStoredOrders()
    {
        var tag = NewTag();
        // Supplying customValues drops the default CVV2 code. AVS Z and the part of the payment
        // source before the colon are expected to become the page's "code:Z" and "source:PHONE"
        // filter options.
        await _host.PlaceOrderAsync(email: $"{tag}@example.com", customValues: new() { ["AVS result"] = "Z", ["Payment source"] = "PHONE: 5551234" });

        var page = await _host.GetStringAsync(Actions + "Payments");

        Assert.Contains("id=\"bulk-filter\"", page);
        Assert.Contains("<option value=\"code:Z\"", page);
        Assert.Contains("<option value=\"source:PHONE\"", page);
        Assert.Contains("<option value=\"Payments.CardStandIn\"", page);
        Assert.Contains($"<option value=\"{BulkOrderProcessingDefaults.VerdictNoneValue}\"", page);
    }

    [Fact]
    public async Task PaymentList_RowsCarryVerdictCodesIpLocationAndNotes_AndTheVerdictFilterNarrowsThem()
    {
        // IpLocation and the IP checks need the downloaded city database.
        await WaitForCityDatabaseAsync();
        var tag = NewTag();
        // AVS D with CVV2 M, an IP in the billing city, and the default state and zip together
        // give the best verdict. This holds only if the database places CityIp in NY; a different
        // state would give an IpMismatch of 1, as the IP state mismatch case shows.
        var good = await _host.PlaceOrderAsync(email: $"{tag}@example.com", avs: "D", cvv2: "M", ip: CityIp, city: IpCity.Value.City.Name);
        // With the default US addresses, the GB IP mismatches both billing and shipping. That
        // gives an IpMismatch of 2 and a Bad verdict whose text joins both mismatch messages with
        // " | ".
        var bad = await _host.PlaceOrderAsync(email: $"{tag}@example.com", avs: "D", ip: GbIp);
        await _host.PostJsonAsync(Actions + "SaveNotes", ("OrderId", good), ("NewNote", "Call before shipping"));

        var rows = await RowsAsync(tag);

        var row = Row(rows, good);
        Assert.Equal((int)PaymentVerdict.GoodAvsAndAddresses, row.GetProperty("VerdictId").GetInt32());
        Assert.Empty(row.GetProperty("VerdictNotes").EnumerateArray());
        Assert.Equal("D", row.GetProperty("AvsCode").GetString());
        Assert.Equal(await _host.TextAsync("Enums.Nop.Core.Domain.Orders.AvsResult.D"), row.GetProperty("AvsText").GetString());
        Assert.Equal("M", row.GetProperty("Cvv2Code").GetString());
        Assert.Equal(await _host.TextAsync("Enums.Nop.Core.Domain.Orders.Cvv2Result.M"), row.GetProperty("Cvv2Text").GetString());
        var city = IpCity.Value;
        // The location is expected as "City, SUBDIVISION POSTAL, COUNTRY", built here from the
        // same database response.
        Assert.Equal($"{city.City.Name}, {city.MostSpecificSubdivision.IsoCode} {city.Postal.Code}, {city.Country.IsoCode}",
            row.GetProperty("IpLocation").GetString());
        Assert.Equal(0, row.GetProperty("IpMismatch").GetInt32());
        Assert.True(row.GetProperty("CanCapture").GetBoolean());
        var note = row.GetProperty("Notes").EnumerateArray().Single();
        Assert.Equal("Call before shipping", note.GetProperty("Text").GetString());
        Assert.Equal(Admin, note.GetProperty("Author").GetString());

        var badRow = Row(rows, bad);
        Assert.Equal((int)PaymentVerdict.Bad, badRow.GetProperty("VerdictId").GetInt32());
        Assert.Equal(2, badRow.GetProperty("IpMismatch").GetInt32());
        Assert.Equal(await _host.TextAsync(P + "PaymentReview.Bad", string.Join(" | ",
                await _host.TextAsync(P + "PaymentReview.BillingAddressCountriesMismatch", "GB", "US"),
                await _host.TextAsync(P + "PaymentReview.ShippingAddressCountriesMismatch", "GB", "US"))),
            badRow.GetProperty("VerdictText").GetString());

        // The verdict filter leaves only the bad order out of the two tagged ones.
        Assert.Equal([bad], Ids(await RowsAsync(tag, ("VerdictFilter", (int)PaymentVerdict.Bad))));
    }

    [Fact]
    public async Task CaptureSelected_MarksPaidApprovesAndWritesTheNote_ApprovingOnlyWhenSet()
    {
        var id = await _host.PlaceOrderAsync();

        var json = await BatchAsync("CaptureSelected", id);

        Assert.True(json.GetProperty("success").GetBoolean());
        var result = SingleResult(json);
        Assert.Equal(id, result.GetProperty("OrderId").GetInt32());
        Assert.Equal((int)BulkResult.Success, result.GetProperty("ResultId").GetInt32());
        var order = await _host.GetOrderAsync(id);
        Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
        Assert.NotNull(order.PaidDateUtc);
        var adminId = await WithAsync(services => services.GetRequiredService<IRepository<Customer>>().Table
            .Where(customer => customer.Email == Admin).Select(customer => customer.Id).FirstOrDefaultAsync());
        var attributes = await _host.OrderAttributesAsync(id);
        // The approver is stored as the admin's customer id in text form.
        Assert.Equal(adminId.ToString(), attributes[BulkOrderProcessingDefaults.ApprovedByAttribute]);
        Assert.True(attributes.ContainsKey(BulkOrderProcessingDefaults.ApprovedOnAttribute));
        Assert.Contains(BulkOrderProcessingDefaults.OrderNotePrefix + await _host.TextAsync(P + "ApprovedOrderNote", Admin), await _host.GetNotesAsync(id));

        // With ApproveOnCapture off, the capture still succeeds and marks the order paid, but it
        // writes no approval date.
        await UpdateSettingsAsync(settings => settings.ApproveOnCapture = false);
        try
        {
            var other = await _host.PlaceOrderAsync();
            Assert.Equal((int)BulkResult.Success, SingleResult(await BatchAsync("CaptureSelected", other)).GetProperty("ResultId").GetInt32());
            Assert.Equal(PaymentStatus.Paid, (await _host.GetOrderAsync(other)).PaymentStatus);
            Assert.False((await _host.OrderAttributesAsync(other)).ContainsKey(BulkOrderProcessingDefaults.ApprovedOnAttribute));
        }
        finally
        {
            await UpdateSettingsAsync(settings => settings.ApproveOnCapture = true);
        }
    }

    [Fact]
    public async Task VoidSelected_VoidsRemovesTheApprovalAndWritesTheNote()
    {
        var id = await _host.PlaceOrderAsync();
        await WithAsync(async services =>
        {
            // Seeds an approval under customer id 1 first, so that the void can be seen removing
            // it.
            await services.GetRequiredService<IBulkOrderDataService>().SaveApprovalAsync(
                await services.GetRequiredService<IRepository<Order>>().GetByIdAsync(id), 1);
            return true;
        });

        var result = SingleResult(await BatchAsync("VoidSelected", id));

        Assert.Equal((int)BulkResult.Success, result.GetProperty("ResultId").GetInt32());
        Assert.Equal(PaymentStatus.Voided, (await _host.GetOrderAsync(id)).PaymentStatus);
        Assert.False((await _host.OrderAttributesAsync(id)).ContainsKey(BulkOrderProcessingDefaults.ApprovedOnAttribute));
        Assert.Contains(BulkOrderProcessingDefaults.OrderNotePrefix + await _host.TextAsync(P + "VoidedOrderNote", Admin), await _host.GetNotesAsync(id));
    }

    [Fact]
    public async Task ChangeOrderStatusSelected_ChangesTheStatusAndWritesTheNote_OnlyWhenItDiffers()
    {
        var id = await _host.PlaceOrderAsync();
        // Both status texts are taken before the change, because the expected message and note
        // quote the old and the new localized status.
        var previous = await EnumTextAsync((await _host.GetOrderAsync(id)).OrderStatus);
        var complete = await EnumTextAsync(OrderStatus.Complete);

        var result = SingleResult(await _host.PostJsonAsync(Actions + "ChangeOrderStatusSelected",
            ("selectedIds", id), ("orderStatusId", (int)OrderStatus.Complete)));

        Assert.Equal((int)BulkResult.Success, result.GetProperty("ResultId").GetInt32());
        Assert.Equal(await _host.TextAsync(P + "OrderStatusChanged", previous, complete), result.GetProperty("Message").GetString());
        Assert.Equal(OrderStatus.Complete, (await _host.GetOrderAsync(id)).OrderStatus);
        Assert.Contains(BulkOrderProcessingDefaults.OrderNotePrefix + await _host.TextAsync(P + "OrderStatusChangedOrderNote", previous, complete, Admin),
            await _host.GetNotesAsync(id));

        // The same status a second time is Skipped with its own message and no change.
        var again = SingleResult(await _host.PostJsonAsync(Actions + "ChangeOrderStatusSelected",
            ("selectedIds", id), ("orderStatusId", (int)OrderStatus.Complete)));
        Assert.Equal((int)BulkResult.Skipped, again.GetProperty("ResultId").GetInt32());
        Assert.Equal(await _host.TextAsync(P + "OrderStatusUnchanged", complete), again.GetProperty("Message").GetString());
    }

    [Fact]
    public async Task CheckoutWithAvsAndCvv2Codes_StoresThemOnTheOrder_WhenCaptureAtCheckoutIsOn()
    {
        //the gateway reads "AVSresult" as its AVS key, the plug-in's custom value names do not: only the checkout path can store these
        var gatewayOnly = new Dictionary<string, object> { ["AVSresult"] = "z", ["CVV2result"] = "n" };
        var id = await _host.PlaceOrderAsync(customValues: gatewayOnly);

        var attributes = await _host.OrderAttributesAsync(id);
        Assert.Equal("Z", attributes[BulkOrderProcessingDefaults.AvsCodeAttribute]);
        Assert.Equal("N", attributes[BulkOrderProcessingDefaults.Cvv2CodeAttribute]);
        // Lowercase "z" and "n" from the gateway are stored as "Z" and "N", with the source
        // recorded as Checkout.
        Assert.Equal(((int)AvsSource.Checkout).ToString(), attributes[BulkOrderProcessingDefaults.AvsSourceAttribute]);

        // With CaptureAvsAtCheckout off, the same checkout stores no AVS code.
        await UpdateSettingsAsync(settings => settings.CaptureAvsAtCheckout = false);
        try
        {
            var off = await _host.PlaceOrderAsync(customValues: gatewayOnly);
            Assert.False((await _host.OrderAttributesAsync(off)).ContainsKey(BulkOrderProcessingDefaults.AvsCodeAttribute));
        }
        finally
        {
            await UpdateSettingsAsync(settings => settings.CaptureAvsAtCheckout = true);
        }
    }

    #endregion

    #region Rules

    [Fact]
    public async Task BatchActions_RefuseEmptyOrOversizedSelectionsAndUnknownStatus_AndRunDuplicatesOnce()
    {
        var id = await _host.PlaceOrderAsync();
        var noOrder = await _host.TextAsync(P + "Filters.NoOrderSelected");

        // An empty selection and a selection of only non-positive ids get the same refusal.
        foreach (var selection in new[] { Array.Empty<object>(), [0, -3] })
        {
            var refused = await BatchAsync("CaptureSelected", selection);
            Assert.False(refused.GetProperty("success").GetBoolean());
            Assert.Equal(noOrder, refused.GetProperty("message").GetString());
        }

        // MaxOrdersPerRequest + 1 consecutive ids starting at this order; the count alone triggers
        // the refusal, so the other ids need not exist.
        var tooMany = await BatchAsync("CaptureSelected", Enumerable.Range(id, BulkOrderProcessingDefaults.MaxOrdersPerRequest + 1).Cast<object>().ToArray());
        Assert.Equal(await _host.TextAsync(P + "Filters.MaxOrdersPerRequest"), tooMany.GetProperty("message").GetString());

        var unknownStatus = await _host.PostJsonAsync(Actions + "ChangeOrderStatusSelected", ("selectedIds", id), ("orderStatusId", 99));
        Assert.False(unknownStatus.GetProperty("success").GetBoolean());
        Assert.Equal(await _host.TextAsync(P + "Fail.InvalidOrderStatus"), unknownStatus.GetProperty("message").GetString());
        // The order was the first id of the oversized capture request, so its Authorized status
        // shows that the refused request captured nothing.
        Assert.Equal(PaymentStatus.Authorized, (await _host.GetOrderAsync(id)).PaymentStatus);

        // The same id twice and a 0 give exactly one result and one plug-in note, so duplicates
        // are captured once and 0 is dropped.
        var duplicates = await BatchAsync("CaptureSelected", id, id, 0);
        Assert.Equal((int)BulkResult.Success, SingleResult(duplicates).GetProperty("ResultId").GetInt32());
        Assert.Single(await _host.GetNotesAsync(id), note => note.StartsWith(BulkOrderProcessingDefaults.OrderNotePrefix));
    }

    [Fact]
    public async Task Vendor_IsRefusedThePageTheGridAndTheActions()
    {
        var id = await _host.PlaceOrderAsync();
        await SetAdminVendorAsync(true);
        try
        {
            var page = await _host.CreateClient().GetAsync(Actions + "Payments");
            // The page itself answers 403, while the grid and the actions below answer with JSON
            // that carries the access-denied text.
            Assert.Equal(HttpStatusCode.Forbidden, page.StatusCode);

            var denied = await _host.TextAsync("Admin.AccessDenied.Description");
            foreach (var json in new[] { await _host.PostJsonAsync(Actions + "PaymentList"), await BatchAsync("CaptureSelected", id) })
            {
                Assert.False(json.GetProperty("success").GetBoolean());
                Assert.Equal(denied, json.GetProperty("message").GetString());
            }
            // The refused capture left the order unpaid.
            Assert.Equal(PaymentStatus.Authorized, (await _host.GetOrderAsync(id)).PaymentStatus);
        }
        finally
        {
            await SetAdminVendorAsync(false);
        }
    }

    private Task SetAdminVendorAsync(bool vendor) => WithAsync(async services =>
    {
        var customers = services.GetRequiredService<IRepository<Customer>>();
        var admin = await customers.Table.Where(customer => customer.Email == Admin).FirstOrDefaultAsync();
        var vendors = services.GetRequiredService<IRepository<Vendor>>();
        // A new empty Vendor row supplies an id for the admin to point at; a VendorId of 0 makes
        // the admin a non-vendor again.
        if (vendor)
        {
            var row = new Vendor();
            await vendors.InsertAsync(row);
            admin.VendorId = row.Id;
        }
        else
            admin.VendorId = 0;
        await customers.UpdateAsync(admin);
        return true;
    });

    [Fact]
    public async Task MissingOrDeletedOrders_AreSkippedAsNotFound()
    {
        var deleted = await _host.PlaceOrderAsync();
        await ChangeOrderAsync(deleted, order => order.Deleted = true);
        var notFound = await _host.TextAsync(P + "NotFound");

        // int.MaxValue is taken as an id that no order has.
        var captured = await BatchAsync("CaptureSelected", int.MaxValue, deleted);
        var voided = await BatchAsync("VoidSelected", deleted);

        foreach (var result in captured.GetProperty("Results").EnumerateArray().Concat(voided.GetProperty("Results").EnumerateArray()))
        {
            Assert.Equal((int)BulkResult.Skipped, result.GetProperty("ResultId").GetInt32());
            Assert.Equal(notFound, result.GetProperty("Message").GetString());
        }
        // Three results in all: two from the capture, one from the void, each Skipped as NotFound.
        Assert.Equal(3, captured.GetProperty("Results").GetArrayLength() + voided.GetProperty("Results").GetArrayLength());
        Assert.Equal(PaymentStatus.Authorized, (await _host.GetOrderAsync(deleted)).PaymentStatus);
    }

    [Theory]
    [InlineData(OrderStatus.Cancelled, PaymentStatus.Authorized, "Payments.CardStandIn", "StateCancelled")]
    [InlineData(OrderStatus.Processing, PaymentStatus.Paid, "Payments.CardStandIn", "AlreadyPaid")]
    [InlineData(OrderStatus.Processing, PaymentStatus.Voided, "Payments.CardStandIn", "VoidedState")]
    [InlineData(OrderStatus.Pending, PaymentStatus.Pending, "Payments.CardStandIn", "NotCapture")]
    [InlineData(OrderStatus.Processing, PaymentStatus.Authorized, "Payments.NoCaptureMethod", "CannotCapture")]
    public async Task CaptureSelected_IsRefusedInEachBlockingState(OrderStatus orderStatus, PaymentStatus paymentStatus, string method, string reason)
    {
        var id = await _host.PlaceOrderAsync();
        await ChangeOrderAsync(id, order =>
        {
            order.OrderStatus = orderStatus;
            order.PaymentStatus = paymentStatus;
            order.PaymentMethodSystemName = method;
        });
        // Most reasons are a plain resource. NotCapture quotes the payment status text, and
        // CannotCapture nests the "not supported" capture-state text.
        var expected = reason switch
        {
            "NotCapture" => await _host.TextAsync(P + reason, await EnumTextAsync(paymentStatus)),
            "CannotCapture" => await _host.TextAsync(P + reason, await _host.TextAsync(P + "GetCaptureState.NoCapture.NotSupported")),
            _ => await _host.TextAsync(P + reason)
        };

        var result = SingleResult(await BatchAsync("CaptureSelected", id));

        Assert.Equal((int)BulkResult.Skipped, result.GetProperty("ResultId").GetInt32());
        Assert.Equal(expected, result.GetProperty("Message").GetString());
        // A refused capture leaves the payment status as it was set.
        Assert.Equal(paymentStatus, (await _host.GetOrderAsync(id)).PaymentStatus);
    }

    [Fact]
    public async Task CaptureDeclinedByTheGateway_KeepsTheLastErrorSkipsTheApprovalAndMarksTheRowBad()
    {
        var tag = NewTag();
        // The IP and billing city match, so the Bad verdict asserted below comes from the failed
        // capture alone.
        var id = await _host.PlaceOrderAsync(email: $"{tag}@example.com", ip: CityIp, city: IpCity.Value.City.Name, card: DeclinedCard);

        var result = SingleResult(await BatchAsync("CaptureSelected", id));

        Assert.Equal((int)BulkResult.Declined, result.GetProperty("ResultId").GetInt32());
        // The gateway's own text is wrapped in the plug-in's CaptureDeclined message and also kept
        // as the last capture error.
        Assert.Equal(await _host.TextAsync(P + "CaptureDeclined", "The card was declined."), result.GetProperty("Message").GetString());
        Assert.Equal(PaymentStatus.Authorized, (await _host.GetOrderAsync(id)).PaymentStatus);
        var attributes = await _host.OrderAttributesAsync(id);
        Assert.Equal("The card was declined.", attributes[BulkOrderProcessingDefaults.LastCaptureErrorAttribute]);
        Assert.False(attributes.ContainsKey(BulkOrderProcessingDefaults.ApprovedOnAttribute));

        var row = Row(await RowsAsync(tag), id);
        Assert.Equal("The card was declined.", row.GetProperty("LastCaptureError").GetString());
        Assert.Equal((int)PaymentVerdict.Bad, row.GetProperty("VerdictId").GetInt32());
        Assert.Equal(await _host.TextAsync(P + "PaymentReview.Bad", await _host.TextAsync(P + "Dialog.CaptureFailedPrepayment")),
            row.GetProperty("VerdictText").GetString());
    }

    /// <summary>
    /// AVS hold and match codes, zip mismatch (none for a ZIP+4 of the same zip or a missing zip) and IP state mismatch as the grid row and its verdict show them
    /// (a failed capture: see the declined capture test; an IP country mismatch: the grid test)
    /// </summary>
    [Theory]
    [InlineData("hold", "B", CityIp, null, null, PaymentVerdict.Bad, 0)]
    [InlineData("match without IP", "X", "10.0.0.1", null, null, PaymentVerdict.GoodAvs, 0)]
    [InlineData("other code, addresses match", "N", CityIp, null, null, PaymentVerdict.GoodAddresses, 0)]
    [InlineData("no code, no IP", "", "10.0.0.1", null, null, PaymentVerdict.Unknown, 0)]
    [InlineData("zip mismatch", "Y", CityIp, null, "10002", PaymentVerdict.GoodAvsAndAddresses, 0)]
    [InlineData("ZIP+4 of the same zip", "Y", CityIp, null, "10001-1234", PaymentVerdict.GoodAvsAndAddresses, 0)]
    [InlineData("no shipping zip", "Y", CityIp, null, "", PaymentVerdict.GoodAvsAndAddresses, 0)]
    [InlineData("IP state mismatch", "Y", CityIp, "CA", null, PaymentVerdict.GoodAvsAndAddresses, 1)]
    public async Task PaymentRow_ShowsTheReviewRules(string rule, string avs, string ip, string state, string shipZip, PaymentVerdict verdict, int ipMismatch)
    {
        await WaitForCityDatabaseAsync();
        // Makes B a hold code for these cases; the filter test sets the same value.
        await UpdateSettingsAsync(settings => settings.AvsHoldCodes = "B");
        var tag = NewTag();
        var id = await _host.PlaceOrderAsync(email: $"{tag}@example.com", avs: avs, cvv2: "", ip: ip,
            state: state ?? IpCity.Value.MostSpecificSubdivision.IsoCode, city: IpCity.Value.City.Name, shipZip: shipZip);

        var row = Row(await RowsAsync(tag), id);

        // Assert.True carries the rule name and the whole row, which Assert.Equal would not show.
        Assert.True((int)verdict == row.GetProperty("VerdictId").GetInt32(), $"{rule}: {row}");
        Assert.Equal(rule == "hold", row.GetProperty("AvsHold").GetBoolean());
        // Only 10002 counts as a zip mismatch: a ZIP+4 of the same zip and an empty shipping zip
        // do not. The mismatch leaves the verdict and the notes unchanged, as the default branch
        // checks.
        Assert.Equal(rule == "zip mismatch", row.GetProperty("ZipMismatch").GetBoolean());
        Assert.Equal(ipMismatch, row.GetProperty("IpMismatch").GetInt32());
        var notes = row.GetProperty("VerdictNotes").EnumerateArray().Select(note => note.GetString()).ToList();
        // The AVS code with its localized enum text, as the hold verdict and the "other code" note
        // quote it.
        var avsInfo = await _host.TextAsync(P + "Dialog.AvsInfo", avs, await _host.TextAsync($"Enums.Nop.Core.Domain.Orders.AvsResult.{avs}"));
        switch (rule)
        {
            case "hold":
                Assert.Equal(await _host.TextAsync(P + "PaymentReview.Bad", avsInfo), row.GetProperty("VerdictText").GetString());
                break;
            case "other code, addresses match":
                Assert.Equal([avsInfo], notes);
                break;
            case "IP state mismatch":
                var city = IpCity.Value;
                Assert.Contains(await _host.TextAsync(P + "PaymentReview.IpAddressAndBillingAddressMismatch",
                    $"{city.City.Name}, {city.MostSpecificSubdivision.IsoCode}", $"{city.City.Name}, CA"), notes);
                break;
            default:
                Assert.Empty(notes);
                break;
        }
    }

    /// <summary>
    /// Orders without checkout codes: the grid finds them in the custom values, else the transaction results, else the notes
    /// </summary>
    [Theory]
    [InlineData(true, true, "A", "M", AvsSource.CustomValues)]
    [InlineData(false, true, "B", "N", AvsSource.TransactionResult)]
    [InlineData(false, false, "E", "P", AvsSource.OrderNote)]
    public async Task AvsAndCvv2Codes_AreFoundInCustomValuesThenTransactionResultsThenNotes(bool customValues, bool transactionResult,
        string avs, string cvv2, AvsSource source)
    {
        var tag = NewTag();
        // Placed without custom values, so the codes can only come from the values set below.
        var id = await _host.PlaceOrderAsync(email: $"{tag}@example.com", customValues: new());
        var values = new CustomValues
        {
            new() { Name = "AVS Result", Value = "A" },
            new() { Name = "CVV2 Result", Value = "M" }
        };
        await ChangeOrderAsync(id, order =>
        {
            order.CustomValuesXml = customValues ? values.SerializeToXml() : null;
            // Each source carries different codes: custom values A/M, the transaction result B/N,
            // and the note E/P. The expected pair therefore shows which source was used.
            order.AuthorizationTransactionResult = transactionResult ? "Approved. AVS: B, CVV2: N" : "Approved";
        });
        await WithAsync(async services =>
        {
            await services.GetRequiredService<IRepository<OrderNote>>().InsertAsync(
                new OrderNote { OrderId = id, Note = "Gateway answer AVS=E CVV2=P", CreatedOnUtc = DateTime.UtcNow });
            return true;
        });

        var row = Row(await RowsAsync(tag), id);

        Assert.Equal(avs, row.GetProperty("AvsCode").GetString());
        Assert.Equal(cvv2, row.GetProperty("Cvv2Code").GetString());
        // Loading the grid records which source the codes came from as an order attribute.
        Assert.Equal(((int)source).ToString(), (await _host.OrderAttributesAsync(id))[BulkOrderProcessingDefaults.AvsSourceAttribute]);
    }

    [Fact]
    public async Task PaymentList_FiltersByAvsHoldAvsCodeNoCodeAndPaymentSource()
    {
        await UpdateSettingsAsync(settings => settings.AvsHoldCodes = "B");
        var tag = NewTag();
        var hold = await _host.PlaceOrderAsync(email: $"{tag}@example.com", customValues: new() { ["AVS result"] = "B", ["Payment source"] = "PHONE: 5551234" });
        var match = await _host.PlaceOrderAsync(email: $"{tag}@example.com", avs: "Y");
        var none = await _host.PlaceOrderAsync(email: $"{tag}@example.com", customValues: new());

        Assert.Equal([hold], Ids(await RowsAsync(tag, ("AvsFilter", BulkOrderProcessingDefaults.AvsHoldFilterValue))));
        // A lowercase "y" still finds the order placed with Y.
        Assert.Equal([match], Ids(await RowsAsync(tag, ("AvsFilter", BulkOrderProcessingDefaults.AvsFilterPrefix + "y"))));
        // The "none" value in the AVS filter finds the order that has no codes.
        Assert.Equal([none], Ids(await RowsAsync(tag, ("AvsFilter", BulkOrderProcessingDefaults.PaymentSourceNone))));
        Assert.Equal([hold], Ids(await RowsAsync(tag, ("PaymentSource", BulkOrderProcessingDefaults.PaymentSourceFilterPrefix + "PHONE"))));
        // The "none" payment source finds both orders that carry no payment source. The ids are in
        // placement order because later orders get higher ids.
        Assert.Equal([match, none], Ids(await RowsAsync(tag, ("PaymentSource", BulkOrderProcessingDefaults.PaymentSourceNone))));
    }

    #endregion
}
