/*
 * Carries the plugin's settings to and from the admin configuration page as a record deriving from
 * BaseNopModel, with each attributed property taking its label from the named locale resource key.
 */
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

/// <summary>
/// Represents a plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Fields.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Held as one free-form string; the model applies no format or validation to it, and the same
    /// holds for AvsMatchCodes.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Fields.AvsHoldCodes")]
    public string AvsHoldCodes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Fields.AvsMatchCodes")]
    public string AvsMatchCodes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Fields.FlagIpCountryMismatch")]
    public bool FlagIpCountryMismatch { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Fields.FlagIpStateMismatch")]
    public bool FlagIpStateMismatch { get; set; }

    /// <summary>
    /// Has no display-name attribute, so no localized label is tied to it; CityDatabaseDate is
    /// nullable and may stay null.
    /// </summary>
    public bool CityDatabaseFound { get; set; }

    public DateTime? CityDatabaseDate { get; set; }

    /// <summary>
    /// The resource key repeats the lower-case property name, so renaming either one leaves the
    /// other unchanged.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Fields.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Fields.SerialNumber")]
    public string? SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Fields.StoreUrl")]
    public string? StoreUrl { get; set; }
    public LicenseStatus LicenseStatus { get; set; }
    /// <summary>
    /// Kept as a nullable string rather than a DateTime, so its text is not checked as a date here.
    /// </summary>
    public string? TrialPeriodEnd { get; set; }

    #endregion
}
