// Stand-in for nopCommerce (written from the plug-in's calls): table/column name overrides.
namespace Nop.Data.Mapping;

/// <summary>
/// Gives stored names that differ from the entity class and property names.
/// </summary>
public partial interface INameCompatibility
{
    /// <summary>
    /// Table names by entity type.
    /// </summary>
    Dictionary<Type, string> TableNames { get; }

    /// <summary>
    /// Column names by (entity type, property name).
    /// </summary>
    Dictionary<(Type, string), string> ColumnName { get; }
}
