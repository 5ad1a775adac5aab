// Stand-in for nopCommerce (written from the plug-in's calls): level of an admin system warning.
namespace Nop.Web.Areas.Admin.Models.Common;

/// <summary>
/// Level of a system warning.
/// </summary>
public enum SystemWarningLevel
{
    /// <summary>
    /// Licence / copyright notice.
    /// </summary>
    CopyrightRemovalKey
}
