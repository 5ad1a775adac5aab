/*
 * Resolves AVS and CVV2 authorization codes for orders and turns them into descriptions and hold
 * or match decisions. At checkout the codes are normalized and saved directly. For existing
 * orders, EnsureCodesAsync first keeps only orders that are due. FindCodesAsync then searches
 * custom values, transaction results and order notes, in that priority. Found codes are saved and
 * copied into the caller's dictionary. A static map of recent check times, shared by every
 * instance, stops the same order from being searched again within the recheck minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

/// <summary>
/// Implementation of the AVS/CVV service — captures codes at checkout and resolves them for existing orders.
/// </summary>
public class AvsResultService : IAvsResultService
{
    #region Constants

    /// <summary>
    /// AVS codes that have localized resources; DescribeAsync returns any other code unchanged, and
    /// lookup ignores case.
    /// </summary>
    private static readonly string[] AvsCodes =
    [
        "A", "B", "C", "D", "E", "F", "G", "H", "M", "N", "P", "I", "S", "U", "J", "X",
        "CvvServiceUnavailable", "K"
    ];
    /// <summary>
    /// CVV2 codes that have localized resources, used the same way as the AVS list when
    /// DescribeAsync is called for a CVV code.
    /// </summary>
    private static readonly string[] CvvCodes = ["M", "N", "P", "S", "U", "X", "CvvServiceUnavailable"];

    /// <summary>
    /// Keyed by the exact pattern text and shared by all instances; a pattern that fails to compile
    /// is stored as null, so it is not compiled again.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Regex> CompiledRegexes = new(StringComparer.Ordinal);
    /// <summary>
    /// Maps an order id to the UTC ticks of its last search; WasRecentlyChecked reads it and
    /// RememberChecked writes and prunes it.
    /// </summary>
    private static readonly ConcurrentDictionary<int, long> RecentlyCheckedOrders = new();

    #endregion

    #region Fields

    private readonly ZENDATRALogger zendatraLogger;
    private readonly IBulkOrderDataService orderDataService;
    private readonly ILocalizationService localizationService;
    private readonly IRepository<OrderNote> orderNoteRepository;
    private readonly ISettingService settingService;

    /// <summary>
    /// Stays null until GetSettingsAsync is first called.
    /// </summary>
    private BulkOrderProcessingSettings settings;

    #endregion

    #region Ctor

    public AvsResultService(ZENDATRALogger zendatraLogger,
        IBulkOrderDataService orderDataService,
        ILocalizationService localizationService,
        IRepository<OrderNote> orderNoteRepository,
        ISettingService settingService)
    {
        this.zendatraLogger = zendatraLogger;
        this.orderDataService = orderDataService;
        this.localizationService = localizationService;
        this.orderNoteRepository = orderNoteRepository;
        this.settingService = settingService;
    }

    #endregion

    #region Utilities

    private async Task<BulkOrderProcessingSettings> GetSettingsAsync()
    {
        // Settings are loaded on the first call only, so later changes to the saved settings are
        // not seen by this instance.
        settings ??= await settingService.LoadSettingAsync<BulkOrderProcessingSettings>();

        return settings;
    }

    private static string NormalizeCode(string code)
    {
        // Blank input gives null, so callers test for "no code" with one null check.
        if (string.IsNullOrWhiteSpace(code))
            return null;

        // Trims, upper-cases and cuts to MaxCodeLength, so " y " becomes "Y".
        code = code.Trim().ToUpperInvariant();

        return code.Length > BulkOrderProcessingDefaults.MaxCodeLength
            ? code[..BulkOrderProcessingDefaults.MaxCodeLength]
            : code;
    }

    private static Regex GetRegex(string pattern)
    {
        // A blank or invalid pattern gives null, which MatchCode treats as no code found.
        if (string.IsNullOrWhiteSpace(pattern))
            return null;

        return CompiledRegexes.GetOrAdd(pattern, key =>
        {
            try
            {
                // The timeout bounds each match; MatchCode catches the timeout exception.
                return new Regex(key, RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(BulkOrderProcessingDefaults.RegexTimeoutMilliseconds));
            }
            catch (ArgumentException)
            {
                return null;
            }
        });
    }

    private static string MatchCode(Regex regex, string value)
    {
        if (regex == null || string.IsNullOrWhiteSpace(value))
            return null;

        try
        {
            var match = regex.Match(value);

            // Only the first capture group is used, so a pattern without a group, or whose group
            // did not take part, yields null; "AVS=(\w)" on "AVS=y;" gives "Y".
            return match.Success && match.Groups.Count > 1 && match.Groups[1].Success
                ? NormalizeCode(match.Groups[1].Value)
                : null;
        }
        catch (RegexMatchTimeoutException)
        {
            // A pathological pattern must not fail order processing; the code stays unfound.
            return null;
        }
    }

    private static IList<string> ParseList(string value)
    {
        // A null list gives an empty list; blanks are dropped, entries are trimmed and their order
        // is kept, and that order is the name priority.
        return (value ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();
    }

    // First custom value (in priority order) that parses to a code.
    private static string GetCodeFromCustomValues(CustomValues customValues, IList<string> names)
    {
        if (customValues == null || !customValues.Any() || !names.Any())
            return null;

        foreach (var name in names)
        {
            // Stored names are trimmed and compared ignoring case; when several custom values
            // share a name, only the first is read.
            var value = customValues.FirstOrDefault(customValue =>
                string.Equals(customValue.Name?.Trim(), name, StringComparison.InvariantCultureIgnoreCase))?.Value;

            if (string.IsNullOrWhiteSpace(value))
                continue;

            value = value.Trim();

            // Text from the first double quote onward is dropped, so 'Y"x' gives "Y"; a quote at
            // position 0 leaves the value as it is.
            var quote = value.IndexOf('"', StringComparison.Ordinal);
            if (quote > 0)
                value = value[..quote].Trim();

            // A value longer than MaxCodeLength is skipped, not truncated, and the next name is
            // tried.
            if (value.Length <= BulkOrderProcessingDefaults.MaxCodeLength)
                return value.ToUpperInvariant();
        }

        return null;
    }

    /// <summary>
    /// Each code is set only while it is still empty, so the first source to find it wins; AVS and
    /// CVV2 may come from different sources.
    /// </summary>
    private static void AssignFoundCodes(AvsCvvResult result, string avsCode, string cvv2Code, AvsSource source)
    {
        if (string.IsNullOrEmpty(result.AvsCode) && !string.IsNullOrEmpty(avsCode))
        {
            result.AvsCode = avsCode;
            result.AvsSource = source;
        }

        if (string.IsNullOrEmpty(result.Cvv2Code) && !string.IsNullOrEmpty(cvv2Code))
        {
            result.Cvv2Code = cvv2Code;
            result.Cvv2Source = source;
        }
    }

    // Codes found in the payment transaction identifiers or the order notes. Order notes are
    // scanned in id chunks.
    private async Task<IDictionary<int, AvsCvvResult>> FindCodesAsync(IList<Order> orders, BulkOrderProcessingSettings settings)
    {
        // One result per order id; ToDictionary throws if the list holds the same id twice.
        var results = orders.ToDictionary(order => order.Id, _ => new AvsCvvResult());
        var avsNames = ParseList(settings.AvsCustomValueNames);
        var cvv2Names = ParseList(settings.Cvv2CustomValueNames);
        var avsRegex = GetRegex(settings.AvsRegex);
        var cvv2Regex = GetRegex(settings.Cvv2Regex);

        // Per order, transaction identifiers (custom values by priority, then fields) are checked
        // before any note.
        foreach (var order in orders)
        {
            var result = results[order.Id];

            // The custom values XML is parsed only when at least one name list is configured.
            if (avsNames.Any() || cvv2Names.Any())
            {
                var customValues = new CustomValues();
                customValues.FillByXml(order.CustomValuesXml, false);

                AssignFoundCodes(result,
                    GetCodeFromCustomValues(customValues, avsNames),
                    GetCodeFromCustomValues(customValues, cvv2Names),
                    AvsSource.CustomValues);
            }

            // The authorization result is tried first, and later sources are read only while the
            // result is not complete.
            if (!result.IsComplete)
                AssignFoundCodes(result,
                    MatchCode(avsRegex, order.AuthorizationTransactionResult),
                    MatchCode(cvv2Regex, order.AuthorizationTransactionResult),
                    AvsSource.TransactionResult);

            // The capture result can fill a code that the authorization result did not give.
            if (!result.IsComplete)
                AssignFoundCodes(result,
                    MatchCode(avsRegex, order.CaptureTransactionResult),
                    MatchCode(cvv2Regex, order.CaptureTransactionResult),
                    AvsSource.TransactionResult);
        }

        // Only orders that are still incomplete go on to the note scan.
        var orderIds = orders
            .Where(order => !results[order.Id].IsComplete)
            .Select(order => order.Id)
            .ToArray();

        // Notes are read only when enabled, when some order is still incomplete and when at least
        // one regex compiled; ids are queried 1000 at a time, which bounds the id list in each
        // query.
        if (settings.ParseOrderNotes && orderIds.Length > 0 && (avsRegex != null || cvv2Regex != null))
            foreach (var chunk in orderIds.Chunk(1000))
            {
                // Newest first, with ties broken by the higher id, so with first-wins assignment
                // the most recent matching note supplies the code.
                var notes = await orderNoteRepository.Table
                        .Where(note => chunk.Contains(note.OrderId))
                        .OrderByDescending(note => note.CreatedOnUtc)
                        .ThenByDescending(note => note.Id)
                        .ToListAsync();

                foreach (var note in notes)
                {
                    var result = results[note.OrderId];

                    if (!result.IsComplete)
                        AssignFoundCodes(result,
                            MatchCode(avsRegex, note.Note),
                            MatchCode(cvv2Regex, note.Note),
                            AvsSource.OrderNote);
                }
            }

        return results;
    }

    private static bool WasRecentlyChecked(int orderId, long checkedAfterTicks)
    {
        // True when the order's last search was at or after the cutoff.
        return RecentlyCheckedOrders.TryGetValue(orderId, out var lastCheckedTicks) && lastCheckedTicks >= checkedAfterTicks;
    }

    private static void RememberChecked(int orderId, long nowTicks, long checkedAfterTicks)
    {
        // When the map grows past MaxAvsCheckedOrders, entries older than the cutoff are removed;
        // if it is still too large the whole map is cleared, so those orders can be searched
        // again.
        RecentlyCheckedOrders[orderId] = nowTicks;

        if (RecentlyCheckedOrders.Count <= BulkOrderProcessingDefaults.MaxAvsCheckedOrders)
            return;

        foreach (var expired in RecentlyCheckedOrders.Where(item => item.Value < checkedAfterTicks).ToList())
            RecentlyCheckedOrders.TryRemove(expired.Key, out _);

        if (RecentlyCheckedOrders.Count > BulkOrderProcessingDefaults.MaxAvsCheckedOrders)
            RecentlyCheckedOrders.Clear();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Save the authorization codes of a newly placed order
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="avs">AVS code</param>
    /// <param name="cvv2">CVV2 code</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SaveFromCheckoutAsync(Order order, string avs, string cvv2)
    {
        // A null order throws before any code is normalized.
        ArgumentNullException.ThrowIfNull(order);

        avs = NormalizeCode(avs);
        cvv2 = NormalizeCode(cvv2);

        // Nothing is saved when both codes are blank.
        if (avs == null && cvv2 == null)
            return;

        await orderDataService.SaveCodesAsync(order, avs, cvv2, AvsSource.Checkout);
    }

    /// <summary>
    /// Fill AVS/CVV codes for orders that lack them — orders that are not due are skipped. Found codes
    /// are persisted and reflected in the <paramref name="orderData"/> dictionary.
    /// </summary>
    /// <param name="orders">Orders</param>
    /// <param name="orderData">Dictionary of order ID to order data info (is modified).</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task EnsureCodesAsync(IList<Order> orders, IDictionary<int, BulkOrderData> orderData)
    {
        // Null or empty input is ignored, and no settings are loaded.
        if (orders == null || !orders.Any() || orderData == null)
            return;

        var settings = await GetSettingsAsync();
        var utcNow = DateTime.UtcNow;
        // Only orders created within the last AvsRecheckDays days are searched, and orders
        // searched within the last AvsRecheckMinutes minutes are skipped.
        var youngerThanUtc = utcNow.AddDays(-BulkOrderProcessingDefaults.AvsRecheckDays);
        var checkedAfterTicks = utcNow.AddMinutes(-BulkOrderProcessingDefaults.AvsRecheckMinutes).Ticks;

        // An order is due only when its data entry is missing or has no AVS code, so an order with
        // an AVS code but no CVV2 is never searched.
        var dueOrders = orders.Where(order =>
        {
            orderData.TryGetValue(order.Id, out var data);

            return string.IsNullOrEmpty(data?.AvsCode) &&
                   order.CreatedOnUtc >= youngerThanUtc &&
                   !WasRecentlyChecked(order.Id, checkedAfterTicks);
        }).ToList();

        if (!dueOrders.Any())
            return;

        var results = await FindCodesAsync(dueOrders, settings);

        foreach (var order in dueOrders)
        {
            // Recorded even when nothing is found, so an order with no result waits out the
            // recheck minutes before it is tried again.
            RememberChecked(order.Id, utcNow.Ticks, checkedAfterTicks);

            // Missing or null entries are created, so every due order that gets a code has data in
            // the caller's dictionary.
            if (!orderData.TryGetValue(order.Id, out var data) || data == null)
            {
                data = new BulkOrderData { OrderId = order.Id };
                orderData[order.Id] = data;
            }

            var result = results[order.Id];
            // Codes already present are kept; only missing ones are taken from the search.
            var avs = string.IsNullOrEmpty(data.AvsCode) ? result.AvsCode : null;
            var cvv2 = string.IsNullOrEmpty(data.Cvv2Code) ? result.Cvv2Code : null;

            if (avs == null && cvv2 == null)
                continue;

            // The source is the AVS source when a new AVS code is saved; otherwise it is the
            // existing AVS source if set, else the CVV2 source. With no AVS found and CVV2 "M"
            // from a note, the source is OrderNote.
            var source = avs != null
                ? result.AvsSource
                : data.AvsSource != AvsSource.None
                    ? data.AvsSource
                    : result.Cvv2Source;

            await orderDataService.SaveCodesAsync(order, avs, cvv2, source);

            // Only successfully found codes are propagated — the in-memory order data stays untouched by not-found orders.
            data.AvsCode = avs ?? data.AvsCode;
            data.Cvv2Code = cvv2 ?? data.Cvv2Code;
            // The stored source is replaced even when only CVV2 was filled.
            data.AvsSource = source;

            // Logs the raw search result, both sources included, only when debug info is on.
            if (settings.showDebugInfo)
                await zendatraLogger.LogMessageAsync($"Bulk Order Processing. AVS key {order.CustomOrderNumber} (id = {order.Id}) is filled ({result.AvsCode}, {result.AvsSource}, {result.Cvv2Code}, {result.Cvv2Source})");
        }
    }

    /// <summary>
    /// Gets the localized description of an AVS/CVV code, or the raw code for unknown codes
    /// </summary>
    /// <param name="code">AVS or CVV2 code</param>
    /// <param name="isCvv">Is the code a CVV2 code</param>
    /// <returns>A task that represents the asynchronous operation, wrapping the code description</returns>
    public virtual async Task<string> DescribeAsync(string code, bool isCvv)
    {
        // Blank input gives an empty string, not null.
        if (string.IsNullOrWhiteSpace(code))
            return string.Empty;

        code = code.Trim().ToUpperInvariant();

        var codes = isCvv ? CvvCodes : AvsCodes;
        // Unknown codes come back trimmed and upper-cased, so " z" gives "Z".
        if (!codes.Contains(code, StringComparer.OrdinalIgnoreCase))
            return code;

        // The key is the enum prefix plus the code, so AVS "M" looks up
        // "Enums.Nop.Core.Domain.Orders.AvsResult.M".
        var resourceName = (isCvv ? "Enums.Nop.Core.Domain.Orders.Cvv2Result." : "Enums.Nop.Core.Domain.Orders.AvsResult.") + code;

        return await localizationService.GetResourceAsync(resourceName);
    }

    /// <summary>
    /// Determines whether an authorization code is on the configured payment-hold list
    /// </summary>
    /// <param name="code">AVS or CVV2 code</param>
    /// <param name="settings">Settings</param>
    /// <returns>true - the order should remain in the payment window due to this code; otherwise, false</returns>
    public virtual bool IsHold(string code, BulkOrderProcessingSettings settings)
    {
        // A blank code or a missing or empty hold list gives false.
        if (string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(settings?.AvsHoldCodes))
            return false;

        // The list is split on commas and trimmed, and the trimmed code is compared ignoring case;
        // with "N, U" and code "n" the result is true.
        return settings.AvsHoldCodes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Contains(code.Trim(), StringComparer.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Determines whether an authorization code is on the configured payment-match list
    /// </summary>
    /// <param name="code">AVS or CVV2 code</param>
    /// <param name="settings">Settings</param>
    /// <returns>true - the code indicates a positive match; otherwise, false</returns>
    public virtual bool IsMatch(string code, BulkOrderProcessingSettings settings)
    {
        // A blank code or a missing or empty match list gives false.
        if (string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(settings?.AvsMatchCodes))
            return false;

        // Matching works as in IsHold, but against AvsMatchCodes; with "Y,X" and code " y" the
        // result is true.
        return settings.AvsMatchCodes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Contains(code.Trim(), StringComparer.InvariantCultureIgnoreCase);
    }

    #endregion
}
