// Stand-in for nopCommerce (written from the plug-in's calls): web helper.
namespace Nop.Core;

/// <summary>
/// Request helpers.
/// </summary>
public partial interface IWebHelper
{
    /// <summary>
    /// Gets the store's address, ending with "/".
    /// </summary>
    string GetStoreLocation();
}
