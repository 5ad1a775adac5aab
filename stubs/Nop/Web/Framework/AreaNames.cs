// Stand-in for nopCommerce (written from the plug-in's calls): MVC area names.
namespace Nop.Web.Framework;

/// <summary>
/// Names of the MVC areas.
/// </summary>
public static class AreaNames
{
    public const string ADMIN = "Admin";
}
