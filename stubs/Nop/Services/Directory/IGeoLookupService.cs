// Stand-in for nopCommerce (written from the plug-in's calls): geo look-up contract.
namespace Nop.Services.Directory;

/// <summary>
/// Country of an IP address.
/// </summary>
public partial interface IGeoLookupService
{
    string LookupCountryIsoCode(string ipAddress);
}
