// Stand-in for nopCommerce (written from the plug-in's calls): HTTP defaults.
namespace Nop.Core.Http;

/// <summary>
/// Names used for HTTP clients.
/// </summary>
public static partial class NopHttpDefaults
{
    /// <summary>
    /// Name of the default named HttpClient.
    /// </summary>
    public static string DefaultHttpClient => "default";
}
