// Stand-in for nopCommerce (written from the plug-in's calls): engine context (service locator).
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

/// <summary>
/// Gives access to the running host's services.
/// </summary>
public static partial class EngineContext
{
    /// <summary>
    /// Gets the engine of the running host (set by Initialize).
    /// </summary>
    public static NopEngine Current { get; private set; }

    /// <summary>
    /// Sets the host's root service provider; the host calls it once at start.
    /// </summary>
    public static void Initialize(IServiceProvider serviceProvider)
    {
        Current = new NopEngine(serviceProvider);
    }
}

/// <summary>
/// Resolves services from the current request's services, or from the root provider outside a request.
/// </summary>
public partial class NopEngine
{
    private readonly IServiceProvider _serviceProvider;

    public NopEngine(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public T Resolve<T>() where T : class
    {
        var requestServices = _serviceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices;

        return (requestServices ?? _serviceProvider).GetRequiredService<T>();
    }
}
