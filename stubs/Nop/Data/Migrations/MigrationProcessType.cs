// Stand-in for nopCommerce (written from the plug-in's calls): when a migration applies.
namespace Nop.Data.Migrations;

/// <summary>
/// When a migration applies (this host runs every migration whatever its type).
/// </summary>
public enum MigrationProcessType
{
    NoMatter
}
