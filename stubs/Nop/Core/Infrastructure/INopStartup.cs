// Stand-in for nopCommerce (written from the plug-in's calls): plug-in start-up hook.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

/// <summary>
/// Lets a plug-in add services and middleware; the host calls every implementation by Order.
/// </summary>
public partial interface INopStartup
{
    void ConfigureServices(IServiceCollection services, IConfiguration configuration);

    void Configure(IApplicationBuilder application);

    int Order { get; }
}
