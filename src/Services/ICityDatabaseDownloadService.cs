using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    public interface ICityDatabaseDownloadService
    {
        /// <summary>
        /// Downloads the current City database and makes it the file used by the IP location lookup
        /// </summary>
        /// <param name="replaceFile">Whether the file mapped in Settings > GeoIP is replaced too</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task<bool> DownloadAsync(bool replaceFile = false);

        /// <summary>
        /// Downloads the City database if none was obtained yet
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        Task DownloadIfMissingAsync();

        /// <summary>
        /// Reason of the last download failure, empty when it succeeded
        /// </summary>
        string LastError { get; }
    }
}
