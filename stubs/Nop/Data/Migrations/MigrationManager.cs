// Stand-in for nopCommerce (written from the plug-in's calls): runs an assembly's migrations.
using System.Reflection;
using FluentMigrator.Runner;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data.Mapping;

namespace Nop.Data.Migrations;

/// <summary>
/// Runs the [NopMigration] migrations of an assembly with FluentMigrator's runner on the store's SQLite database.
/// Migrations may take INopDataProvider (and see the assembly's INameCompatibility names).
/// </summary>
public partial class MigrationManager
{
    private readonly IConfiguration _configuration;

    public MigrationManager(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// Runs the action with FluentMigrator's runner over the assembly's migrations
    /// </summary>
    private void Run(Assembly assembly, Action<IMigrationRunner> action)
    {
        var services = new ServiceCollection()
            .AddSingleton(_configuration)
            .AddScoped<INopDataProvider, NopDataProvider>()
            .AddFluentMigratorCore()
            .ConfigureRunner(runner => runner
                .AddSQLite()
                .WithGlobalConnectionString(NopDataProvider.GetConnectionString(_configuration))
                .ScanIn(assembly).For.Migrations());

        foreach (var type in assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && typeof(INameCompatibility).IsAssignableFrom(type)))
            services.AddSingleton(typeof(INameCompatibility), type);

        using var serviceProvider = services.BuildServiceProvider();
        using var scope = serviceProvider.CreateScope();
        action(scope.ServiceProvider.GetRequiredService<IMigrationRunner>());
    }

    /// <summary>
    /// Applies the assembly's migrations that are not applied yet.
    /// </summary>
    public void ApplyUpMigrations(Assembly assembly) => Run(assembly, runner => runner.MigrateUp());

    /// <summary>
    /// Reverts the assembly's applied migrations (their Down, newest first), removing their version rows.
    /// </summary>
    public void ApplyDownMigrations(Assembly assembly) => Run(assembly, runner => runner.MigrateDown(0));
}
