/*
 * Integration tests that drive the bulk order processing plug-in through a running admin site, its
 * database and its resource file. A static helper class holds the shared keys, the endpoint list
 * and the HTTP and query helpers. One fixture host is shared per test class, so tests that change
 * settings, preferences, stock or permissions restore them in a finally block. A trial-expired
 * class moves the stored trial start back before each test. Install, update and migration tests
 * each use a separate host, and several of them use a temporary SQLite file that is deleted
 * afterwards.
 */
using System.Globalization;
using System.Net;
using System.Text.Encodings.Web;
using System.Xml.Linq;
using MaxMind.GeoIP2;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Configuration;
using Xunit;

namespace BulkOrderProcessing.Tests;

/// <summary>
/// What the plug-in tests share: resources, settings and requests without following redirects
/// </summary>
internal static class Plugin
{
    public const string SystemName = "Misc.BulkOrderProcessing";
    public const string ProcessOrders = "MelveVo.BulkOrderProcessing.ProcessOrders";
    /// <summary>
    /// setting key for the trial start; the expired-licence tests write it in the round-trip "o"
    /// format.
    /// </summary>
    public const string TrialStartKey = "MelveVo.BulkOrderProcessing.TrialStartedOnUtc";
    /// <summary>
    /// name of the admin preference that collapses the order card body; the card test saves it as
    /// true and resets it to false.
    /// </summary>
    public const string HideOrderBlock = "MelveVo.BulkOrderProcessing.HideOrderBlock";
    public const string Settings = "/Admin/BulkOrderProcessingSettings/";
    /// <summary>
    /// the text the tests expect inside the trial-renewal and serial-number error messages when the
    /// licence server refuses a request.
    /// </summary>
    public const string Refusal = "The licence server refused the request.";

    /// <summary>
    /// pages render resource text HTML-encoded, so expected strings are encoded the same way before
    /// any Contains check against markup.
    /// </summary>
    public static string Html(string text) => HtmlEncoder.Default.Encode(text);

    /// <summary>
    /// writes through the setting service inside a service scope, so the running host sees the new
    /// value.
    /// </summary>
    public static Task SetAsync(this HostFactory host, string key, object value) =>
        host.WithServicesAsync(services => services.GetRequiredService<ISettingService>().SetSettingAsync(key, value));

    /// <summary>
    /// lower-cases the key before comparing because stored setting names are matched in lower case
    /// here; returns null when no row exists, which the update test relies on to prove a setting
    /// was removed.
    /// </summary>
    public static Task<string> SettingAsync(this HostFactory host, string key) =>
        host.WithServicesAsync(services => services.GetRequiredService<IRepository<Setting>>().Table
            .Where(setting => setting.Name == key.ToLowerInvariant()).Select(setting => setting.Value).FirstOrDefaultAsync());

    /// <summary>
    /// the caller shapes the query, for example a Where filter or q =&gt; q for every row, and the
    /// rows are materialised inside the same service scope that owns the repository.
    /// </summary>
    public static Task<List<T>> RowsAsync<T>(this HostFactory host, Func<IQueryable<T>, IQueryable<T>> query) where T : Nop.Core.BaseEntity =>
        host.WithServicesAsync(services => query(services.GetRequiredService<IRepository<T>>().Table).ToListAsync());

    public static async Task<(HttpStatusCode Status, HttpResponseMessage Response)> SendNoRedirectAsync(this HostFactory host, HttpMethod method, string url)
    {
        // automatic redirects are off, so a 302 and its Location header reach the test instead of
        // the page it points to.
        var client = host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await client.SendAsync(new HttpRequestMessage(method, url));
        // the response is returned undisposed so callers can still read its headers and content.
        return (response.StatusCode, response);
    }

    /// <summary>
    /// The default text of a resource in the deployed resources file
    /// </summary>
    public static string DefaultResource(string key) =>
        XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "resources_en-US.xml")).Descendants("LocaleResource")
            .First(resource => (string)resource.Attribute("Name") == key).Element("Value")!.Value.Trim();

    /// <summary>
    /// Every action of the plug-in on one order (card approve/unapprove first), as the admin pages post them
    /// </summary>
    public static (string Url, (string, object)[] Fields)[] Actions(int id) =>
    [
        ("/Admin/BulkOrderProcessing/ApproveOrder", [("orderId", id)]),
        ("/Admin/BulkOrderProcessing/UnapproveOrder", [("orderId", id)]),
        ("/Admin/BulkOrderActions/CaptureSelected", [("selectedIds", id)]),
        ("/Admin/BulkOrderActions/VoidSelected", [("selectedIds", id)]),
        ("/Admin/BulkOrderActions/ShipSelected", [("selectedIds", id)]),
        ("/Admin/BulkOrderActions/ValidateAddressesSelected", [("selectedIds", id)]),
        ("/Admin/BulkOrderActions/ChangeOrderStatusSelected", [("selectedIds", id), ("orderStatusId", 20)]),
        ("/Admin/BulkOrderActions/PrintPdf", [("selectedIds", id), ("pdfTypeId", 1)]),
        ("/Admin/BulkOrderActions/AddShipmentPopup", [("orderId", id)]),
        ("/Admin/BulkOrderActions/AddShipment", [("OrderId", id)]),
        ("/Admin/BulkOrderActions/NotesPopup", [("orderId", id)]),
        ("/Admin/BulkOrderActions/SaveNotes", [("OrderId", id), ("Note", "note")]),
        ("/Admin/BulkOrderActions/AddressSuggestionsPopup", [("orderId", id)]),
        ("/Admin/BulkOrderActions/ApplyAddressSuggestion", [("orderId", id), ("index", 0)])
    ];
}

/// <summary>
/// A host on a database file the test names (kept across host starts; the test deletes it)
/// </summary>
public class OwnDatabaseHostFactory : HostFactory
{
    /// <summary>
    /// path of the SQLite file, supplied by the test that creates and later deletes it.
    /// </summary>
    private readonly string _path;

