// Stand-in for a card payment gateway: a payment method that authorizes at checkout (returning the AVS/CVV2 codes given with the request), captures (declining the declined test card) and voids.
using Nop.Core.Domain.Payments;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;

namespace HostApp.Outside;

/// <summary>
/// A card payment method. <see cref="ProcessPaymentAsync"/> authorizes and answers the AVS and CVV2 result codes found in the
/// request's custom values (<see cref="AvsResultKey"/>, <see cref="Cvv2ResultKey"/>); capture is declined for the declined test card
/// (<see cref="DeclinedCardLastDigits"/>), otherwise capture and void succeed.
/// </summary>
public class CardPaymentStandIn : BasePlugin, IPaymentMethod
{
    #region Constants

    /// <summary>
    /// Gets the payment method's system name
    /// </summary>
    public const string SystemName = "Payments.CardStandIn";

    /// <summary>
    /// Gets the custom value holding the AVS result code the gateway answers
    /// </summary>
    public const string AvsResultKey = "AVS result";

    /// <summary>
    /// Gets the custom value holding the CVV2 result code the gateway answers
    /// </summary>
    public const string Cvv2ResultKey = "CVV2 result";

    /// <summary>
    /// Gets the last digits of the conventional declined test card (4000 0000 0000 0002): authorized, but its capture is declined
    /// </summary>
    public const string DeclinedCardLastDigits = "0002";

    #endregion

    #region Fields

    private readonly IEncryptionService _encryptionService;

    #endregion

    #region Ctor

    public CardPaymentStandIn(IEncryptionService encryptionService)
    {
        _encryptionService = encryptionService;
        PluginDescriptor = CreateDescriptor();
    }

    #endregion

    #region Utilities

    private static string GetCustomValue(ProcessPaymentRequest request, string key)
    {
        var value = request.CustomValues?
            .FirstOrDefault(pair => string.Equals(pair.Key?.Replace(" ", string.Empty), key.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase))
            .Value;

        return value?.ToString();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates the payment method's descriptor (installed)
    /// </summary>
    public static PluginDescriptor CreateDescriptor() => new()
    {
        SystemName = SystemName,
        FriendlyName = "Credit card (stand-in gateway)",
        Group = "Payment methods",
        Version = "1.00",
        Installed = true
    };

    public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        var result = new ProcessPaymentResult();
        if (processPaymentRequest == null || processPaymentRequest.OrderTotal <= decimal.Zero)
        {
            result.Errors.Add("The card gateway declines an empty amount.");
            return Task.FromResult(result);
        }

        var avs = GetCustomValue(processPaymentRequest, AvsResultKey);
        var cvv2 = GetCustomValue(processPaymentRequest, Cvv2ResultKey);

        result.NewPaymentStatus = PaymentStatus.Authorized;
        result.AvsResult = avs;
        result.Cvv2Result = cvv2;
        result.AuthorizationTransactionId = Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        result.AuthorizationTransactionResult = "Approved";

        return Task.FromResult(result);
    }

    public Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        var maskedCardNumber = _encryptionService.DecryptText(capturePaymentRequest?.Order?.MaskedCreditCardNumber);
        if (maskedCardNumber?.EndsWith(DeclinedCardLastDigits, StringComparison.Ordinal) == true)
        {
            var declined = new CapturePaymentResult();
            declined.Errors.Add("The card was declined.");
            return Task.FromResult(declined);
        }

        var result = new CapturePaymentResult
        {
            NewPaymentStatus = PaymentStatus.Paid,
            CaptureTransactionId = Guid.NewGuid().ToString("N")[..12].ToUpperInvariant(),
            CaptureTransactionResult = "Captured"
        };

        return Task.FromResult(result);
    }

    public Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        return Task.FromResult(new VoidPaymentResult { NewPaymentStatus = PaymentStatus.Voided });
    }

    public Task<bool> SupportCaptureAsync() => Task.FromResult(true);

    public Task<bool> SupportVoidAsync() => Task.FromResult(true);

    #endregion
}
