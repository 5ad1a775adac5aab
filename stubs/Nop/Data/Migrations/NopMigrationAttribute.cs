// Stand-in for nopCommerce (written from the plug-in's calls): migration attribute.
using System.Globalization;
using FluentMigrator;

namespace Nop.Data.Migrations;

/// <summary>
/// Marks a FluentMigrator migration; the version is the ticks of the date "yyyy/MM/dd HH:mm:ss:fffffff". Migrations run
/// without a transaction, so that a migration may read and write through INopDataProvider's own connection.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public partial class NopMigrationAttribute : MigrationAttribute
{
    public NopMigrationAttribute(string dateTime, string description)
        : base(GetVersion(dateTime), TransactionBehavior.None, description)
    {
    }

    public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
        : this(dateTime, description)
    {
    }

    private static long GetVersion(string dateTime)
    {
        return DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks;
    }
}
