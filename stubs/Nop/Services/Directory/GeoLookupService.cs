// Stand-in for nopCommerce (written from the plug-in's calls): geo look-up over a GeoLite2 City database.
using MaxMind.GeoIP2;
using Microsoft.Extensions.Configuration;

namespace Nop.Services.Directory;

/// <summary>
/// Reads the mmdb file named by the host setting "Host:GeoLiteCityDatabase" (relative paths from the
/// current directory); no file or an unknown address gives no country.
/// </summary>
public partial class GeoLookupService : IGeoLookupService
{
    #region Fields

    private readonly IConfiguration _configuration;

    #endregion

    #region Ctor

    public GeoLookupService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the full path of the file the host setting names (null when none is named); the host's MaxMind stand-in serves it too
    /// </summary>
    public static string GetDatabasePath(IConfiguration configuration) =>
        string.IsNullOrWhiteSpace(configuration["Host:GeoLiteCityDatabase"]) ? null : Path.GetFullPath(configuration["Host:GeoLiteCityDatabase"]);

    public virtual string LookupCountryIsoCode(string ipAddress)
    {
        var file = GetDatabasePath(_configuration);
        if (file == null || string.IsNullOrEmpty(ipAddress) || !File.Exists(file))
            return null;

        try
        {
            using var reader = new DatabaseReader(file);

            return reader.TryCity(ipAddress, out var response) ? response?.Country?.IsoCode : null;
        }
        catch (Exception exception) when (exception is FormatException or MaxMind.Db.InvalidDatabaseException)
        {
            return null;
        }
    }

    #endregion
}
