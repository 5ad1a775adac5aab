// Stand-in for nopCommerce (written from the plug-in's calls): payment service contract.
namespace Nop.Services.Payments;

/// <summary>
/// Runs payment steps through the payment method named by the request or order.
/// </summary>
public partial interface IPaymentService
{
    Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest);

    Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest);

    Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest);

    Task<bool> SupportCaptureAsync(string paymentMethodSystemName);

    Task<bool> SupportVoidAsync(string paymentMethodSystemName);
}