    public OwnDatabaseHostFactory(string path) => _path = path;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        // set after the base configuration, so this data source replaces any connection string the
        // base host set.
        builder.UseSetting("ConnectionStrings:Nop", $"Data Source={_path}");
    }
}

/// <summary>
/// The plug-in's own jobs in a store during its trial period and the rules they rest on
/// </summary>
public class PluginTests : IClassFixture<HostFactory>
{
    private readonly HostFactory _host;

    public PluginTests(HostFactory host) => _host = host;

    /// <summary>
    /// returns the order page markup from the card's id attribute up to the first script tag after
    /// it, so card assertions cannot match text elsewhere on the page.
    /// </summary>
    private async Task<string> CardAsync(int id)
    {
        var page = await _host.GetStringAsync($"/Admin/Order/Edit/{id}");
        var start = page.IndexOf($"id=\"bop-card-{id}\"", StringComparison.Ordinal);
        // fails with a clear message when the card is missing, instead of failing on a negative
        // slice index.
        Assert.True(start >= 0, "The order card is missing from the order page.");
        return page[start..page.IndexOf("<script>", start, StringComparison.Ordinal)];
    }

    [Fact]
    public async Task ApproveAndUnapprove_FromTheOrderCard()
    {
        var id = await _host.PlaceOrderAsync();
        // a freshly placed order has not been approved, so its card offers only the approve
        // endpoint.
        Assert.Contains("data-url=\"/Admin/BulkOrderProcessing/ApproveOrder\"", await CardAsync(id));

        var approve = await _host.PostJsonAsync("/Admin/BulkOrderProcessing/ApproveOrder", ("orderId", id));
        Assert.True(approve.GetProperty("success").GetBoolean(), approve.ToString());
        // the JSON message must equal the current resource text, not a hard-coded string.
        Assert.Equal(await _host.TextAsync("MelveVo.Plugin.Misc.BulkOrderProcessing.ModelMessages.ApproveSuccess"), approve.GetProperty("message").GetString());

        // the approver is expected to be the admin customer the client signs in as, stored as the
        // customer id in string form.
        var adminId = (await _host.RowsAsync<Customer>(q => q.Where(c => c.Email == "admin@example.com"))).Single().Id;
        var attributes = await _host.OrderAttributesAsync(id);
        Assert.Equal(adminId.ToString(), attributes["MelveVo.BulkOrderProcessing.ApprovedBy"]);
        Assert.True(attributes.ContainsKey("MelveVo.BulkOrderProcessing.ApprovedOn"));
        var card = await CardAsync(id);
        Assert.Contains(Plugin.Html(await _host.TextAsync("MelveVo.BulkOrderProcessing.Views.OrderCard.Approved")), card);
        Assert.Contains("data-url=\"/Admin/BulkOrderProcessing/UnapproveOrder\"", card);
        // once approved, the card swaps its button so the approve URL no longer appears anywhere
        // in the card.
        Assert.DoesNotContain("/Admin/BulkOrderProcessing/ApproveOrder", card);

        var unapprove = await _host.PostJsonAsync("/Admin/BulkOrderProcessing/UnapproveOrder", ("orderId", id));
        Assert.True(unapprove.GetProperty("success").GetBoolean(), unapprove.ToString());
        Assert.Equal(await _host.TextAsync("MelveVo.Plugin.Misc.BulkOrderProcessing.ModelMessages.UnApproveSucess"), unapprove.GetProperty("message").GetString());
        // unapproving removes the ApprovedOn attribute entirely rather than clearing its value.
        Assert.False((await _host.OrderAttributesAsync(id)).ContainsKey("MelveVo.BulkOrderProcessing.ApprovedOn"));
        card = await CardAsync(id);
        Assert.Contains(Plugin.Html(await _host.TextAsync("MelveVo.BulkOrderProcessing.Views.OrderCard.NotApproved")), card);
        Assert.Contains("data-url=\"/Admin/BulkOrderProcessing/ApproveOrder\"", card);

        // the order notes are read in id order; EndsWith allows any prefix the note carries before
        // the formatted resource text, which has the admin email filled in.
        var notes = (await _host.RowsAsync<OrderNote>(q => q.Where(note => note.OrderId == id).OrderBy(note => note.Id))).Select(note => note.Note).ToList();
        var approvedNote = await _host.TextAsync("MelveVo.BulkOrderProcessing.ApprovedOrderNote", "admin@example.com");
        var unapprovedNote = await _host.TextAsync("MelveVo.BulkOrderProcessing.UnapprovedOrderNote", "admin@example.com");
        Assert.Contains(notes, note => note.EndsWith(approvedNote));
        Assert.Contains(notes, note => note.EndsWith(unapprovedNote));
    }

    [Fact]
    public async Task OrderCard_OnTheOrderPage_HiddenAfterThePreferenceIsSaved()
    {
        // the AVS and CVV2 codes given when the order is placed are echoed in bold on the card.
        var id = await _host.PlaceOrderAsync(avs: "N", cvv2: "M");
        var card = await CardAsync(id);
        Assert.Contains("<b>N</b>", card);
        Assert.Contains("<b>M</b>", card);
        Assert.Contains("<div class=\"bop-body\">", card);
        Assert.Contains($">{Plugin.Html(await _host.TextAsync("MelveVo.BulkOrderProcessing.Views.OrderCard.Hide"))}</button>", card);

        try
        {
            // the preference endpoint answers with a JSON Result flag, not the success/message
            // shape used by the plug-in actions.
            var saved = await _host.PostJsonAsync("/Admin/Preferences/SavePreference", ("name", Plugin.HideOrderBlock), ("value", true));
            Assert.True(saved.GetProperty("Result").GetBoolean());

            card = await CardAsync(id);
            // with the preference saved, the body is still rendered but hidden, and the toggle
            // button shows the Show text.
            Assert.Contains("<div class=\"bop-body\" style=\"display: none\">", card);
            Assert.Contains($">{Plugin.Html(await _host.TextAsync("MelveVo.BulkOrderProcessing.Views.OrderCard.Show"))}</button>", card);
        }
        finally
        {
            // reset in finally because the host is shared and later card assertions expect the
            // body to be visible.
            await _host.PostJsonAsync("/Admin/Preferences/SavePreference", ("name", Plugin.HideOrderBlock), ("value", false));
        }
    }

