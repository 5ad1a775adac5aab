// Stand-in for nopCommerce (written from the plug-in's calls): payment status.
namespace Nop.Core.Domain.Payments;

/// <summary>
/// Payment status (stored as Order.PaymentStatusId).
/// </summary>
public enum PaymentStatus
{
    Pending = 10,
    Authorized = 20,
    Paid = 30,
    PartiallyRefunded = 35,
    Refunded = 40,
    Voided = 50
}
