using System;
using System.Collections.Generic;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Data;

/// <summary>
/// Translates the table name for the legacy order state table.
/// </summary>
public class BaseNameCompatibility : INameCompatibility
{
    #region Properties

    /// <summary>
    /// Gets a dictionary of type names and their corresponding table names.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(DropOrderStateMigration.LegacyOrderState), BulkOrderProcessingDefaults.LegacyOrderStateTableName }
    };

    /// <summary>
    /// Gets a dictionary of (table type, column name) pairs and their corresponding column names.
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => [];

    #endregion
}