    [Fact]
    public async Task Configuration_ShowAndSave()
    {
        var page = await _host.GetStringAsync(Plugin.Settings + "Configure");
        // the default hold codes appear in the settings form, HTML-encoded as the page renders
        // them.
        Assert.Contains($"value=\"{Plugin.Html("CVV/CVV2 NO MATCH,NO AVS DATA")}\"", page);
        Assert.Contains("id=\"Enabled\" name=\"Enabled\" value=\"true\" checked=\"checked\"", page);
        Assert.Contains(Plugin.Html(await _host.TextAsync("Enums.MelveVo.Plugin.Misc.BulkOrderProcessing.LicenseStatus.Unregistered")), page);
        // a snapshot of the settings, saved back in finally so the edits below do not leak into
        // other tests on the shared host.
        var original = await _host.WithServicesAsync(services => services.GetRequiredService<ISettingService>().LoadSettingAsync<MelveVo.Plugin.Misc.BulkOrderProcessing.BulkOrderProcessingSettings>());

        try
        {
            // the codes are normalised on save: " n , Y,n" is trimmed, upper-cased and
            // de-duplicated in first-seen order to N,Y, and "y, x" becomes Y,X.
            var (status, body) = await _host.PostAsync(Plugin.Settings + "Configure", ("Enabled", true), ("AvsHoldCodes", " n , Y,n"),
                ("AvsMatchCodes", "y, x"), ("FlagIpCountryMismatch", false), ("FlagIpStateMismatch", true), ("showDebugInfo", false), ("SerialNumber", ""));
            // saving re-renders the configure page with a confirmation instead of redirecting.
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains(Plugin.Html(await _host.TextAsync("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Configuration.Updated")), body);
            Assert.Contains("id=\"AvsHoldCodes\" name=\"AvsHoldCodes\" value=\"N,Y\"", body);
            Assert.Equal("N,Y", await _host.SettingAsync("bulkorderprocessingsettings.avsholdcodes"));
            Assert.Equal("Y,X", await _host.SettingAsync("bulkorderprocessingsettings.avsmatchcodes"));
            // compared ignoring case because the stored boolean text may be cased either way.
            Assert.Equal("False", await _host.SettingAsync("bulkorderprocessingsettings.flagipcountrymismatch"), ignoreCase: true);
        }
        finally
        {
            await _host.WithServicesAsync(services => services.GetRequiredService<ISettingService>().SaveSettingAsync(original));
        }
    }

    [Fact]
    public async Task RestoreDefaultResources_BringsChangedAndDeletedRowsBack()
    {
        // one resource has its text changed and another is deleted, to check that the restore
        // handles both kinds of damage.
        const string changed = "MelveVo.BulkOrderProcessing.NotApproved", deleted = "MelveVo.BulkOrderProcessing.AlreadyApproved";
        await _host.WithServicesAsync(async services =>
        {
            var repository = services.GetRequiredService<IRepository<LocaleStringResource>>();
            var row = await repository.Table.Where(resource => resource.ResourceName == changed).FirstOrDefaultAsync();
            row.ResourceValue = "Changed by the admin";
            await repository.UpdateAsync(row);
            await repository.DeleteAsync(resource => resource.ResourceName == deleted);
        });
        var id = await _host.PlaceOrderAsync();
        // unapproving an order that was never approved answers with the NotApproved resource, so
        // the message shows which text is live right now.
        var before = await _host.PostJsonAsync("/Admin/BulkOrderProcessing/UnapproveOrder", ("orderId", id));
        Assert.Equal("Changed by the admin", before.GetProperty("message").GetString());

        var (status, body) = await _host.PostAsync(Plugin.Settings + "RestoreDefaultResources");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains(Plugin.Html(await _host.TextAsync("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Resources.Restored")), body);
        // after the restore both rows match the deployed file again, including the one that had
        // been deleted.
        Assert.Equal(Plugin.DefaultResource(changed), await _host.TextAsync(changed));
        Assert.Equal(Plugin.DefaultResource(deleted), await _host.TextAsync(deleted));
        var after = await _host.PostJsonAsync("/Admin/BulkOrderProcessing/UnapproveOrder", ("orderId", id));
        // the same request now returns the default text, proving the restored row is the one being
        // read.
        Assert.Equal(Plugin.DefaultResource(changed), after.GetProperty("message").GetString());
    }

    [Fact]
    public async Task DownloadCityDatabase_ThroughTheDownloadStandIn_AndTheIpLookupUsesIt()
    {
        const string ip = "81.2.69.160";
        // the city database sits in the plug-in's own folder under the output directory.
        var file = Path.Combine(AppContext.BaseDirectory, "Plugins", Plugin.SystemName, "Databases");
        //hosts download the database in the background when they install the plug-in: let them finish first
        for (var wait = 0; wait < 300 && (!File.Exists(file) || Directory.GetFiles(Path.GetDirectoryName(file)!, "city.download.*").Any()); wait++)
            await Task.Delay(100);
        // deleting it means the assertions below can only pass on a file written by the download
        // request.
        File.Delete(file);

        var (status, response) = await _host.SendNoRedirectAsync(HttpMethod.Post, Plugin.Settings + "DownloadCityDatabase");

        // the download redirects back to the configure page rather than rendering a result.
        Assert.Equal(HttpStatusCode.Redirect, status);
        Assert.EndsWith(Plugin.Settings + "Configure", response.Headers.Location!.OriginalString);
        string city;
        // the reader is disposed before the order is placed so the file is not held open while the
        // host uses it.
        using (var downloaded = new DatabaseReader(file))
        {
            Assert.Contains("City", downloaded.Metadata.DatabaseType);
            city = downloaded.City(ip).City.Name;
        }
        Assert.False(string.IsNullOrEmpty(city));

        var id = await _host.PlaceOrderAsync(ip: ip);
        // the payment grid is paged like a data table; 50 rows from offset 0 are enough to include
        // the new order.
        var grid = await _host.PostJsonAsync("/Admin/BulkOrderActions/PaymentList", ("Start", 0), ("Length", 50), ("Draw", 1));
        var row = grid.GetProperty("Data").EnumerateArray().Single(item => item.GetProperty("Id").GetInt32() == id);
        // the IP location is expected to start with the city name followed by a comma, taken from
        // the same database.
        Assert.StartsWith(city + ", ", row.GetProperty("IpLocation").GetString());
    }

