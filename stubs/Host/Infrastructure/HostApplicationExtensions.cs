// Stand-in for the nopCommerce host program: start-up work (engine, database, seed, permissions, plug-in installation) and the request pipeline.
using HostApp.Outside;
using Nop.Core.Infrastructure;
using Nop.Data.Mapping;
using Nop.Services.Configuration;
using Nop.Web.Framework;

namespace HostApp.Infrastructure;

/// <summary>
/// What the host does once at start, and its pipeline
/// </summary>
public static class HostApplicationExtensions
{
    #region Utilities

    private static async Task EnableAddressValidationAsync(IServiceProvider services)
    {
        var settingService = services.GetRequiredService<ISettingService>();
        if (await settingService.GetSettingAsync(AddressValidationPlugin.EnableProcessorSettingKey) == null)
            await settingService.SetSettingAsync(AddressValidationPlugin.EnableProcessorSettingKey, true);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs the action in a scope of its own, with a request context for the store's URL (so EngineContext and the web helper
    /// resolve from that scope, as they would during a request)
    /// </summary>
    public static async Task RunInScopeAsync(this IServiceProvider rootServices, Func<IServiceProvider, Task> action)
    {
        await using var scope = rootServices.CreateAsyncScope();
        var httpContextAccessor = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
        var storeUri = new Uri(HostDatabase.GetStoreUrl(scope.ServiceProvider.GetRequiredService<IConfiguration>()));

        var httpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        httpContext.Request.Scheme = storeUri.Scheme;
        httpContext.Request.Host = new HostString(storeUri.Authority);

        var previous = httpContextAccessor.HttpContext;
        httpContextAccessor.HttpContext = httpContext;
        try
        {
            await action(scope.ServiceProvider);
        }
        finally
        {
            httpContextAccessor.HttpContext = previous;
        }
    }

    /// <summary>
    /// Sets the engine context, creates the tables, seeds a fresh store, provisions the permissions, turns the address-validation
    /// processor on and installs (or updates) the plug-in
    /// </summary>
    public static async Task InitializeHostAsync(this WebApplication app)
    {
        EngineContext.Initialize(app.Services);

        HostDatabase.CreateTables(app.Configuration, app.Services.GetServices<INameCompatibility>());

        await app.Services.RunInScopeAsync(HostDatabase.SeedAsync);
        await app.Services.RunInScopeAsync(HostPlugins.ProvisionPermissionsAsync);
        await app.Services.RunInScopeAsync(EnableAddressValidationAsync);
        await app.Services.RunInScopeAsync(HostPlugins.InstallOrUpdateAsync);
    }

    /// <summary>
    /// Configures the pipeline: the plug-in's startups, routing, the admin area route and the default route
    /// </summary>
    public static void UseHostPipeline(this WebApplication app)
    {
        foreach (var startup in HostServiceCollectionExtensions.GetPluginStartups())
            startup.Configure(app);

        app.UseRouting();

        app.MapGet("/", () => Results.Redirect("/Admin"));
        app.MapAreaControllerRoute("admin", AreaNames.ADMIN, "Admin/{controller=Home}/{action=Index}/{id?}");
        app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
    }

    #endregion
}
