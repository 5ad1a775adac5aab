using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Data;

/// <summary>
/// Drops the legacy log and print queue tables when they exist: the log drops before the print queue.
/// </summary>
[NopMigration("2026/11/17 15:42:36:8174293", "MelveVo.BulkOrderProcessing drop the log and the print queue", MigrationProcessType.NoMatter)]
public class DropLogAndPrintQueueMigration : Migration
{
    /// <summary>
    /// Each table is checked on its own, so one missing table does not stop the other from being
    /// dropped.
    /// </summary>
    public override void Up()
    {
        if (Schema.Table(BulkOrderProcessingDefaults.LegacyLogTableName).Exists())
            Delete.Table(BulkOrderProcessingDefaults.LegacyLogTableName);

        if (Schema.Table(BulkOrderProcessingDefaults.LegacyPrintQueueTableName).Exists())
            Delete.Table(BulkOrderProcessingDefaults.LegacyPrintQueueTableName);
    }

    /// <summary>
    /// Rollback restores neither table.
    /// </summary>
    public override void Down() { }
}