    [Fact]
    public async Task LogFile_WrittenWithDebugInfoOn_DownloadedAndCleared()
    {
        var id = await _host.PlaceOrderAsync();
        // clearing redirects, and with debug info off the approval writes nothing, so asking for
        // the log redirects too because there is no file to send.
        Assert.Equal(HttpStatusCode.Redirect, (await _host.SendNoRedirectAsync(HttpMethod.Post, Plugin.Settings + "ClearLogFile")).Status);
        await _host.PostJsonAsync("/Admin/BulkOrderProcessing/ApproveOrder", ("orderId", id));
        Assert.Equal(HttpStatusCode.Redirect, (await _host.SendNoRedirectAsync(HttpMethod.Get, Plugin.Settings + "GetLogFile")).Status);

        try
        {
            // with debug info on, plug-in actions are logged; it is turned off again in finally
            // because the host is shared.
            await _host.SetAsync("bulkorderprocessingsettings.showdebuginfo", true);
            var unapprove = await _host.PostJsonAsync("/Admin/BulkOrderProcessing/UnapproveOrder", ("orderId", id));
            Assert.True(unapprove.GetProperty("success").GetBoolean(), unapprove.ToString());

            var (status, response) = await _host.SendNoRedirectAsync(HttpMethod.Get, Plugin.Settings + "GetLogFile");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("text/plain", response.Content.Headers.ContentType!.MediaType);
            Assert.Equal("log.txt", response.Content.Headers.ContentDisposition!.FileName);
            // the log line names the order id and the approval removal made by the request just
            // above.
            Assert.Contains($"(id {id}) approval removed", await response.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.Redirect, (await _host.SendNoRedirectAsync(HttpMethod.Post, Plugin.Settings + "ClearLogFile")).Status);
            // once cleared, the log is gone again and the download falls back to a redirect.
            Assert.Equal(HttpStatusCode.Redirect, (await _host.SendNoRedirectAsync(HttpMethod.Get, Plugin.Settings + "GetLogFile")).Status);
        }
        finally
        {
            await _host.SetAsync("bulkorderprocessingsettings.showdebuginfo", false);
        }
    }

    [Fact]
    public async Task ExtendTrial_RefusedByTheLicenceServer_ShowsTheRefusal()
    {
        // the admin home is loaded first so the trial start is read only after that request has
        // run.
        await _host.GetStringAsync("/Admin");
        var trialStart = await _host.SettingAsync(Plugin.TrialStartKey);

        var (status, body) = await _host.PostAsync(Plugin.Settings + "ExtendTrial");

        Assert.Equal(HttpStatusCode.OK, status);
        // the refusal text is formatted into the TrialNotRenewed resource and shown as an error
        // notification on the settings page.
        Assert.Contains($"<li class=\"notification-error bulk-bad\">{Plugin.Html(await _host.TextAsync("MelveVo.BulkOrderProcessing.Licence.TrialNotRenewed", Plugin.Refusal))}</li>", body);
        // a refused extension leaves the stored trial start exactly as it was.
        Assert.Equal(trialStart, await _host.SettingAsync(Plugin.TrialStartKey));
    }

    [Fact]
    public async Task AdminMenu_LinksToPaymentsShipmentsAndConfiguration()
    {
        var page = await _host.GetStringAsync("/Admin");

        foreach (var (node, url, title) in new[]
                 {
                     ("Payments", "/Admin/BulkOrderActions/Payments", "Admin.Misc.BulkOrderProcessing.Payments"),
                     ("Shipments", "/Admin/BulkOrderActions/Shipments", "Admin.Misc.BulkOrderProcessing.Shipments"),
                     ("Configuration", "/Admin/BulkOrderProcessingSettings/Configure", "Admin.Misc.BulkOrderProcessing.Configuration")
                 })
            Assert.Matches($"data-system-name=\"Admin.Misc.BulkOrderProcessing.{node}\">\\s*<a href=\"{url}\">{System.Text.RegularExpressions.Regex.Escape(Plugin.Html(await _host.TextAsync(title)))}</a>", page);
    }

