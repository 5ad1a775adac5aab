/*
 * Record built on nopCommerce's BaseNopModel that carries one order's approval state and who
 * approved it, edit and approval flags, AVS and CVV2 codes with their texts, and a list of
 * reasons.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

public record BulkOrderCardModel : BaseNopModel
{
    public int OrderId { get; set; }
    public string CustomOrderNumber { get; set; }
    public bool Approved { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public string ApprovedBy { get; set; }
    public bool CanApprove { get; set; }
    public string AvsCode { get; set; }
    public string AvsText { get; set; }
    public bool AvsHold { get; set; }
    public string AvsSource { get; set; }
    public string Cvv2Code { get; set; }
    public string Cvv2Text { get; set; }
    public List<BulkOrderReasonModel> Reasons { get; set; }
    public bool CanEdit { get; set; }
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Reasons starts as an empty list so a new instance never has a null list, though the public
    /// setter can still replace it with null.
    /// </summary>
    public BulkOrderCardModel()
    {
        Reasons = new();
    }
}
