// Stand-in for nopCommerce (written from the plug-in's calls): capture request and result.
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;

namespace Nop.Services.Payments;

/// <summary>
/// Asks the order's payment method to capture its authorized amount.
/// </summary>
public partial class CapturePaymentRequest
{
    public Order Order { get; set; }
}

/// <summary>
/// What a payment method answers to a capture request.
/// </summary>
public partial class CapturePaymentResult
{
    public IList<string> Errors { get; set; } = new List<string>();

    public bool Success => !Errors.Any();

    public PaymentStatus NewPaymentStatus { get; set; }

    public string CaptureTransactionId { get; set; }

    public string CaptureTransactionResult { get; set; }
}