    [Fact]
    public async Task Install_SettingsResourcesAndWidget()
    {
        Assert.Equal("True", await _host.SettingAsync("bulkorderprocessingsettings.enabled"), ignoreCase: true);
        // the version setting is stored as a plain integer string.
        Assert.Equal("103", await _host.SettingAsync("bulkorderprocessingsettings.version"));
        Assert.Equal("CVV/CVV2 NO MATCH,NO AVS DATA", await _host.SettingAsync("bulkorderprocessingsettings.avsholdcodes"));
        // the active widget list is comma-separated, and the plug-in's system name must be one of
        // its entries.
        Assert.Contains(Plugin.SystemName, (await _host.SettingAsync("widgetsettings.activewidgetsystemnames")).Split(','));

        var names = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "resources_en-US.xml")).Descendants("LocaleResource")
            .Select(resource => (string)resource.Attribute("Name")).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var installed = (await _host.RowsAsync<LocaleStringResource>(q => q)).Select(resource => resource.ResourceName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // every name in the deployed file must be installed, compared ignoring case; extra rows in
        // the database do not fail the test.
        Assert.Empty(names.Except(installed));
    }

    [Fact]
    public async Task ProcessOrdersPermission_Provisioned_AndAnAdminWithoutItIsRefused()
    {
        // Single asserts there is exactly one permission record, one Administrators role and one
        // mapping between them.
        var permission = (await _host.RowsAsync<PermissionRecord>(q => q.Where(p => p.SystemName == Plugin.ProcessOrders))).Single();
        var admins = (await _host.RowsAsync<CustomerRole>(q => q.Where(r => r.SystemName == "Administrators"))).Single();
        var mapping = (await _host.RowsAsync<PermissionRecordCustomerRoleMapping>(q =>
            q.Where(m => m.PermissionRecordId == permission.Id && m.CustomerRoleId == admins.Id))).Single();
        var id = await _host.PlaceOrderAsync();

        // deleting the mapping takes the permission away from the admin role for the duration of
        // the try block.
        await _host.WithServicesAsync(services => services.GetRequiredService<IRepository<PermissionRecordCustomerRoleMapping>>().DeleteAsync(mapping));
        try
        {
            var (status, _) = await _host.PostAsync("/Admin/BulkOrderProcessing/ApproveOrder", ("orderId", id));
            // the action endpoint and the payments page both answer 403 Forbidden directly, with
            // no redirect to a login or access page.
            Assert.Equal(HttpStatusCode.Forbidden, status);
            Assert.Equal(HttpStatusCode.Forbidden, (await _host.SendNoRedirectAsync(HttpMethod.Get, "/Admin/BulkOrderActions/Payments")).Status);
            // the refused request must leave the order unapproved.
            Assert.False((await _host.OrderAttributesAsync(id)).ContainsKey("MelveVo.BulkOrderProcessing.ApprovedOn"));
        }
        finally
        {
            // a new mapping row is inserted to restore the permission, since the shared host's
            // other tests need it.
            await _host.WithServicesAsync(services => services.GetRequiredService<IRepository<PermissionRecordCustomerRoleMapping>>()
                .InsertAsync(new PermissionRecordCustomerRoleMapping { PermissionRecordId = permission.Id, CustomerRoleId = admins.Id }));
        }
    }

    [Fact]
    public async Task Rule_PluginDisabled_EveryActionRefusedWithTheDisabledMessage_AndNoCard()
    {
        var id = await _host.PlaceOrderAsync();
        // the card endpoints and the bulk endpoints use different disabled messages.
        var cardMessage = await _host.TextAsync("Admin.Plugins.Misc.BulkOrderProcessing.PluginNotEnabled");
        var actionsMessage = await _host.TextAsync("MelveVo.BulkOrderProcessing.Fail.PluginDisabled");

        await _host.SetAsync("bulkorderprocessingsettings.enabled", false);
        try
        {
            foreach (var (url, fields) in Plugin.Actions(id))
            {
                var answer = await _host.PostJsonAsync(url, fields);
                Assert.False(answer.GetProperty("success").GetBoolean(), url);
                // the message is chosen by the URL: the ApproveOrder URL contains
                // /BulkOrderProcessing/ and expects the card message, while
                // /Admin/BulkOrderActions/ShipSelected expects the bulk-action message.
                Assert.Equal(url.Contains("/BulkOrderProcessing/") ? cardMessage : actionsMessage, answer.GetProperty("message").GetString());
            }

            // with the plug-in disabled, the order page carries no card markup at all.
            Assert.DoesNotContain("bop-card", await _host.GetStringAsync($"/Admin/Order/Edit/{id}"));
            Assert.False((await _host.OrderAttributesAsync(id)).ContainsKey("MelveVo.BulkOrderProcessing.ApprovedOn"));
        }
        finally
        {
            await _host.SetAsync("bulkorderprocessingsettings.enabled", true);
        }
    }

    [Fact]
    public async Task Rule_StockShortage_BlocksApprove()
    {
        var id = await _host.PlaceOrderAsync(quantity: 2);
        // the product behind the order line, loaded once and reused by the local function below.
        var product = (await _host.RowsAsync<Product>(q => q.Where(p => p.Sku == "SKU-1"))).Single();

        // updates the tracked product in a new service scope so that each stock change is written
        // before the next request.
        async Task SetStockAsync(ManageInventoryMethod method, int quantity) => await _host.WithServicesAsync(async services =>
        {
            product.ManageInventoryMethod = method;
            product.StockQuantity = quantity;
            await services.GetRequiredService<IRepository<Product>>().UpdateAsync(product);
        });

        //the order took 2 of 1 left: the newest order is short by 1
        await SetStockAsync(ManageInventoryMethod.ManageStock, -1);
        try
        {
            var answer = await _host.PostJsonAsync("/Admin/BulkOrderProcessing/ApproveOrder", ("orderId", id));

            Assert.False(answer.GetProperty("success").GetBoolean());
            // the shortage line is formatted with the SKU and the missing quantity, then wrapped
            // in the StockShortage message.
            var shortage = await _host.TextAsync("MelveVo.BulkOrderProcessing.Shortage.Line", "SKU-1", 1);
            Assert.Equal(await _host.TextAsync("MelveVo.BulkOrderProcessing.StockShortage", shortage), answer.GetProperty("message").GetString());
            Assert.False((await _host.OrderAttributesAsync(id)).ContainsKey("MelveVo.BulkOrderProcessing.ApprovedOn"));
        }
        finally
        {
            // the product goes back to unmanaged stock so other orders on the shared host are not
            // blocked.
            await SetStockAsync(ManageInventoryMethod.DontManageStock, 0);
        }
    }

    [Fact]
    public async Task Rule_StockShortage_OfABundledItem_FallsOnTheNewestLineOnly()
    {
        // the order has two lines, BOX-A then BOX-B, so BOX-B is the newest line.
        var id = await _host.PlaceOrderAsync(skus: ["BOX-A", "BOX-B"]);
        await _host.WithServicesAsync(async services =>
        {
            //both boxes hold a candle, and the candles are overdrawn by 1
            var candle = new Product { Name = "Candle", Sku = "CANDLE", IsShipEnabled = true, ManageInventoryMethod = ManageInventoryMethod.ManageStock, StockQuantity = -1 };
            await services.GetRequiredService<IRepository<Product>>().InsertAsync(candle);
            // an attribute value tied to the candle product with quantity 1, so each line that
            // carries it draws one candle.
            var value = new ProductAttributeValue { AttributeValueType = AttributeValueType.AssociatedToProduct, AssociatedProductId = candle.Id, Quantity = 1 };
            await services.GetRequiredService<IRepository<ProductAttributeValue>>().InsertAsync(value);
            var items = services.GetRequiredService<IRepository<OrderItem>>();
            var lines = await items.Table.Where(item => item.OrderId == id).ToListAsync();
            // both lines get the same attribute XML pointing at that value, so both boxes hold one
            // candle each.
            lines.ForEach(item => item.AttributesXml = $"<Attributes><ProductAttribute ID=\"1\"><ProductAttributeValue><Value>{value.Id}</Value></ProductAttributeValue></ProductAttribute></Attributes>");
            await items.UpdateAsync(lines);
        });

        var answer = await _host.PostJsonAsync("/Admin/BulkOrderProcessing/ApproveOrder", ("orderId", id));

        // only one candle is missing, and the shortage is charged only to the newest line, BOX-B,
        // with a count of 1.
        var shortage = await _host.TextAsync("MelveVo.BulkOrderProcessing.Shortage.Line", "BOX-B", 1);
        Assert.Equal(await _host.TextAsync("MelveVo.BulkOrderProcessing.StockShortage", shortage), answer.GetProperty("message").GetString());
    }
}

