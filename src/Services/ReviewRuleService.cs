using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

/// <summary>Evaluates fraud screening flags for an order.</summary>
public class ReviewRuleService : IReviewRuleService
{
    #region Fields

    private readonly IAvsResultService _avsResultService;
    private readonly ILocalizationService _localizationService;

    #endregion

    #region Ctor

    public ReviewRuleService(IAvsResultService avsResultService, ILocalizationService localizationService)
    {
        _avsResultService = avsResultService;
        _localizationService = localizationService;
    }

    #endregion

    #region Methods

    /// <summary>Normalizes a postal code for comparison: trims, upper case, spaces and hyphens removed.</summary>
    /// <param name="postalCode">Postal code</param>
    /// <returns>Normalized value</returns>
    private static string NormalizeZip(string postalCode)
    {
        return string.IsNullOrWhiteSpace(postalCode) ? string.Empty : new string(postalCode.Trim().ToUpperInvariant().Where(c => c != ' ' && c != '-').ToArray());
    }

    /// <summary>Reads a localized resource by its key.</summary>
    /// <param name="key">Resource key suffix</param>
    /// <param name="args">Format arguments for the format specifiers</param>
    /// <returns>Localized resource</returns>
    private async Task<string> GetResourceAsync(string key, params object[] args)
    {
        var format = await _localizationService.GetResourceAsync(BulkOrderProcessingDefaults.LocaleKeyPrefix + key);

        return args.Any() ? string.Format(format, args) : format;
    }

    /// <summary>Describes the AVS code by its message, the code is always named.</summary>
    /// <param name="code">AVS code</param>
    /// <returns>Effective messages of the code</returns>
    private async Task<string> DescribeAvsAsync(string code)
    {
        var message = await _avsResultService.DescribeAsync(code);

        if (string.IsNullOrEmpty(message) || message.Equals(code, StringComparison.InvariantCultureIgnoreCase))
            return await GetResourceAsync("Dialog.AvsCode", code);

        return await GetResourceAsync("Dialog.AvsInfo", code, message);
    }

    /// <summary>Joins the town and state code of an address</summary>
    /// <param name="city">Town</param>
    /// <param name="stateCode">State code</param>
    /// <returns>Place of the address or dash if empty</returns>
    private static string DescribePlace(string city, string stateCode)
    {
        var place = string.Join(", ", new[] { city?.Trim(), stateCode?.Trim() }.Where(part => !string.IsNullOrEmpty(part)));

        return string.IsNullOrEmpty(place) ? "–" : place;
    }

    /// <summary>Checks whether billing and shipping postal codes match</summary>
    /// <param name="order">Order, whose shipping address may be picked up in a store</param>
    /// <param name="billingAddress">Billing address</param>
    /// <param name="shippingAddress">Shipping address</param>
    /// <param name="billingCountryCode">ISO code of the billing country</param>
    /// <param name="shippingCountryCode">ISO code of the shipping country</param>
    /// <returns>True or false when both postal codes are set, null otherwise</returns>
    public virtual bool? GetZipMatch(Order order, Address billingAddress, Address shippingAddress, string billingCountryCode, string shippingCountryCode)
    {
        if (order is null || !order.ShippingAddressId.HasValue || order.PickupInStore || order.ShippingStatus == ShippingStatus.ShippingNotRequired || shippingAddress is null)
            return null;

        var billingZip = NormalizeZip(billingAddress?.ZipPostalCode);
        var shippingZip = NormalizeZip(shippingAddress.ZipPostalCode);

        if (string.IsNullOrEmpty(billingZip) || string.IsNullOrEmpty(shippingZip))
            return null;

        if (string.Equals(billingCountryCode, "US", StringComparison.InvariantCultureIgnoreCase) && string.Equals(shippingCountryCode, "US", StringComparison.InvariantCultureIgnoreCase))
            return string.Equals(billingZip.Length > 5 ? billingZip[..5] : billingZip, shippingZip.Length > 5 ? shippingZip[..5] : shippingZip, StringComparison.Ordinal);

        return string.Equals(billingZip, shippingZip, StringComparison.Ordinal);
    }

