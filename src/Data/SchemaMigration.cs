/*
 * Registers the plugin's base schema migration. Up creates nothing, and Down drops the legacy
 * lock, log and print-queue tables.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Data;

/// <summary>
/// Represents migration of the MelveVo.BulkOrderProcessing plugin schema
/// </summary>
[NopMigration("2026/11/15 21:43:17:5926384", "MelveVo.BulkOrderProcessing base schema")]
public class SchemaMigration : Migration
{
    /// <summary>
    /// Apply database migration
    /// </summary>
    public override void Up()
    {
    }

    /// <summary>
    /// Revert database migration
    /// </summary>
    public override void Down()
    {
        // Each drop is guarded by an existence check, so Down also succeeds when some or all of
        // these tables are missing.
        if (Schema.Table(BulkOrderProcessingDefaults.LegacyLockTableName).Exists())
            Delete.Table(BulkOrderProcessingDefaults.LegacyLockTableName);

        if (Schema.Table(BulkOrderProcessingDefaults.LegacyLogTableName).Exists())
            Delete.Table(BulkOrderProcessingDefaults.LegacyLogTableName);

        if (Schema.Table(BulkOrderProcessingDefaults.LegacyPrintQueueTableName).Exists())
            Delete.Table(BulkOrderProcessingDefaults.LegacyPrintQueueTableName);
    }
}
