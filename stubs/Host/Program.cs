// Stand-in for the nopCommerce host program: loads, installs and serves the plug-in over SQLite, with the outside stand-ins.
using HostApp.Infrastructure;

var builder = WebApplication.CreateBuilder(args);

//services resolved through EngineContext outside a request live in the root provider, as in the real host
builder.Host.UseDefaultServiceProvider(options =>
{
    options.ValidateScopes = false;
    options.ValidateOnBuild = false;
});

builder.Services.AddHostServices(builder.Configuration);

var app = builder.Build();

await app.InitializeHostAsync();
app.UseHostPipeline();

await app.RunAsync();

/// <summary>
/// The host program (public for the tests' WebApplicationFactory)
/// </summary>
public partial class Program
{
}