    /// <summary>Evaluates fraud screening flags for an order</summary>
    /// <param name="order">Order</param>
    /// <param name="orderData">Bulk order record</param>
    /// <param name="fulfillment">Result of the fulfillment synchronization; null leaves the stock flags untouched</param>
    /// <param name="billingAddress">Billing address</param>
    /// <param name="shippingAddress">Shipping address</param>
    /// <param name="billingCountryCode">ISO code of the billing country</param>
    /// <param name="shippingCountryCode">ISO code of the shipping country</param>
    /// <param name="billingStateCode">ISO code of the billing state</param>
    /// <param name="settings">Plugin settings</param>
    /// <returns>Review result</returns>
    public virtual async Task<ReviewResult> EvaluateAsync(Order order, BulkOrderData orderData, FulfillmentResult fulfillment, Address billingAddress, Address shippingAddress, string billingCountryCode, string shippingCountryCode,
        string billingStateCode, BulkOrderProcessingSettings settings)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(settings);

        var result = new ReviewResult
        {
            ZipMatch = GetZipMatch(order, billingAddress, shippingAddress, billingCountryCode, shippingCountryCode)
        };

        async Task AddReasonAsync(ReviewReason reason, FlagLevel level, string key, params object[] args)
        {
            result.Reasons.Add(new ReviewReasonItem { Reason = reason, Level = level, Text = await GetResourceAsync(key, args) });
        }

        //stock shortages, preoders and the AVS response code
        if (_avsResultService.IsHold(orderData?.AvsCode, settings))
        {
            result.AvsHold = true;
            await AddReasonAsync(ReviewReason.AvsHold, FlagLevel.Hold, "Dialog.AvsResponseCode", orderData.AvsCode);
        }

        if (fulfillment is not null)
        {
            if (fulfillment.HasStockShortage)
                await AddReasonAsync(ReviewReason.CannotShipInFull, FlagLevel.Hold, "Dialog.CannotShipInFull", fulfillment.ShortageText);
            else if (fulfillment.HasPreorder)
                await AddReasonAsync(ReviewReason.Preorder, FlagLevel.Hold, "Dialog.Preorder", fulfillment.ShortageText);
        }

        if (!string.IsNullOrEmpty(orderData?.LastCaptureError) && order.PaymentStatus == PaymentStatus.Authorized)
        {
            result.CaptureFailed = true;
            await AddReasonAsync(ReviewReason.CaptureFailed, FlagLevel.Hold, "Dialog.CaptureFailed", orderData.LastCaptureError);
        }

        if (settings.FlagZipMismatch && result.ZipMatch == false)
            await AddReasonAsync(ReviewReason.ZipMismatch, FlagLevel.Review, "Dialog.ZipMismatch");

        //mismatches between the detected location of the customer IP address and the billing address
        var ipCountry = orderData?.IpLocation?.CountryCode;
        if (!string.IsNullOrEmpty(ipCountry) && !string.IsNullOrEmpty(billingCountryCode) && !string.Equals(ipCountry, billingCountryCode, StringComparison.InvariantCultureIgnoreCase))
        {
            result.IpCountryMismatch = true;
            if (settings.FlagIpCountryMismatch)
                await AddReasonAsync(ReviewReason.IpCountryMismatch, FlagLevel.Review, "Dialog.IpCountryMismatch", ipCountry, billingCountryCode);
        }

        var ipRegion = orderData?.IpLocation?.RegionCode?.Trim();
        var billingState = billingStateCode?.Trim();