/// <summary>
/// A store whose trial period is over (its trial start moved back 40 days): the licence system warning, the serial number and the licence rule
/// </summary>
public class PluginLicenceExpiredTests : IClassFixture<HostFactory>
{
    /// <summary>
    /// computed once per type, so every test instance writes the same start; for today D, the start
    /// is D-40, and the 30-day trial ended at D-10.
    /// </summary>
    private static readonly DateTime _trialStart = DateTime.UtcNow.Date.AddDays(-40);
    private readonly HostFactory _host;

    public PluginLicenceExpiredTests(HostFactory host)
    {
        _host = host;
        // xUnit builds a new instance for each test, so the trial start is rewritten on the shared
        // host before every test; the constructor cannot await, so it blocks.
        _host.SetAsync(Plugin.TrialStartKey, _trialStart.ToString("o", CultureInfo.InvariantCulture)).GetAwaiter().GetResult();
    }

    private Task<string> TrialExpiredMessageAsync() =>
        _host.TextAsync("MelveVo.BulkOrderProcessing.Licence.TrialExpired", _trialStart.AddDays(30).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

    [Fact]
    public async Task LicenceSystemWarning_OnceTheTrialIsOver()
    {
        var page = await _host.GetStringAsync("/Admin");

        // the search is limited to the system warnings block, from its id to the first closing
        // list tag after it.
        var warnings = page[page.IndexOf("id=\"system-warnings\"", StringComparison.Ordinal)..];
        Assert.Contains(await TrialExpiredMessageAsync(), warnings[..warnings.IndexOf("</ul>", StringComparison.Ordinal)]);
    }

    [Fact]
    public async Task SerialNumber_ShowsTheLicenceServerRefusal_AndUnblocksNothing()
    {
        // the serial number is sent with surrounding spaces to check that it is trimmed before
        // being stored.
        var (status, body) = await _host.PostAsync(Plugin.Settings + "Configure", ("Enabled", true), ("AvsHoldCodes", "N"), ("AvsMatchCodes", "Y"),
            ("FlagIpCountryMismatch", true), ("FlagIpStateMismatch", true), ("showDebugInfo", false), ("SerialNumber", " SERIAL-0001 "));

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("SERIAL-0001", await _host.SettingAsync("bulkorderprocessingsettings.serialnumber"));
        // the refusal is shown on the page while the licence status stays at trial expired, so the
        // serial does not unblock anything.
        Assert.Contains(Plugin.Html(await _host.TextAsync("MelveVo.BulkOrderProcessing.Licence.SerialRefused", Plugin.Refusal)), body);
        Assert.Contains(Plugin.Html(await _host.TextAsync("Enums.MelveVo.Plugin.Misc.BulkOrderProcessing.LicenseStatus.TrialExpired")), body);
    }

    [Fact]
    public async Task Rule_LicenceExpired_EveryActionRefused_PagesAndCardReadOnly()
    {
        var id = await _host.PlaceOrderAsync();
        var message = await TrialExpiredMessageAsync();

        foreach (var (url, fields) in Plugin.Actions(id))
        {
            var answer = await _host.PostJsonAsync(url, fields);
            Assert.False(answer.GetProperty("success").GetBoolean(), url);
            // StartsWith allows more text after the trial-expired message in the action answer.
            Assert.StartsWith(message, answer.GetProperty("message").GetString());
        }

        var actionsDisabled = Plugin.Html(await _host.TextAsync("MelveVo.BulkOrderProcessing.Views.Common.ActionsDisabled"));
        var payments = await _host.GetStringAsync("/Admin/BulkOrderActions/Payments");
        Assert.Contains(actionsDisabled, payments);
        // the bulk pages still render, but with a disabled-actions notice and disabled buttons.
        Assert.Contains("id=\"bulk-capture\" disabled=\"disabled\"", payments);
        var shipments = await _host.GetStringAsync("/Admin/BulkOrderActions/Shipments");
        Assert.Contains(actionsDisabled, shipments);
        Assert.Contains("id=\"bulk-ship\" disabled=\"disabled\"", shipments);

        var page = await _host.GetStringAsync($"/Admin/Order/Edit/{id}");
        Assert.Contains(Plugin.Html(await _host.TextAsync("MelveVo.BulkOrderProcessing.Views.OrderCard.ReadOnly")), page);
        // the card is rendered read-only, without any elements that carry the action class.
        Assert.DoesNotContain("class=\"bop-action\"", page);
        Assert.False((await _host.OrderAttributesAsync(id)).ContainsKey("MelveVo.BulkOrderProcessing.ApprovedOn"));
    }
}

/// <summary>
/// Install jobs in stores of their own: uninstall, update from an older version, and the migrations on a database with the legacy tables
/// </summary>
public class PluginInstallationTests
{
    /// <summary>
    /// a unique temporary file name per call; the N format gives 32 hex digits without hyphens.
    /// </summary>
    private static string NewDatabasePath() => Path.Combine(Path.GetTempPath(), $"bop-tests-{Guid.NewGuid():N}.db");

