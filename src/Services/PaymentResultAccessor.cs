namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services;

/// <summary>
/// Provides access to PaymentResult.AvsResult and PaymentResult.Cvv2Result from OrderProcessingService.
/// </summary>
public class PaymentResultAccessor
{
    private readonly Dictionary<Guid, (string? AvsResult, string? Cvv2Result)> _results = new();

    /// <summary>
    /// Stores the AVS and CVV2 values captured while processing a payment result.
    /// </summary>
    /// <param name="orderGuid">Unique order identifier.</param>
    /// <param name="avs">AVS result.</param>
    /// <param name="cvv2">CVV2 result.</param>
    public void Set(Guid orderGuid, string? avs, string? cvv2)
    {
        _results[orderGuid] = (avs, cvv2);
    }

    /// <summary>
    /// Gets AVS and CVV2 result values for an order unique identifier.
    /// </summary>
    /// <param name="orderGuid">Unique order identifier.</param>
    /// <param name="result">AVS and CVV2 values.</param>
    /// <returns>True when a result exists for the order unique identifier; otherwise false.</returns>
    public bool TryGet(Guid orderGuid, out (string? AvsResult, string? Cvv2Result) result)
    {
        return _results.TryGetValue(orderGuid, out result);
    }
}
