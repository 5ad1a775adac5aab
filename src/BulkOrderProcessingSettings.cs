using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    public class BulkOrderProcessingSettings : ISettings
    {
        #region Defaults

        /// <summary>
        /// AVS codes of a full or address match
        /// </summary>
        public static readonly IList<string> DefaultAvsMatchCodes = new List<string> { "Y", "X", "D", "M", "F" };

        /// <summary>
        /// Names of the order custom values in which payment methods write the payment source
        /// </summary>
        public const string DefaultPaymentSourceCustomValueNames = "Payment source";

        /// <summary>
        /// Names of the order custom values in which payment methods write the AVS result
        /// </summary>
        public const string DefaultAvsCustomValueNames = "AVS Result";

        /// <summary>
        /// Names of the order custom values in which payment methods write the CVV2 result
        /// </summary>
        public const string DefaultCvv2CustomValueNames = "CVV2 Result";

        /// <summary>
        /// Pattern of the AVS code in transaction results and order notes (group 1 is the code), e.g. "AVS Result: Y" or "AVS=Y"
        /// </summary>
        public const string DefaultAvsRegex = @"(?i)\bAVS(?:[ _-]?Result)?(?:[ _-]?Code)?\s*[:=]\s*([A-Z])\b";

        /// <summary>
        /// Pattern of the CVV2 code in transaction results and order notes (group 1 is the code), e.g. "CVV2 Result: M" or "CVV2=M"
        /// </summary>
        public const string DefaultCvv2Regex = @"(?i)\b(?:CVV2?|CVC2?)(?:[ _-]?Result)?(?:[ _-]?Code)?\s*[:=]\s*([A-Z])\b";

        #endregion

        public bool Enabled { get; set; } = false;

        public string AvsMatchCodes { get; set; } = BulkOrderProcessingDefaults.DefaultAvsMatchCodes;
        public string AvsHoldCodes { get; set; }

        public bool FlagIpCountryMismatch { get; set; } = false;
        public bool FlagIpStateMismatch { get; set; } = true;
        public bool CaptureAvsAtCheckout { get; set; } = true;
        public string AvsCustomValueNames { get; set; } = BulkOrderProcessingDefaults.DefaultAvsCustomValueNames;
        public string Cvv2CustomValueNames { get; set; } = BulkOrderProcessingDefaults.DefaultCvv2CustomValueNames;
        public string PaymentSourceCustomValueNames { get; set; } = BulkOrderProcessingDefaults.DefaultPaymentSourceCustomValueNames;
        public bool ParseOrderNotes { get; set; } = true;
        public string AvsRegex { get; set; } = BulkOrderProcessingDefaults.DefaultAvsRegex;
        public string Cvv2Regex { get; set; } = BulkOrderProcessingDefaults.DefaultCvv2Regex;

        public bool FlagZipMismatch { get; set; } = true;
        public bool ApproveOnCapture { get; set; } = true;
        public bool AddOrderNotes { get; set; } = true;
        public bool showDebugInfo { get; set; } = false;
        public int OrdersPerRequest { get; set; } = 3;

        public string SerialNumber { get; set; }
        public int Version { get; set; }
    }
}
