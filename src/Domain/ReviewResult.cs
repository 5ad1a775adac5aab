using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;

/// <summary>
/// The review reasons for one order and the flag level they name.
/// </summary>
public class ReviewResult
{
    #region Properties

    /// <summary>
    /// The highest flag level among the reasons, <see cref="FlagLevel.Clear"/> when there are none.
    /// </summary>
    public FlagLevel FlagLevel => Reasons.Any() ? Reasons.Max(reason => reason.Level) : FlagLevel.Clear;

    /// <summary>
    /// The highest flag level among the non-informational reasons, <see cref="FlagLevel.Clear"/> when none remains.
    /// </summary>
    public FlagLevel SuggestFlagLevel => Reasons.Where(reason => !IsInformational(reason.Reason)).Select(reason => reason.Level).DefaultIfEmpty(FlagLevel.Clear).Max();

    /// <summary>
    /// True for reasons that are informational only; the IP-state mismatch is the only one.
    /// </summary>
    public static bool IsInformational(ReviewReason reason)
    {
        // Informational reasons still count toward FlagLevel but are left out of SuggestFlagLevel.
        // Example: an IpStateMismatch at a high level plus one other reason at a lower level gives
        // a high FlagLevel and the lower SuggestFlagLevel. With only IpStateMismatch,
        // SuggestFlagLevel is Clear. Max compares the enum's numeric values, so FlagLevel members
        // must rise with severity.
        return reason == ReviewReason.IpStateMismatch;
    }

    /// <summary>
    /// The reason texts joined by "; ".
    /// </summary>
    public string ReasonsText => string.Join("; ", Reasons.Select(reason => reason.Text));

    /// <summary>
    /// Every reason raised.
    /// </summary>
    public List<ReviewReasonItem> Reasons { get; } = new();

    /// <summary>
    /// True when the AVS check calls for a hold.
    /// </summary>
    public bool AvsHold { get; set; }

    /// <summary>
    /// True when the IP country does not match.
    /// </summary>
    public bool IpCountryMismatch { get; set; }

    /// <summary>
    /// True when the IP state does not match.
    /// </summary>
    public bool IpStateMismatch { get; set; }

    /// <summary>
    /// Whether the zip code matched, null when unknown.
    /// </summary>
    public bool? ZipMatch { get; set; }

    /// <summary>
    /// True when the capture failed.
    /// </summary>
    public bool CaptureFailed { get; set; }

    #endregion
}

/// <summary>
/// One review reason and the flag level it carries.
/// </summary>
public class ReviewReasonItem
{
    #region Properties

    /// <summary>
    /// The reason's kind.
    /// </summary>
    public ReviewReason Reason { get; set; }

    /// <summary>
    /// The flag level this reason raises.
    /// </summary>
    public FlagLevel Level { get; set; }

    /// <summary>
    /// The reason text.
    /// </summary>
    public string Text { get; set; }

    #endregion
}
