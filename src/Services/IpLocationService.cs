using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MaxMind.Db;
using MaxMind.GeoIP2;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Directory;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

/// <summary>
/// IP geolocation service.
/// </summary>
public class IpLocationService : IIpLocationService
{
    private static readonly object _reloadLock = new();
    private static volatile DatabaseSnapshot? _cache;
    private static long _lastCheckTicks;
    private static string? _lastBadFingerprint;

    private static readonly ConcurrentDictionary<string, IpLocation> _ipLocationCache = new(StringComparer.Ordinal);

    private sealed record DatabaseSnapshot(DatabaseReader Reader, string Fingerprint);

    private readonly IGeoLookupService _geoLookupService;
    private readonly INopFileProvider _fileProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="IpLocationService"/> class.
    /// </summary>
    /// <param name="geoLookupService">Country lookup service.</param>
    /// <param name="fileProvider">File provider used to resolve the city database path.</param>
    public IpLocationService(IGeoLookupService geoLookupService, INopFileProvider fileProvider)
    {
        _geoLookupService = geoLookupService;
        _fileProvider = fileProvider;
    }

    private static string Fingerprint(FileInfo fileInfo) => $"{fileInfo.Length}ω{fileInfo.LastWriteTimeUtc.Ticks}";

    /// <summary>
    /// Loads the city database once and caches its fingerprint. If the file on disk changes, a new reader is opened.
    /// </summary>
    /// <returns>A snapshot, or <see langword="null"/> when the database is unavailable.</returns>
    private DatabaseSnapshot? GetDatabaseSnapshot()
    {
        var ticks = DateTime.UtcNow.Ticks;
        var interval = TimeSpan.FromSeconds(BulkOrderProcessingDefaults.CityDatabaseCheckSeconds).Ticks;

        if (ticks - Interlocked.Read(ref _lastCheckTicks) < interval)
        {
            return _cache;
        }

        lock (_reloadLock)
        {
            if (ticks - Interlocked.Read(ref _lastCheckTicks) < interval)
            {
                return _cache;
            }

            Interlocked.Exchange(ref _lastCheckTicks, ticks);

            string? fingerprint = null;
            try
            {
                var fileInfo = new FileInfo(_fileProvider.MapPath(BulkOrderProcessingDefaults.CityDatabasePath));
                if (!fileInfo.Exists)
                {
                    _cache = null;
                    return null;
                }

                fingerprint = Fingerprint(fileInfo);

                if (_cache?.Fingerprint == fingerprint)
                {
                    return _cache;
                }

                if (_lastBadFingerprint == fingerprint)
                {
                    return _cache;
                }

                var reader = new DatabaseReader(fileInfo.FullName, FileAccessMode.Memory);
                _cache = new DatabaseSnapshot(reader, fingerprint);
                _lastBadFingerprint = null;
            }
            catch
            {
                // Never retry a file that already failed to load.
                _lastBadFingerprint = fingerprint;
            }

            return _cache;
        }
    }

    /// <summary>
    /// Returns true when the address is a real, routable IP.
    /// </summary>
    private static bool TryNormalize(string? ipAddress, out IPAddress? address)
    {
        address = null;

        if (string.IsNullOrWhiteSpace(ipAddress) || !IPAddress.TryParse(ipAddress.Trim(), out var parsed))
        {
            return false;
        }

        if (parsed.IsIPv4MappedToIPv6)
        {
            parsed = parsed.MapToIPv4();
        }

        if (IPAddress.IsLoopback(parsed))
        {
            return false;
        }

        if (parsed.AddressFamily == AddressFamily.InterNetwork)
        {
            var bytes = parsed.GetAddressBytes();
            if (bytes[0] == 10 ||                                           // 10.0.0.0/8
                (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31) ||    // 172.16.0.0/12
                (bytes[0] == 192 && bytes[1] == 168) ||                     // 192.168.0.0/16
                (bytes[0] == 169 && bytes[1] == 254) ||                     // 169.254.0.0/16
                bytes[0] == 0)                                              // 0.0.0.0/8
            {
                return false;
            }
        }
        else if (parsed.IsIPv6LinkLocal || parsed.IsIPv6SiteLocal || parsed.IsIPv6UniqueLocal)
        {
            return false;
        }

        address = parsed;
        return true;
    }

    /// <summary>
    /// Builds an empty result.
    /// </summary>
    private static IpLocation EmptyLocation() => new()
    {
        CountryCode = string.Empty,
        Region = string.Empty,
        RegionCode = string.Empty,
        City = string.Empty,
        PostalCode = string.Empty
    };