    private static void DeleteDatabase(string path)
    {
        // pooled SQLite connections can keep the file open, so the pools are cleared before the
        // file is deleted.
        SqliteConnection.ClearAllPools();
        File.Delete(path);
    }

    [Fact]
    public async Task Uninstall_RemovesSettingsResourcesWidgetAndPermission()
    {
        // a separate host, because uninstalling would break the shared fixtures.
        using var host = new HostFactory();
        var id = await host.PlaceOrderAsync();
        await host.GetStringAsync("/Admin");
        Assert.NotEmpty(await host.RowsAsync<LocaleStringResource>(q => q.Where(r => r.ResourceName.Contains("BulkOrderProcessing"))));
        var trialStart = await host.SettingAsync(Plugin.TrialStartKey);
        Assert.NotNull(trialStart);
        // a non-zero count shows that migrations were recorded, and the count must drop to zero
        // after uninstall.
        Assert.NotEqual(0L, Scalar(host.DatabasePath, "SELECT COUNT(*) FROM VersionInfo"));
        // a legacy lock table is created by hand to check that uninstall drops it.
        Scalar(host.DatabasePath, "CREATE TABLE Plugin_BulkOrderProcessing_Lock (Id INTEGER PRIMARY KEY)");

        var (status, body) = await host.PostAsync("/Admin/Plugin/Uninstall");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("not installed", body);
        Assert.Empty(await host.RowsAsync<Setting>(q => q.Where(s => s.Name.StartsWith("bulkorderprocessingsettings."))));
        Assert.Empty(await host.RowsAsync<LocaleStringResource>(q => q.Where(r => r.ResourceName.Contains("BulkOrderProcessing"))));
        Assert.DoesNotContain(Plugin.SystemName, (await host.SettingAsync("widgetsettings.activewidgetsystemnames") ?? string.Empty).Split(','));
        Assert.Empty(await host.RowsAsync<PermissionRecord>(q => q.Where(p => p.SystemName == Plugin.ProcessOrders)));
        // the trial start survives uninstall unchanged, while the other plug-in settings are
        // removed.
        Assert.Equal(trialStart, await host.SettingAsync(Plugin.TrialStartKey));
        Assert.DoesNotContain("bop-card", await host.GetStringAsync($"/Admin/Order/Edit/{id}"));
        Assert.Equal(0L, Scalar(host.DatabasePath, "SELECT COUNT(*) FROM sqlite_master WHERE name = $name", ("$name", "Plugin_BulkOrderProcessing_Lock")));
        Assert.Equal(0L, Scalar(host.DatabasePath, "SELECT COUNT(*) FROM VersionInfo"));
    }

