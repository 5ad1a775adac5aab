/*
 * Downloads a gzip-compressed tar archive of a MaxMind database, extracts the entry whose file
 * name matches the configured one, checks that its metadata type names a City database, and moves
 * it into the mapped destination path. DownloadAsync and DownloadIfMissingAsync both run through
 * DownloadInternalAsync, which a one-slot semaphore makes run one call at a time. A failure
 * records its message and time; LastError exposes the message, and the time blocks the
 * missing-file path from retrying until a cooldown passes. Success clears both and calls
 * IpLocationService.ResetCheck, and temporary files beside the destination are removed in every
 * case.
 */
using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MaxMind.Db;
using MaxMind.GeoIP2;
using Nop.Core.Http;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

/// <summary>
/// Service for downloading MaxMind GeoLite2-City database
/// </summary>
public class CityDatabaseDownloadService : ICityDatabaseDownloadService
{
    #region Fields

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly INopFileProvider _fileProvider;
    /// <summary>
    /// One slot, so a concurrent caller waits rather than failing; when it then runs, it finds the
    /// file already present and returns false unless replaceFile is set.
    /// </summary>
    private readonly SemaphoreSlim _downloadSemaphore = new(1, 1);
    private volatile string _lastError;
    /// <summary>
    /// Read and written through Interlocked so the 64-bit value cannot tear; zero means no failure
    /// is recorded.
    /// </summary>
    private long _lastErrorTicks;

    #endregion

    #region Ctor

    public CityDatabaseDownloadService(
        IHttpClientFactory httpClientFactory,
        INopFileProvider fileProvider)
    {
        _httpClientFactory = httpClientFactory;
        _fileProvider = fileProvider;
    }

    #endregion

    #region Methods

    /// <summary>
    /// True while fewer than the configured minutes have passed since the last failure; with a
    /// setting of 10, a failure at 12:00 blocks cooldown-respecting calls until 12:10.
    /// </summary>
    private bool IsRetryCooldownActive()
    {
        var ticks = Interlocked.Read(ref _lastErrorTicks);
        if (ticks <= 0)
            return false;

        var cooldown = TimeSpan.FromMinutes(BulkOrderProcessingDefaults.CityDatabaseRetryMinutes);
        return DateTime.UtcNow.Ticks - ticks < cooldown.Ticks;
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // ignored — best-effort temp cleanup
        }
    }

    private async Task<bool> DownloadInternalAsync(bool replaceFile, bool retryLater)
    {
        await _downloadSemaphore.WaitAsync();
        string tempArchive = null, tempMmdb = null;
        try
        {
            var destination = _fileProvider.MapPath(BulkOrderProcessingDefaults.CityDatabasePath);
            // An existing file short-circuits before the cooldown check and any network call.
            if (!replaceFile && _fileProvider.FileExists(destination))
                return false;

            // Only DownloadIfMissingAsync passes retryLater, so explicit DownloadAsync calls
            // ignore the cooldown.
            if (retryLater && IsRetryCooldownActive())
                return false;

            var folder = _fileProvider.GetDirectoryName(destination);
            _fileProvider.CreateDirectory(folder);

            tempArchive = _fileProvider.Combine(folder, "city.download.tar.gz");
            tempMmdb = _fileProvider.Combine(folder, "city.download.mmdb");

            var httpClient = _httpClientFactory.CreateClient(NopHttpDefaults.DefaultHttpClient);
            httpClient.Timeout = TimeSpan.FromSeconds(BulkOrderProcessingDefaults.CityDatabaseDownloadTimeoutSeconds);

            // ResponseHeadersRead lets the body stream to disk instead of being buffered in memory
            // first.
            using var response = await httpClient.GetAsync(
                BulkOrderProcessingDefaults.CityDatabaseDownloadUrl,
                HttpCompletionOption.ResponseHeadersRead);

            response.EnsureSuccessStatusCode();

            await using (var stream = await response.Content.ReadAsStreamAsync())
            await using (var fileStream = new FileStream(tempArchive, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await stream.CopyToAsync(fileStream);
            }

            await using (var archive = new TarReader(new GZipStream(File.OpenRead(tempArchive), CompressionMode.Decompress)))
            {
                TarEntry entry;
                while ((entry = await archive.GetNextEntryAsync()) != null)
                {
                    // Names are normalised to forward slashes and cut to their last segment, so a
                    // matching file nested in a folder is still found; if nothing matches, the
                    // loop ends with entry null.
                    var name = entry.Name.Replace('\\', '/');
                    name = name[(name.LastIndexOf('/') + 1)..];
                    if (name.Equals(BulkOrderProcessingDefaults.CityDatabaseFileName, StringComparison.OrdinalIgnoreCase))
                        break;
                }

                if (entry == null)
                    throw new Exception($"Database file '{BulkOrderProcessingDefaults.CityDatabaseFileName}' was not found in downloaded archive.");

                await entry.ExtractToFileAsync(tempMmdb, true);
            }

            // Opening the file proves it parses as a MaxMind database before it can replace
            // anything.
            using (var reader = new DatabaseReader(tempMmdb, FileAccessMode.Memory))
            {
                var type = reader.Metadata?.DatabaseType ?? string.Empty;
                if (!type.Contains("City", StringComparison.OrdinalIgnoreCase))
                    throw new Exception($"Downloaded database type '{type}' is not a City database.");
            }

            // The overwriting move happens only after validation, so a failed or wrong download
            // never replaces the existing file.
            File.Move(tempMmdb, destination, true);
            IpLocationService.ResetCheck();
            _lastError = null;
            Interlocked.Exchange(ref _lastErrorTicks, 0);
            return true;
        }
        catch (Exception ex)
        {
            // State is updated and the exception rethrown, so DownloadAsync callers still see the
            // failure.
            _lastError = ex.Message;
            Interlocked.Exchange(ref _lastErrorTicks, DateTime.UtcNow.Ticks);
            throw;
        }
        finally
        {
            // After a successful move tempMmdb no longer exists, and on an early return both paths
            // are still null, which TryDelete skips.
            TryDelete(tempArchive);
            TryDelete(tempMmdb);
            _downloadSemaphore.Release();
        }
    }

    #endregion

    #region ICityDatabaseDownloadService

    public string LastError => _lastError;

    public virtual Task<bool> DownloadAsync(bool replaceFile = false)
        => DownloadInternalAsync(replaceFile, false);

    public virtual async Task DownloadIfMissingAsync()
    {
        try
        {
            // Exceptions are swallowed here, but LastError and the cooldown have already recorded
            // them.
            await DownloadInternalAsync(false, true);
        }
        catch
        {
            // Non-fatal: geo location can remain unresolved in catalog,
            // while application startup continues.
        }
    }

    #endregion
}