    /// <summary>
    /// Returns a mutable copy so callers can safely change it.
    /// </summary>
    private static IpLocation Copy(IpLocation location) => new()
    {
        CountryCode = location.CountryCode,
        Region = location.Region,
        RegionCode = location.RegionCode,
        City = location.City,
        PostalCode = location.PostalCode
    };

    /// <summary>
    /// Looks up geolocation data for an address using the cached database snapshot.
    /// Never throws: on any failure an empty result is returned.
    /// </summary>
    /// <param name="ipAddress">IP address to look up.</param>
    /// <param name="snapshot">Current cached database snapshot.</param>
    /// <returns>Geolocation result (mutable copy, safe to modify).</returns>
    private IpLocation LookupNoCache(IPAddress ipAddress, DatabaseSnapshot? snapshot)
    {
        var result = EmptyLocation();

        // Country level comes from the country lookup service.
        try
        {
            result.CountryCode = _geoLookupService.LookupCountryIsoCode(ipAddress.ToString())?.Trim().ToUpperInvariant() ?? string.Empty;
        }
        catch
        {
        }

        // City level requires the city database.
        if (snapshot is not null)
        {
            try
            {
                if (snapshot.Reader.TryCity(ipAddress, out var city) && city is not null)
                {
                    var subdivision = city.Subdivisions?.FirstOrDefault();
                    result.Region = CommonHelper.EnsureMaximumLength(subdivision?.Name ?? string.Empty, 100);
                    result.RegionCode = (subdivision?.IsoCode ?? string.Empty).Trim().ToUpperInvariant();
                    result.City = CommonHelper.EnsureMaximumLength(city.City?.Name ?? string.Empty, 100);
                    result.PostalCode = CommonHelper.EnsureMaximumLength(city.Postal?.Code ?? string.Empty, 20);

                    // Keep the country resolution from the country lookup when present.
                    if (string.IsNullOrEmpty(result.CountryCode))
                    {
                        result.CountryCode = (city.Country?.IsoCode ?? string.Empty).Trim().ToUpperInvariant();
                    }
                }
            }
            catch
            {
            }
        }

        // Discard codes longer than expected.
        if (result.CountryCode.Length > 2)
        {
            result.CountryCode = string.Empty;
        }

        if (result.RegionCode.Length > 10)
        {
            result.RegionCode = string.Empty;
        }

        return result;
    }

    /// <summary>
    /// Looks up geolocation data for an IP address; returns an empty result when the IP cannot be used.
    /// Never throws; repeated calls for the same IP reuse a cached result.
    /// </summary>
    /// <param name="ipAddress">IP address to look up.</param>
    /// <returns>Geolocation result (mutable copy, safe to modify).</returns>
    public virtual IpLocation Lookup(string? ipAddress)
    {
        if (!TryNormalize(ipAddress, out var ip))
        {
            return EmptyLocation();
        }

        var snapshot = GetDatabaseSnapshot();
        var cacheKey = $"{snapshot?.Fingerprint}\u001f{ip}";

        if (_ipLocationCache.TryGetValue(cacheKey, out var cached))
        {
            return Copy(cached);
        }

        var result = LookupNoCache(ip!, snapshot);

        if (_ipLocationCache.Count >= BulkOrderProcessingDefaults.MaxCachedIpLocations)
        {
            _ipLocationCache.Clear();
        }

        _ipLocationCache[cacheKey] = result;

        return Copy(result);
    }

    /// <summary>
    /// Resolves the geographic location for each order based on the customer IP address.
    /// Never throws.
    /// </summary>
    /// <param name="orders">Orders used during import.</param>
    /// <param name="orderData">Order data dictionary; entries are created by order id when missing.</param>
    public virtual void FillLocations(IList<Order> orders, IDictionary<int, BulkOrderData>? orderData)
    {
        if (orders is null || orderData is null)
        {
            return;
        }

        foreach (var order in orders)
        {
            if (!orderData.TryGetValue(order.Id, out var data) || data is null)
            {
                data = new BulkOrderData { OrderId = order.Id };
                orderData[order.Id] = data;
            }

            data.IpLocation = Lookup(order.CustomerIp);
        }
    }

    /// <summary>
    /// Gets existence flag and the last write date of the local city database file.
    /// Never throws.
    /// </summary>
    /// <returns>Flag and date.</returns>
    public virtual (bool exists, DateTime? updateTime) GetCityDatabaseFile()
    {
        try
        {
            var fileInfo = new FileInfo(_fileProvider.MapPath(BulkOrderProcessingDefaults.CityDatabasePath));

            return fileInfo.Exists ? (true, fileInfo.LastWriteTimeUtc) : (false, null);
        }
        catch
        {
            return (false, null);
        }
    }

    internal static void ResetCheck() => Interlocked.Exchange(ref _lastCheckTicks, 0);
}
