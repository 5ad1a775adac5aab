// Stand-in for nopCommerce (written from the plug-in's calls): payment method plug-in contract.
using Nop.Services.Plugins;

namespace Nop.Services.Payments;

/// <summary>
/// A payment method (gateway) plug-in.
/// </summary>
public partial interface IPaymentMethod
{
    PluginDescriptor PluginDescriptor { get; }

    Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest);

    Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest);

    Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest);

    Task<bool> SupportCaptureAsync();

    Task<bool> SupportVoidAsync();
}