        //comparison of the regions only makes sense for addresses in the same country
        if (!string.IsNullOrEmpty(ipCountry) && !string.IsNullOrEmpty(billingCountryCode) && string.Equals(ipCountry, billingCountryCode, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(ipRegion) && !string.IsNullOrEmpty(billingState) && !string.Equals(ipRegion, billingState, StringComparison.InvariantCultureIgnoreCase))
        {
            result.IpStateMismatch = true;
            if (settings.FlagIpStateMismatch)
                await AddReasonAsync(ReviewReason.IpStateMismatch, FlagLevel.Review, "Dialog.IpStateMismatch", ipRegion, billingState);
        }

        if (order.ShippingStatus == ShippingStatus.ShippingNotRequired)
            await AddReasonAsync(ReviewReason.NoShippingRequired, FlagLevel.Clear, "Dialog.NoShippingRequired");

        return result;
    }

    /// <summary>Gets whether the batch payment capture can be assigned to the order and the message of the reason why not</summary>
    /// <param name="order">Order</param>
    /// <param name="orderData">Bulk order record</param>
    /// <returns>True and empty message when the order can be assigned, false and the message otherwise</returns>
    public virtual async Task<(bool CanAssign, string Message)> GetApproveStateAsync(Order order, BulkOrderData orderData)
    {
        if (orderData?.Approved ?? false)
            return (false, await GetResourceAsync("GetApproveState.ApproveBulkCaptureConfirmation"));

        if (order.OrderStatus == OrderStatus.Cancelled)
            return (false, await GetResourceAsync("GetApproveState.ApproveBulkCaptureConfirmation.Voided"));

        //approving has no use after the order left the pool of orders ready to be fulfilled
        if (order.ShippingStatus is ShippingStatus.Shipped or ShippingStatus.Delivered)
            return (false, await GetResourceAsync("GetApproveState.ApproveBulkCaptureConfirmation.Processed"));

        return (true, null);
    }

    /// <summary>Gets whether the order can be captured and the message of the reason why not</summary>
    /// <param name="order">Order</param>
    /// <param name="supportCapture">Whether the payment method supports capture</param>
    /// <returns>True and empty message when the order can be captured, false and the message otherwise</returns>
    public virtual async Task<(bool CanCapture, string Message)> GetCaptureStateAsync(Order order, bool supportCapture)
    {
        if (order.OrderStatus == OrderStatus.Cancelled)
            return (false, await GetResourceAsync("GetCaptureState.DisableCaptureMessage"));

        if (order.PaymentStatus is PaymentStatus.Paid or PaymentStatus.PartiallyRefunded or PaymentStatus.Refunded)
            return (false, await GetResourceAsync("GetCaptureState.DisableCaptureMessageAlreadyCharged"));

        if (order.PaymentStatus != PaymentStatus.Authorized || order.OrderStatus == OrderStatus.Pending)
            return (false, await GetResourceAsync("GetCaptureState.NoCapture"));

        if (!supportCapture)
            return (false, await GetResourceAsync("GetCaptureState.NoCapture.NotSupported"));

        return (true, null);
    }

    /// <summary>Reviews a payment for fraud</summary>
    /// <param name="data">Payment review data</param>
    /// <param name="settings">Plugin settings</param>
    /// <returns>Payment review</returns>
    public virtual async Task<PaymentReview> ReviewPaymentAsync(PaymentReviewData data, BulkOrderProcessingSettings settings)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(settings);

        var review = new PaymentReview();
        var badReasons = new List<string>();
        var unknownReasons = new List<string>();

        //AVS response of the card
        var avsCode = data.AvsCode?.Trim().ToUpperInvariant();
        var avsMatch = false;
        string avsOtherText = null;

        if (string.IsNullOrEmpty(avsCode))
            unknownReasons.Add(await GetResourceAsync("PaymentReview.AvsCode.NotAvailable"));
        else if (_avsResultService.IsHold(avsCode, settings))
            badReasons.Add(await DescribeAvsAsync(avsCode));
        else if (_avsResultService.IsMatch(avsCode, settings))
            avsMatch = true;
        else
            avsOtherText = await DescribeAvsAsync(avsCode);

        if (data.CaptureFailed)
            badReasons.Add(await GetResourceAsync("Dialog.CaptureFailedPrepayment"));