    /// <summary>
    /// opens a fresh connection per call, binds the named parameters and returns the first column
    /// of the first row; SQLite COUNT comes back as a 64-bit integer, hence the 0L comparisons, and
    /// statements without rows return null.
    /// </summary>
    private static object Scalar(string path, string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new SqliteConnection($"Data Source={path}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }

    [Fact]
    public async Task UpdateFromAnOlderVersion_BackfillsSettings()
    {
        const string prefix = "bulkorderprocessingsettings.", obsolete = "MelveVo.BulkOrderProcessing.OrdersUrl", resource = "MelveVo.BulkOrderProcessing.NotApproved";
        const string legacyTask = "MelveVo.BulkOrderProcessing.Services.BulkOrderProcessingCheckTask";
        // settings deleted from the first host to mimic an older install; the update must add them
        // back with defaults.
        var backfilled = new[] { "approveoncapture", "flagipstatemismatch", "avsmatchcodes", "paymentsourcecustomvaluenames" };
        var path = NewDatabasePath();
        try
        {
            // the first host builds the database; disposing it before the second host starts means
            // the update runs on the second start.
            using (var older = new OwnDatabaseHostFactory(path))
            {
                await older.WithServicesAsync(async services =>
                {
                    var settings = services.GetRequiredService<IRepository<Setting>>();
                    // Contains over the prefixed names becomes one delete of all four rows.
                    await settings.DeleteAsync(s => backfilled.Select(name => prefix + name).Contains(s.Name));
                    var settingService = services.GetRequiredService<ISettingService>();
                    // the stored version numbers are set back to mark the install as older, along
                    // with an obsolete setting, a legacy schedule task and an edited resource the
                    // update must handle.
                    await settingService.SetSettingAsync(prefix + "version", 101);
                    await settingService.SetSettingAsync($"Host.InstalledPlugins.{Plugin.SystemName}.Version", "1.01");
                    await settingService.SetSettingAsync(obsolete, "https://example.invalid/orders");
                    await services.GetRequiredService<IRepository<ScheduleTask>>().InsertAsync(new ScheduleTask { Type = legacyTask });
                    var resources = services.GetRequiredService<IRepository<LocaleStringResource>>();
                    var row = await resources.Table.Where(r => r.ResourceName == resource).FirstOrDefaultAsync();
                    row.ResourceValue = "Text of the older version";
                    await resources.UpdateAsync(row);
                });
            }

            using var updated = new OwnDatabaseHostFactory(path);
            // the client itself is unused; creating it starts the host and so runs the update.
            updated.CreateClient();

            Assert.Equal("True", await updated.SettingAsync(prefix + "approveoncapture"), ignoreCase: true);
            Assert.Equal("True", await updated.SettingAsync(prefix + "flagipstatemismatch"), ignoreCase: true);
            // the backfilled match codes get their default list rather than an empty value.
            Assert.Equal("Y,X,D,M,F", await updated.SettingAsync(prefix + "avsmatchcodes"));
            Assert.Equal("Payment source", await updated.SettingAsync(prefix + "paymentsourcecustomvaluenames"));
            Assert.Equal("103", await updated.SettingAsync(prefix + "version"));
            Assert.Equal("1.03", await updated.SettingAsync($"Host.InstalledPlugins.{Plugin.SystemName}.Version"));
            // the update removes the obsolete setting, the legacy task type, and the edited
            // resource text, which returns to the deployed default.
            Assert.Null(await updated.SettingAsync(obsolete));
            Assert.Empty(await updated.RowsAsync<ScheduleTask>(q => q.Where(t => t.Type == legacyTask)));
            Assert.Equal(Plugin.DefaultResource(resource), await updated.TextAsync(resource));
        }
        finally
        {
            DeleteDatabase(path);
        }
    }

    [Fact]
    public async Task Migrations_DropTheLegacyTables_AndMoveLegacyOrderStatesToGenericAttributes()
    {
        // legacy tables created before any host runs; all of them must be gone afterwards.
        string[] tables = ["BulkOrderProcessing_OrderState", "Plugin_BulkOrderProcessing_Lock", "Plugin_BulkOrderProcessing_Log", "BulkOrderProcessing_PrintQueue"];
        var path = NewDatabasePath();
        try
        {
            using (var connection = new SqliteConnection($"Data Source={path}"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                // order 501 gets a fully filled state row, while order 502 gets only zeros and
                // nulls.
                command.CommandText =
                    "CREATE TABLE BulkOrderProcessing_OrderState (Id INTEGER PRIMARY KEY AUTOINCREMENT, OrderId INTEGER NOT NULL, Approved INTEGER NOT NULL, " +
                    "ApprovedOnUtc TEXT NULL, ApprovedByCustomerId INTEGER NOT NULL, AvsCode TEXT NULL, Cvv2Code TEXT NULL, AvsSourceId INTEGER NOT NULL, " +
                    "LastCaptureError TEXT NULL, UpdatedOnUtc TEXT NOT NULL);" +
                    "CREATE TABLE Plugin_BulkOrderProcessing_Lock (Id INTEGER PRIMARY KEY);" +
                    "CREATE TABLE Plugin_BulkOrderProcessing_Log (Id INTEGER PRIMARY KEY, Message TEXT);" +
                    "CREATE TABLE BulkOrderProcessing_PrintQueue (Id INTEGER PRIMARY KEY, OrderId INTEGER);" +
                    "INSERT INTO BulkOrderProcessing_OrderState (OrderId, Approved, ApprovedOnUtc, ApprovedByCustomerId, AvsCode, Cvv2Code, AvsSourceId, LastCaptureError, UpdatedOnUtc) " +
                    "VALUES ($order, $approved, $approvedOn, $approvedBy, $avsCode, $cvv2Code, $avsSource, $lastCaptureError, $updatedOn), " +
                    "($other, $none, $null, $none, $null, $null, $none, $null, $updatedOn);";
                command.Parameters.AddWithValue("$order", 501);
                command.Parameters.AddWithValue("$other", 502);
                command.Parameters.AddWithValue("$approved", 1);
                command.Parameters.AddWithValue("$approvedOn", "2024-01-02 03:04:05");
                command.Parameters.AddWithValue("$approvedBy", 7);
                // codes and the capture error carry padding and lower case to check that the
                // migration trims and upper-cases them.
                command.Parameters.AddWithValue("$avsCode", " y ");
                command.Parameters.AddWithValue("$cvv2Code", "n");
                command.Parameters.AddWithValue("$avsSource", 2);
                command.Parameters.AddWithValue("$lastCaptureError", " Card declined ");
                command.Parameters.AddWithValue("$none", 0);
                command.Parameters.AddWithValue("$null", DBNull.Value);
                command.Parameters.AddWithValue("$updatedOn", "2024-01-03 00:00:00");
                command.ExecuteNonQuery();
            }

            using (var host = new OwnDatabaseHostFactory(path))
            {
                // starting the host runs the migrations on the prepared file.
                host.CreateClient();

                var attributes = await host.OrderAttributesAsync(501);
                // " y " becomes Y and "n" becomes N, while the source and approver ids are copied
                // as numbers in string form.
                Assert.Equal("Y", attributes["MelveVo.BulkOrderProcessing.AvsCode"]);
                Assert.Equal("N", attributes["MelveVo.BulkOrderProcessing.Cvv2Code"]);
                Assert.Equal("2", attributes["MelveVo.BulkOrderProcessing.AvsSource"]);
                Assert.Equal("7", attributes["MelveVo.BulkOrderProcessing.ApprovedBy"]);
                Assert.Equal("Card declined", attributes["MelveVo.BulkOrderProcessing.LastCaptureError"]);
                // the approval time is parsed with the invariant culture and must be the same
                // moment as the seeded value.
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), DateTime.Parse(attributes["MelveVo.BulkOrderProcessing.ApprovedOn"], CultureInfo.InvariantCulture));
                // a state row holding only zeros and nulls produces no attributes at all.
                Assert.Empty(await host.OrderAttributesAsync(502));
            }

            // group_concat joins the table names with commas; GenericAttribute must exist, which
            // also keeps the result non-empty.
            var existing = ((string)Scalar(path, "SELECT group_concat(name) FROM sqlite_master WHERE type = $type", ("$type", "table"))).Split(',');
            Assert.Empty(existing.Intersect(tables, StringComparer.OrdinalIgnoreCase));
            Assert.Contains("GenericAttribute", existing);
        }
        finally
        {
            DeleteDatabase(path);
        }
    }
}
