// Stand-in for nopCommerce (written from the plug-in's calls): notifications kept in TempData for the next page.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Services.Logging;

namespace Nop.Services.Messages;

/// <summary>
/// Adds messages to the JSON list in TempData[<see cref="TEMP_DATA_KEY"/>] (items {type, message},
/// type "success", "warning" or "error"; message already HTML-encoded when asked); the host's pages
/// read and show them with <see cref="TakeNotifications"/>.
/// </summary>
public partial class NotificationService : INotificationService
{
    #region Fields

    private const string TEMP_DATA_KEY = "NopNotifications";

    private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger _logger;
    private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

    #endregion

    #region Ctor

    public NotificationService(IHttpContextAccessor httpContextAccessor,
        ILogger logger,
        ITempDataDictionaryFactory tempDataDictionaryFactory)
    {
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
        _tempDataDictionaryFactory = tempDataDictionaryFactory;
    }

    #endregion

    #region Utilities

    private void PrepareTempData(string type, string message, bool encode)
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext == null)
            return;

        var tempData = _tempDataDictionaryFactory.GetTempData(httpContext);
        var messages = tempData.Peek(TEMP_DATA_KEY) is string json ? JsonSerializer.Deserialize<List<NotifyData>>(json, _jsonOptions) : new List<NotifyData>();
        messages.Add(new NotifyData { Type = type, Message = encode ? WebUtility.HtmlEncode(message) : message });
        tempData[TEMP_DATA_KEY] = JsonSerializer.Serialize(messages, _jsonOptions);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads and removes the messages kept for this page
    /// </summary>
    public static IList<NotifyData> TakeNotifications(ITempDataDictionary tempData)
    {
        return tempData[TEMP_DATA_KEY] is string json ? JsonSerializer.Deserialize<List<NotifyData>>(json, _jsonOptions) : new List<NotifyData>();
    }

    public virtual void SuccessNotification(string message, bool encode = true) => PrepareTempData("success", message, encode);

    public virtual void WarningNotification(string message, bool encode = true) => PrepareTempData("warning", message, encode);

    public virtual void ErrorNotification(string message, bool encode = true, int timeout = 0) => PrepareTempData("error", message, encode);

    public virtual async Task ErrorNotificationAsync(Exception exception, bool logException = true)
    {
        if (exception == null)
            return;

        if (logException)
            await _logger.ErrorAsync(exception.Message, exception);

        ErrorNotification(exception.Message);
    }

    #endregion

    #region Nested class

    /// <summary>
    /// One message
    /// </summary>
    public partial class NotifyData
    {
        public string Type { get; set; }

        public string Message { get; set; }
    }

    #endregion
}
