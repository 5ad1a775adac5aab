// Stand-in for the outside servers the plug-in calls (MaxMind download server, licence server): answered in-process, no request leaves the machine.
using System.Formats.Tar;
using System.IO.Compression;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Nop.Services.Directory;

namespace HostApp.Outside;

/// <summary>
/// Primary handler of the host's HTTP clients. Answers <c>download.maxmind.com</c> with a tar.gz of the GeoLite2 City database
/// named by <c>Host:GeoLiteCityDatabase</c>, every host under <c>.invalid</c> (the licence server) with a refusal, and every
/// other host with 404.
/// </summary>
public class OutsideServersHandler : HttpMessageHandler
{
    #region Fields

    public const string MaxMindHost = "download.maxmind.com";
    public const string CityEdition = "GeoLite2-City";

    private readonly IConfiguration _configuration;

    #endregion

    #region Ctor

    public OutsideServersHandler(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    #endregion

    #region Utilities

    private static HttpResponseMessage Answer(HttpRequestMessage request, HttpStatusCode status, HttpContent content = null) =>
        new(status) { RequestMessage = request, Content = content ?? new StringContent(string.Empty) };

    private HttpResponseMessage AnswerMaxMind(HttpRequestMessage request)
    {
        var edition = QueryHelpers.ParseQuery(request.RequestUri.Query).TryGetValue("edition_id", out var value) ? value.ToString() : null;
        var file = GeoLookupService.GetDatabasePath(_configuration);

        if (edition != CityEdition || file == null || !File.Exists(file))
            return Answer(request, HttpStatusCode.NotFound, new StringContent("Database edition not found", Encoding.UTF8, "text/plain"));

        return Answer(request, HttpStatusCode.OK, new CityArchiveContent(file));
    }

    private static HttpResponseMessage AnswerLicenceServer(HttpRequestMessage request) =>
        Answer(request, HttpStatusCode.Forbidden, new StringContent(
            "{\"status\":\"BadSerialNumber\",\"message\":\"The licence server refused the request.\"}",
            Encoding.UTF8, "application/json"));

    #endregion

    #region Methods

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var host = request.RequestUri?.IsAbsoluteUri == true ? request.RequestUri.Host.ToLowerInvariant() : string.Empty;

        if (host == MaxMindHost)
            return Task.FromResult(AnswerMaxMind(request));

        if (host.EndsWith(".invalid", StringComparison.Ordinal))
            return Task.FromResult(AnswerLicenceServer(request));

        return Task.FromResult(Answer(request, HttpStatusCode.NotFound));
    }

    #endregion

    #region Nested class

    /// <summary>
    /// A tar.gz with the entry <c>GeoLite2-City_YYYYMMDD/GeoLite2-City.mmdb</c>, written straight into the response stream
    /// </summary>
    private class CityArchiveContent : HttpContent
    {
        private readonly string _file;

        public CityArchiveContent(string file)
        {
            _file = file;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var folder = $"{CityEdition}_{File.GetLastWriteTimeUtc(_file):yyyyMMdd}";

            await using var gzip = new GZipStream(stream, CompressionLevel.Fastest, leaveOpen: true);
            await using (var tar = new TarWriter(gzip, TarEntryFormat.Pax, leaveOpen: true))
                await tar.WriteEntryAsync(_file, $"{folder}/{CityEdition}.mmdb");
        }

        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }
    }

    #endregion
}
