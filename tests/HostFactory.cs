/*
 * Runs the application in-process on its own SQLite file and drives it as the storefront and the
 * admin would. ConfigureWebHost points the connection string and the GeoLite path at test files
 * before the host starts; the first CreateClient or Services call starts it. Each helper either
 * sends HTTP requests through a new client or reads the database through a new scope, so test code
 * never holds entities across requests. Parallelization is off for the whole assembly, so tests
 * that share a factory use its database one at a time.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Localization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BulkOrderProcessing.Tests;

/// <summary>
/// Starts the host in-process on a fresh SQLite database (one per factory) and drives it as the admin does
/// </summary>
public class HostFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// A new Guid in "N" format (32 hex digits, no hyphens) gives each factory its own file, so
    /// each test class that uses this fixture starts from an empty database.
    /// </summary>
    public string DatabasePath { get; } = Path.Combine(Path.GetTempPath(), $"bop-tests-{Guid.NewGuid():N}.db");

    public static string GeoLiteDatabase => Path.Combine(RepositoryRoot, "data", "GeoLite2-City.mmdb");

    /// <summary>
    /// The parent of the folder that holds this source file, so the data folder must sit beside
    /// that folder at the path this file had when it was built.
    /// </summary>
    private static string RepositoryRoot => Path.GetFullPath(Path.Combine(SourceFolder(), ".."));

    /// <summary>
    /// The compiler fills the optional argument with the path of the calling source file; called
    /// without an argument from this file, that is this file's own path.
    /// </summary>
    private static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string path = null) => Path.GetDirectoryName(path);

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // UseSetting replaces the configuration key, so the host uses this file instead of any
        // database set in the application's settings.
        builder.UseSetting("ConnectionStrings:Nop", $"Data Source={DatabasePath}");
        builder.UseSetting("Host:GeoLiteCityDatabase", GeoLiteDatabase);
    }

    /// <summary>
    /// Runs the action with the services of a new scope
    /// </summary>
    public async Task<T> WithServicesAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        // A fresh scope gives new scoped services, such as repositories and the work context, for
        // each call; the await stays inside the using so the scope is not disposed while the
        // action is still running.
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider);
    }

    /// <summary>
    /// Wraps a Task action into the generic overload by returning a dummy true.
    /// </summary>
    public Task WithServicesAsync(Func<IServiceProvider, Task> action) =>
        WithServicesAsync(async services => { await action(services); return true; });

    /// <summary>
    /// Places an order through the storefront's checkout with the card stand-in; returns the order id
    /// </summary>
    public async Task<int> PlaceOrderAsync(string avs = "Y", string cvv2 = "M", string ip = "81.2.69.160", string state = "NY",
        string zip = "10001", string shipZip = null, string city = "New York", int quantity = 2, decimal price = 10m,
        string email = "buyer@example.com", string card = "4111111111111111", Dictionary<string, object> customValues = null, string[] skus = null)
    {
        // One anonymous address is reused: the with-expression copies it and changes only the zip,
        // so billing and shipping differ only when shipZip is given.
        var address = new
        {
            FirstName = "John", LastName = "Smith", Email = email, Country = "US", StateProvince = state,
            City = city, Address1 = "1 Main Street", ZipPostalCode = zip, PhoneNumber = "5551234567"
        };
        // Every SKU line takes the same quantity and price, and the default is a single "SKU-1"
        // line. Passing customValues replaces the AVS and CVV2 defaults entirely, so new() places
        // an order that carries no codes.
        var response = await CreateClient().PostAsJsonAsync("/checkout", new
        {
            CustomerEmail = email,
            CustomerIp = ip,
            BillingAddress = address,
            ShippingAddress = address with { ZipPostalCode = shipZip ?? zip },
            ShippingMethod = "Ground",
            Items = (skus ?? ["SKU-1"]).Select(sku => new { Sku = sku, Name = "Blue shirt", Quantity = quantity, Price = price }),
            PaymentMethodSystemName = "Payments.CardStandIn",
            CardType = "Visa",
            CardName = "John Smith",
            CardNumber = card,
            CustomValues = customValues ?? new Dictionary<string, object> { ["AVS result"] = avs, ["CVV2 result"] = cvv2 }
        });
        // The body is read before the assert so that a failed checkout reports its JSON; a
        // response that is not JSON throws here instead.
        var json = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.True(response.IsSuccessStatusCode, json.ToString());
        return json.GetProperty("orderId").GetInt32();
    }

    public Task<string> TextAsync(string key, params object[] args) => WithServicesAsync(async services =>
    {
        var text = await services.GetRequiredService<ILocalizationService>().GetResourceAsync(key);
        // string.Format runs only when arguments are given, so a resource that contains braces
        // comes back unchanged when no arguments are passed. For example, a text with "{0}" and
        // the argument "GB" becomes that text with GB in place.
        return args.Length > 0 ? string.Format(text, args) : text;
    });

    public Task<Order> GetOrderAsync(int orderId) =>
        WithServicesAsync(services => services.GetRequiredService<IRepository<Order>>().GetByIdAsync(orderId));

    /// <summary>
    /// Reads the Order group of generic attributes for one order as key and value pairs; if two
    /// rows share a key, ToDictionary throws.
    /// </summary>
    public Task<Dictionary<string, string>> OrderAttributesAsync(int orderId) => WithServicesAsync(async services =>
        (await services.GetRequiredService<IRepository<GenericAttribute>>().Table
            .Where(attribute => attribute.KeyGroup == nameof(Order) && attribute.EntityId == orderId).ToListAsync())
        .ToDictionary(attribute => attribute.Key, attribute => attribute.Value));

    public Task<List<string>> GetNotesAsync(int orderId) => WithServicesAsync(services =>
        services.GetRequiredService<IRepository<OrderNote>>().Table.Where(note => note.OrderId == orderId).Select(note => note.Note).ToListAsync());

    /// <summary>
    /// Posts a form to the admin and returns the answer as text
    /// </summary>
    public async Task<(System.Net.HttpStatusCode Status, string Body)> PostAsync(string url, params (string Name, object Value)[] fields)
    {
        // Values are formatted with the invariant culture, so 10.5m is sent as "10.5" on any
        // machine; a null value becomes an empty string.
        var content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, Convert.ToString(f.Value, System.Globalization.CultureInfo.InvariantCulture))));
        var client = CreateClient();
        // Marks the request the way the browser's AJAX calls do.
        client.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
        var response = await client.PostAsync(url, content);
        // Nothing is asserted here, so callers can check refusals and error codes themselves.
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Posts a form to the admin and parses the JSON answer
    /// </summary>
    public async Task<JsonElement> PostJsonAsync(string url, params (string Name, object Value)[] fields)
    {
        var (status, body) = await PostAsync(url, fields);
        // Any status below 500 is accepted, so 4xx answers with a JSON refusal still parse; a 5xx
        // fails with its body as the message.
        Assert.True((int)status < 500, body);
        return JsonDocument.Parse(body).RootElement;
    }

    public async Task<string> GetStringAsync(string url)
    {
        var response = await CreateClient().GetAsync(url);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {body}");
        return body;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Pooled SQLite connections can keep the file open, so the pools are cleared before the
        // delete. An IOException is swallowed, which leaves a temp file behind rather than failing
        // the disposal.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { File.Delete(DatabasePath); } catch (IOException) { }
    }
}
