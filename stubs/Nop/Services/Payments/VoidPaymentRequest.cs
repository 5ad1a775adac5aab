// Stand-in for nopCommerce (written from the plug-in's calls): void request and result.
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;

namespace Nop.Services.Payments;

/// <summary>
/// Asks the order's payment method to void its authorization.
/// </summary>
public partial class VoidPaymentRequest
{
    public Order Order { get; set; }
}

/// <summary>
/// What a payment method answers to a void request.
/// </summary>
public partial class VoidPaymentResult
{
    public IList<string> Errors { get; set; } = new List<string>();

    public bool Success => !Errors.Any();

    public PaymentStatus NewPaymentStatus { get; set; }
}
