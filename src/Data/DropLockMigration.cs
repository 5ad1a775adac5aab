/*
 * Removes the legacy lock table if it is present; Down is empty, so rolling back never recreates
 * it.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Data;

/// <summary>
/// Drops the legacy order lock table when it exists.
/// </summary>
[NopMigration("2026/11/17 21:36:52:7148269", "MelveVo.BulkOrderProcessing drop the order locks", MigrationProcessType.NoMatter)]
public class DropLockMigration : Migration
{
    public override void Up()
    {
        // Checking first lets Up succeed where the table is already gone.
        if (!Schema.Table(BulkOrderProcessingDefaults.LegacyLockTableName).Exists())
            return;

        Delete.Table(BulkOrderProcessingDefaults.LegacyLockTableName);
    }

    public override void Down() { }
}
