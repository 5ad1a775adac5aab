/*
 * Works out a carrier name and tracking link for a shipment's tracking number. Find normalizes the
 * number, then tries these sources in turn: an explicitly chosen carrier, the number's shape, the
 * shipping method's names, and two fixed digit patterns. Every lookup scans the static Carriers
 * table in order and takes the first regex match. Result turns the chosen carrier's URL format
 * into a link.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

public static class CarrierTracking
{
    public static (string CarrierName, string TrackingUrl) Find(
        string trackingNumber, string? checkedCarrier,
        string? shippingMethodSystemName, string? shippingMethod,
        bool hasTrackerUrl)
    {
        // Removes whitespace and hyphens and upper-cases the rest, so " 1z-99 ab " becomes
        // "1Z99AB". A blank or null number stops here with no carrier.
        var number = Normalize(trackingNumber);
        if (string.IsNullOrEmpty(number))
            return (null, null);

        // --- 1) Explicitly selected carrier ---
        if (!string.IsNullOrWhiteSpace(checkedCarrier))
        {
            // An explicit choice ends the search even when the number fits no pattern of that
            // carrier.
            var selected = CarrierFromName(checkedCarrier);
            // Unrecognized carriers are recorded by the given name, without a tracking link.
            return selected == null ? (checkedCarrier.Trim(), null) : Result(selected, number);
        }

        // --- 2) Auto-detect from the tracking number shape ---
        var shape = Carriers.FirstOrDefault(carrier => carrier.NumberShape?.IsMatch(number) ?? false);
        // A shape match is accepted at once only if the number has letters. A digits-only match
        // waits until the shipping method's carrier has had its chance.
        var containsLetters = number.Any(char.IsLetter);

        if (shape != null && containsLetters)
            return Result(shape, number);

        // The method's system name is checked first, then its display name.
        var methodCarrier = CarrierFromName(shippingMethodSystemName) ?? CarrierFromName(shippingMethod);
        if (methodCarrier is not null && methodCarrier.NumberPattern.IsMatch(number))
            return Result(methodCarrier, number);

        if (shape != null)
            return Result(shape, number);

        // With a tracker URL and no carrier named by the shipping method, the generic digit
        // fallbacks below are skipped.
        if (hasTrackerUrl && methodCarrier == null)
            return (null, null);

        // "PRO" plus at least nine digits, so "pro-123 456 789" normalizes to "PRO123456789" and
        // matches.
        if (Regex.IsMatch(number, @"^PRO\d{9,}$", RegexOptions.CultureInvariant))
            return Result(Saia, number);
        // Any remaining all-digit number of nine or more digits.
        if (Regex.IsMatch(number, @"^\d{9,}$", RegexOptions.CultureInvariant))
            return Result(ThirdPartyParcel, number);
        return (null, null);
    }

    // Carrier without a tracking link or a distinctive number shape.
    private static Carrier Untracked(string name, string namePattern, bool ignoreMixedCase)
        => new Carrier(name, null, namePattern, ignoreMixedCase, null, "");

    // Carrier whose name pattern matches the given carrier or shipping method name.
    private static Carrier? CarrierFromName(string? name)
    {
        // A null or blank name yields null, so callers can chain lookups with ??.
        if (string.IsNullOrWhiteSpace(name))
            return null;

        // The table order decides which carrier wins when several name patterns match.
        return Carriers.FirstOrDefault(carrier => carrier.NamePattern.IsMatch(name));
    }

    /// <summary>
    /// Both number regexes are case-sensitive, so they depend on this upper-casing.
    /// </summary>
    private static string Normalize(string? trackingNumber)
        => string.IsNullOrWhiteSpace(trackingNumber)
            ? string.Empty
            : new string(trackingNumber.Where(c => !char.IsWhiteSpace(c) && c != '-').ToArray()).ToUpperInvariant();

    /// <summary>
    /// The URL is null when the carrier has no format string, as with Untracked entries. Otherwise
    /// the escaped number fills {0}.
    /// </summary>
    private static (string CarrierName, string TrackingUrl) Result(Carrier carrier, string trackingNumber)
    {
        var url = string.IsNullOrEmpty(carrier.Url) || string.IsNullOrEmpty(trackingNumber)
            ? null
            : string.Format(carrier.Url, Uri.EscapeDataString(trackingNumber));
        return (carrier.Name, url);
    }

    /// <summary>
    /// Shape detection and name lookup both take the first match, so reordering entries changes
    /// results.
    /// </summary>
    private static readonly Carrier[] Carriers =
    {
        new Carrier("", "", "", false, "", ""),
        new Carrier("", "", "", false, "", ""),
        new Carrier("", "", "", true, "", ""),
        new Carrier("", "", "", false, "", ""),
        new Carrier("", "", "", true, "", ""),
        new Carrier("", "", "", true, null, ""),
        new Carrier("", null, "", true, null, ""),
        new Carrier("", "", "", true, "", ""),
        new Carrier("", "", "", true, "", ""),
        new Carrier("", "", "", false, null, ""),
        new Carrier("", "", "", false, null, ""),
        Untracked("", "", false),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", false),
        Untracked("", "", true),
        Untracked("", "", false),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", true),
        Untracked("", "", false),
        Untracked("", "", false),
    };

    /// <summary>
    /// Static initializers run in textual order, so Carriers must stay declared above these
    /// lookups. Otherwise First would run against a null array.
    /// </summary>
    private static readonly Carrier Saia = Carriers.First(carrier => carrier.Name == "");

    private static readonly Carrier ThirdPartyParcel = Carriers.First(carrier => carrier.Name == "");

    // One entry per carrier. NamePattern matches carrier and shipping method names; NumberShape
    // identifies the carrier from the tracking number alone; NumberPattern accepts numbers once
    // the carrier is known from the shipping method.
    private sealed class Carrier(string name, string? url, string namePattern, bool ignoreMixedCase, string? shape, string number)
    {
        public string Name { get; } = name;

        // Format string for the tracking link; {0} receives the escaped tracking number.
        public string? Url { get; } = url;

        /// <summary>
        /// ignoreMixedCase affects only name matching, never the number regexes.
        /// </summary>
        public Regex NamePattern { get; } = new Regex(namePattern,
            RegexOptions.CultureInvariant | (ignoreMixedCase ? RegexOptions.IgnoreCase : RegexOptions.None));

        /// <summary>
        /// An empty or null shape leaves this null, and Find treats that as no match.
        /// </summary>
        public Regex? NumberShape { get; } = string.IsNullOrEmpty(shape)
            ? null
            : new Regex("" + shape + "", RegexOptions.CultureInvariant);

        /// <summary>
        /// Unlike NumberShape, this is always built, so Find can use it without a null check.
        /// </summary>
        public Regex NumberPattern { get; } = new Regex("" + number + "", RegexOptions.CultureInvariant);
    }
}
