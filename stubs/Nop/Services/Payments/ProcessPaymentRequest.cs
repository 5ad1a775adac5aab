// Stand-in for nopCommerce (written from the plug-in's calls): payment request.
namespace Nop.Services.Payments;

/// <summary>
/// What the checkout asks a payment method to process.
/// </summary>
public partial class ProcessPaymentRequest
{
    public Guid OrderGuid { get; set; }

    public decimal OrderTotal { get; set; }

    public string PaymentMethodSystemName { get; set; }

    public int CustomerId { get; set; }

    public int StoreId { get; set; }

    public Dictionary<string, object> CustomValues { get; set; } = new();
}