        var addresses = new List<(PaymentReviewAddress Address, string Text)>
        {
            (data.Billing, "BillingAddress"),
            (data.Shipping, "ShippingAddress")
        }.Where(item => item.Address is not null).ToList();

        //the rule for country matching requires the country of the IP address
        var ipCountry = data.IpCountryCode?.Trim().ToUpperInvariant();
        var addressesValid = false;

        if (string.IsNullOrEmpty(ipCountry))
            unknownReasons.Add(await GetResourceAsync("PaymentReview.IpAddress.NotAvailable"));
        else if (!addresses.Any(item => !string.IsNullOrWhiteSpace(item.Address.CountryCode)))
            unknownReasons.Add(await GetResourceAsync("PaymentReview.Addresses.NotAvailable"));
        else
        {
            var countryMismatches = new List<string>();

            foreach (var (address, text) in addresses)
            {
                var countryCode = address.CountryCode?.Trim().ToUpperInvariant();

                if (!string.IsNullOrEmpty(countryCode) && !countryCode.Equals(ipCountry, StringComparison.InvariantCultureIgnoreCase))
                    countryMismatches.Add(await GetResourceAsync("PaymentReview." + text + "CountriesMismatch", ipCountry, countryCode));
            }

            if (countryMismatches.Any())
            {
                //the setting switches the guarded entries between holding rejected and the unknown state
                if (settings.FlagIpCountryMismatch)
                    badReasons.AddRange(countryMismatches);
                else
                    unknownReasons.AddRange(countryMismatches);
            }
            else
            {
                addressesValid = true;

                if (settings.FlagIpStateMismatch)
                {
                    var ipPlace = DescribePlace(data.IpCity, data.IpRegionCode);

                    foreach (var (address, text) in addresses)
                    {
                        var stateMismatch = !string.IsNullOrWhiteSpace(data.IpRegionCode) && !string.IsNullOrWhiteSpace(address.StateCode) && !data.IpRegionCode.Trim().Equals(address.StateCode.Trim(), StringComparison.InvariantCultureIgnoreCase);
                        var cityMismatch = !string.IsNullOrWhiteSpace(data.IpCity) && !string.IsNullOrWhiteSpace(address.City) && !data.IpCity.Trim().Equals(address.City.Trim(), StringComparison.InvariantCultureIgnoreCase);

                        if (stateMismatch || cityMismatch)
                            review.Notes.Add(await GetResourceAsync("PaymentReview.IpAddressAnd" + text + "Mismatch", ipPlace, DescribePlace(address.City, address.StateCode)));
                    }
                }
            }
        }

        if (badReasons.Any())
        {
            review.Verdict = PaymentVerdict.Bad;
            review.Text = await GetResourceAsync("PaymentReview.Bad", string.Join(" | ", badReasons));
        }
        else if (avsMatch || addressesValid)
        {
            review.Verdict = (avsMatch, addressesValid) switch
            {
                (true, true) => PaymentVerdict.GoodAvsAndAddresses,
                (_, true) => PaymentVerdict.GoodAddresses,
                _ => PaymentVerdict.GoodAvs
            };

            review.Text = await GetVerdictNameAsync(review.Verdict);

            if (avsOtherText is not null)
                review.Notes.Insert(0, avsOtherText);
        }
        else
        {
            review.Verdict = PaymentVerdict.Unknown;

            if (avsOtherText is not null)
                unknownReasons.Insert(0, avsOtherText);

            review.Text = await GetResourceAsync("PaymentReview.Unknown", string.Join(" | ", unknownReasons));
        }

        return review;
    }

    /// <summary>Gets the localized display name of a payment verdict</summary>
    /// <param name="verdict">Payment verdict</param>
    /// <returns>Localized display name</returns>
    public virtual async Task<string> GetVerdictNameAsync(PaymentVerdict verdict)
    {
        return await GetResourceAsync($"PaymentVerdict.{verdict}");
    }

    #endregion
}
