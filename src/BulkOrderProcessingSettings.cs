using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing
{
    public class BulkOrderProcessingSettings : ISettings
    {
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
