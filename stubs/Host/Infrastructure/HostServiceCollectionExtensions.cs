// Stand-in for the nopCommerce host program: builds the service container (stand-in services, settings, the plug-in's startups, consumers, MVC).
using System.Reflection;
using FluentValidation;
using HostApp.Outside;
using MelveVo.Plugin.Misc.BulkOrderProcessing;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Http;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Models.Common;

namespace HostApp.Infrastructure;

/// <summary>
/// Registers what the host offers the plug-in, then the plug-in's own startups
/// </summary>
public static class HostServiceCollectionExtensions
{
    #region Utilities

    private static bool IsConcrete(Type type) => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition;

    /// <summary>
    /// Every stand-in interface Nop.X.IFoo of the assembly with its implementation Nop.X.Foo
    /// </summary>
    private static IEnumerable<(Type Service, Type Implementation)> GetServicePairs(Assembly assembly)
    {
        foreach (var service in assembly.GetTypes().Where(type => type.IsInterface && type.IsPublic && !type.IsGenericTypeDefinition && type.Name.StartsWith('I')))
        {
            var implementation = assembly.GetType($"{service.Namespace}.{service.Name[1..]}");
            if (implementation is { IsAbstract: false } && service.IsAssignableFrom(implementation))
                yield return (service, implementation);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The plug-in's startups, by Order
    /// </summary>
    public static IEnumerable<INopStartup> GetPluginStartups() =>
        typeof(BulkOrderProcessingPlugin).Assembly.GetTypes()
            .Where(type => IsConcrete(type) && typeof(INopStartup).IsAssignableFrom(type))
            .Select(type => (INopStartup)Activator.CreateInstance(type))
            .OrderBy(startup => startup.Order);

    /// <summary>
    /// Adds the host's services, the plug-in's startups (by Order), its consumers and permission configs, and MVC with its controllers and views
    /// </summary>
    public static IServiceCollection AddHostServices(this IServiceCollection services, IConfiguration configuration)
    {
        var nopAssembly = typeof(BaseEntity).Assembly;
        var pluginAssembly = typeof(BulkOrderProcessingPlugin).Assembly;
        var hostAssembly = typeof(HostServiceCollectionExtensions).Assembly;

        services.AddHttpContextAccessor();

        //stand-in services: Nop.X.IFoo -> Nop.X.Foo
        foreach (var (service, implementation) in GetServicePairs(nopAssembly))
            services.AddScoped(service, implementation);
        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));

        //settings
        foreach (var settingsType in new[] { nopAssembly, pluginAssembly }.SelectMany(assembly => assembly.GetTypes())
                     .Where(type => IsConcrete(type) && typeof(ISettings).IsAssignableFrom(type)))
            services.AddScoped(settingsType, provider =>
                provider.GetRequiredService<ISettingService>().LoadSettingAsync(settingsType).GetAwaiter().GetResult());

        //HTTP clients: every request is answered in-process by the outside stand-ins
        services.ConfigureHttpClientDefaults(builder =>
            builder.ConfigurePrimaryHttpMessageHandler(provider => new OutsideServersHandler(provider.GetRequiredService<IConfiguration>())));
        services.AddHttpClient(NopHttpDefaults.DefaultHttpClient);

        //plug-ins: the bulk plug-in, and the outside stand-ins (address validation, card payment)
        var plugins = new HostPlugins(HostPlugins.ReadBulkOrderProcessingDescriptor());
        services.AddSingleton(plugins);
        services.AddSingleton(plugins.BulkOrderProcessing);
        services.AddSingleton(AddressValidationPlugin.CreateDescriptor());
        services.AddSingleton(CardPaymentStandIn.CreateDescriptor());
        services.AddScoped<BulkOrderProcessingPlugin>(provider =>
        {
            var plugin = ActivatorUtilities.CreateInstance<BulkOrderProcessingPlugin>(provider);
            plugin.PluginDescriptor = plugins.BulkOrderProcessing;
            return plugin;
        });
        services.AddScoped<IWidgetPlugin>(provider => provider.GetRequiredService<BulkOrderProcessingPlugin>());
        services.AddScoped<IValidator<AddressModel>, AddressValidatorStandIn>();
        services.AddScoped<IPaymentMethod, CardPaymentStandIn>();

        //consumers and permission configs of the plug-in and of the host
        foreach (var type in new[] { pluginAssembly, hostAssembly }.SelectMany(assembly => assembly.GetTypes()).Where(IsConcrete))
        {
            foreach (var consumer in type.GetInterfaces().Where(item => item.IsGenericType && item.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumer, type);

            if (typeof(IPermissionConfigManager).IsAssignableFrom(type))
                services.AddTransient(typeof(IPermissionConfigManager), type);

            if (typeof(INameCompatibility).IsAssignableFrom(type))
                services.AddSingleton(typeof(INameCompatibility), type);
        }

        //MVC: the plug-in's controllers, its views compiled at run time from the output folder
        services.AddControllersWithViews()
            .ConfigureApplicationPartManager(manager =>
            {
                if (!manager.ApplicationParts.OfType<AssemblyPart>().Any(part => part.Assembly == pluginAssembly))
                    manager.ApplicationParts.Add(new AssemblyPart(pluginAssembly));
            })
            .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)))
            .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);

        //the plug-in's startups, by Order (so its registrations replace the host's)
        foreach (var startup in GetPluginStartups())
            startup.ConfigureServices(services, configuration);

        return services;
    }

    #endregion
}
