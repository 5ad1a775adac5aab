// Stand-in for nopCommerce (written from the plug-in's calls): payment service.
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Catalog;
using Nop.Services.Customers;

namespace Nop.Services.Payments;

/// <summary>
/// Asks the payment method named in the request (payment) or in the order (capture, void).
/// </summary>
public partial class PaymentService : IPaymentService
{
    #region Fields

    private readonly IPaymentPluginManager _paymentPluginManager;

    #endregion

    #region Ctor

    /// <summary>
    /// Only the plug-in manager is kept. The customer service, the price calculation service and
    /// both settings objects are ignored, where nopCommerce's payment service uses them, for
    /// example to load the method for the request's customer.
    /// </summary>
    public PaymentService(ICustomerService customerService,
        IPaymentPluginManager paymentPluginManager,
        IPriceCalculationService priceCalculationService,
        PaymentSettings paymentSettings,
        ShoppingCartSettings shoppingCartSettings)
    {
        _paymentPluginManager = paymentPluginManager;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// A method that can't be loaded throws InvalidOperationException here, where nopCommerce
    /// throws NopException.
    /// </summary>
    private async Task<IPaymentMethod> LoadMethodAsync(string systemName) =>
        await _paymentPluginManager.LoadPluginBySystemNameAsync(systemName)
        ?? throw new InvalidOperationException($"Payment method '{systemName}' couldn't be loaded");

    #endregion

    #region Methods

    public virtual async Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        ArgumentNullException.ThrowIfNull(processPaymentRequest);

        // nothing to pay: no payment method is asked
        if (processPaymentRequest.OrderTotal == decimal.Zero)
            return new ProcessPaymentResult { NewPaymentStatus = PaymentStatus.Paid };

        return await (await LoadMethodAsync(processPaymentRequest.PaymentMethodSystemName)).ProcessPaymentAsync(processPaymentRequest);
    }

    /// <summary>
    /// nopCommerce calls the method's own ProcessRecurringPaymentAsync instead.
    /// </summary>
    public virtual async Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // the stand-in's payment methods know no separate recurring flow
        return await ProcessPaymentAsync(processPaymentRequest);
    }

    public virtual async Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        return await (await LoadMethodAsync(capturePaymentRequest.Order.PaymentMethodSystemName)).CaptureAsync(capturePaymentRequest);
    }

    public virtual async Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        return await (await LoadMethodAsync(voidPaymentRequest.Order.PaymentMethodSystemName)).VoidAsync(voidPaymentRequest);
    }

    public virtual async Task<bool> SupportCaptureAsync(string paymentMethodSystemName)
    {
        var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(paymentMethodSystemName);

        return paymentMethod != null && await paymentMethod.SupportCaptureAsync();
    }

    public virtual async Task<bool> SupportVoidAsync(string paymentMethodSystemName)
    {
        var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(paymentMethodSystemName);

        return paymentMethod != null && await paymentMethod.SupportVoidAsync();
    }

    #endregion
}
