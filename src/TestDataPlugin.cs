using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Http;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    /// <summary>
    /// Licence check of the plugin: the trial period of the store and the registration of its serial number
    /// on the licence server. Only a confirmation of the licence server registers a store; after the trial
    /// period an unconfirmed store is blocked.
    /// </summary>
    public class TestDataPlugin
    {
        #region Fields

        // Answers of the licence server per serial number and store URL, kept for the application run
        private static readonly ConcurrentDictionary<string, (LicenseStatus Status, string Message)> _registerAnswers = new();

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILocalizationService _localizationService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly List<string> _errors = new();
        private DateTime? _trialEndUtc;

        #endregion

        #region Ctor

        public TestDataPlugin(IHttpClientFactory httpClientFactory,
            ILocalizationService localizationService,
            ISettingService settingService,
            IStoreContext storeContext)
        {
            _httpClientFactory = httpClientFactory;
            _localizationService = localizationService;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        #endregion

        #region Utilities

        private async Task<string> GetResourceAsync(string key, params object[] args)
        {
            var format = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.LocaleKeyPrefix + key);

            return args.Any() ? string.Format(format, args) : format;
        }

        private async Task<string> GetSerialNumberAsync()
        {
            var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();

            return settings.SerialNumber?.Trim() ?? string.Empty;
        }

        private static string GetAnswerKey(string serialNumber, string storeUrl) => $"{serialNumber}\n{storeUrl}";

        /// <summary>
        /// Gets the end of the trial period; the trial starts with the first licence check and its start is kept
        /// in a setting outside the plugin settings, so uninstalling the plugin does not restart it
        /// </summary>
        private async Task<DateTime> GetTrialEndUtcAsync()
        {
            if (_trialEndUtc.HasValue)
                return _trialEndUtc.Value;

            var value = await _settingService.GetSettingByKeyAsync<string>(BulkOrderProcessingDefaults.TrialStartSettingKey);
            DateTime startUtc;
            if (string.IsNullOrWhiteSpace(value))
            {
                startUtc = DateTime.UtcNow;
                await _settingService.SetSettingAsync(BulkOrderProcessingDefaults.TrialStartSettingKey,
                    startUtc.ToString("o", CultureInfo.InvariantCulture));
            }
            else if (!DateTime.TryParse(value, CultureInfo.InvariantCulture,
                         DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out startUtc)
                     || startUtc > DateTime.UtcNow)
            {
                // an unreadable or future start gives no trial period
                startUtc = DateTime.MinValue;
            }

            _trialEndUtc = startUtc.AddDays(BulkOrderProcessingDefaults.TrialPeriodDays);

            return _trialEndUtc.Value;
        }

        /// <summary>
        /// Posts a request to the licence server; only a success status code with the expected status is a confirmation
        /// </summary>
        /// <returns>Whether the server confirmed, the status it answered and its message (the refusal reason)</returns>
        private async Task<(bool Confirmed, string Status, string Message)> AskLicenceServerAsync(string path, object request, string confirmedStatus)
        {
            try
            {
                var httpClient = _httpClientFactory.CreateClient(NopHttpDefaults.DefaultHttpClient);
                using var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                using var response = await httpClient.PostAsync(BulkOrderProcessingDefaults.LicenseServerUrl + path, content);

                var body = await response.Content.ReadAsStringAsync();
                JObject answer = null;
                try
                {
                    answer = JObject.Parse(body);
                }
                catch (JsonException)
                {
                    // not a licence server answer
                }

                var status = answer?.Value<string>("status");
                var message = answer?.Value<string>("message");
                if (string.IsNullOrWhiteSpace(message))
                    message = $"{(int)response.StatusCode} {response.ReasonPhrase}";

                return (response.IsSuccessStatusCode && string.Equals(status, confirmedStatus, StringComparison.Ordinal), status, message);
            }
            catch (Exception exception)
            {
                return (false, null, exception.Message);
            }
        }

        /// <summary>
        /// Gets the kept answer of the licence server for the serial number, asking the server once per application run
        /// </summary>
        private async Task<(LicenseStatus Status, string Message)?> GetRegisterAnswerAsync(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
                return null;

            var key = GetAnswerKey(serialNumber, await GetStoreUrlAsync());
            if (!_registerAnswers.ContainsKey(key))
                await RefreshRegisterAsync();

            return _registerAnswers.TryGetValue(key, out var answer) ? answer : null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the licence status of the store
        /// </summary>
        /// <returns>Registered only on the licence server's confirmation; TrialExpired for any other store after the trial period</returns>
        public async Task<LicenseStatus> GetLicenseStatusAsync()
        {
            var trialEndUtc = await GetTrialEndUtcAsync();
            var answer = await GetRegisterAnswerAsync(await GetSerialNumberAsync());

            if (answer?.Status == LicenseStatus.Registered)
                return LicenseStatus.Registered;

            if (DateTime.UtcNow >= trialEndUtc)
                return LicenseStatus.TrialExpired;

            return answer?.Status ?? LicenseStatus.Unregistered;
        }

        /// <summary>
        /// Gets the message about the licence status
        /// </summary>
        /// <returns>Null when there is nothing to report; otherwise the text for the status</returns>
        public async Task<string> GetMessageAboutLicenceAsync()
        {
            var status = await GetLicenseStatusAsync();
            if (status == LicenseStatus.Registered)
                return null;

            var answer = await GetRegisterAnswerAsync(await GetSerialNumberAsync());
            var trialEnd = GetTrialPeriodEnd();
            var refusal = answer.HasValue ? await GetResourceAsync("Licence.SerialRefused", answer.Value.Message) : null;

            return status switch
            {
                LicenseStatus.TrialExpired => string.Join(" ", new[] { await GetResourceAsync("Licence.TrialExpired", trialEnd), refusal }.Where(text => !string.IsNullOrEmpty(text))),
                LicenseStatus.Unregistered when refusal is null => await GetResourceAsync("Licence.Trial", trialEnd),
                _ => string.Join(" ", new[] { refusal, await GetResourceAsync("Licence.Trial", trialEnd) }.Where(text => !string.IsNullOrEmpty(text)))
            };
        }

        /// <summary>
        /// Gets the URL of the current store (the licence is bound to it)
        /// </summary>
        public async Task<string> GetStoreUrlAsync()
        {
            var store = await _storeContext.GetCurrentStoreAsync();

            return store?.Url?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Gets the end date of the trial period as text
        /// </summary>
        public string GetTrialPeriodEnd()
        {
            var trialEndUtc = _trialEndUtc ?? GetTrialEndUtcAsync().GetAwaiter().GetResult();

            return trialEndUtc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Asks the licence server whether the serial number is valid for the store URL and keeps its answer
        /// </summary>
        public async Task RefreshRegisterAsync()
        {
            var serialNumber = await GetSerialNumberAsync();
            if (string.IsNullOrEmpty(serialNumber))
                return;

            var storeUrl = await GetStoreUrlAsync();
            var (confirmed, status, message) = await AskLicenceServerAsync("api/register", new { serialNumber, storeUrl }, nameof(LicenseStatus.Registered));

            LicenseStatus refusal;
            if (!Enum.TryParse(status, false, out refusal) || !Enum.IsDefined(refusal) || refusal == LicenseStatus.Registered)
                refusal = LicenseStatus.ContactToSupport;

            _registerAnswers[GetAnswerKey(serialNumber, storeUrl)] = confirmed ? (LicenseStatus.Registered, message) : (refusal, message);
        }

        /// <summary>
        /// Asks the licence server for another trial period
        /// </summary>
        /// <returns>True only when the licence server agreed; otherwise false, and the errors hold the reason</returns>
        public async Task<bool> RenewTrialPeriodAsync()
        {
            _errors.Clear();

            var storeUrl = await GetStoreUrlAsync();
            var (confirmed, _, message) = await AskLicenceServerAsync("api/trial", new { storeUrl }, "TrialRenewed");
            if (!confirmed)
            {
                _errors.Add(await GetResourceAsync("Licence.TrialNotRenewed", message));
                return false;
            }

            await _settingService.SetSettingAsync(BulkOrderProcessingDefaults.TrialStartSettingKey,
                DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            _trialEndUtc = null;

            return true;
        }

        /// <summary>
        /// Gets whether the last request left errors
        /// </summary>
        public bool HasErrors() => _errors.Any();

        /// <summary>
        /// Gets the errors of the last request
        /// </summary>
        public IEnumerable<string> GetErrors() => _errors;

        #endregion
    }
}
