// Stand-in for nopCommerce (written from the plug-in's calls): payment result.
using Nop.Core.Domain.Payments;

namespace Nop.Services.Payments;

/// <summary>
/// What a payment method answers to a payment request.
/// </summary>
public partial class ProcessPaymentResult
{
    public IList<string> Errors { get; set; } = new List<string>();

    public bool Success => !Errors.Any();

    public PaymentStatus NewPaymentStatus { get; set; }

    public string AvsResult { get; set; }

    public string Cvv2Result { get; set; }

    public string AuthorizationTransactionId { get; set; }

    public string AuthorizationTransactionResult { get; set; }

    public string CaptureTransactionId { get; set; }

    public string CaptureTransactionResult { get; set; }
}
