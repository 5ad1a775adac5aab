using MelveVo.Plugin.Misc.BulkOrderProcessing.Infrastructure;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing;

/// <summary>
/// Represents plugin constants
/// </summary>
public static class BulkOrderProcessingDefaults
{
    /// <summary>
    /// Gets the system name of order shipment processing notes
    /// </summary>
    public static string OrderNotePrefix => "BulkOrderProcessing Shipment Processed - ";

    /// <summary>
    /// Gets the systemName of the activity log type for the Edit order event
    /// </summary>
    public static string EditOrderActivity => "EditOrder";

    /// <summary>
    /// Gets the maximum number of orders that can be included in a single request
    /// </summary>
    public static int MaxOrdersPerRequest => 25;

    /// <summary>
    /// Gets the maximum number of orders that can be included in a single PDF output
    /// </summary>
    public static int MaxOrdersPerPdf => 500;

    /// <summary>
    /// Gets the response header name for skipped order information in the PDF output
    /// </summary>
    public static string PdfSkippedHeader => "X-Skipped-Orders";

    /// <summary>
    /// Gets the maximum length of the OutOfStock text
    /// </summary>
    public static int MaxShortageTextLength => 500;

    #region Plugin

    /// <summary>
    /// Gets the plugin system name (also the plugin folder name)
    /// </summary>
    public static string PluginSystemName => "Misc.BulkOrderProcessing";

    /// <summary>
    /// Gets the prefix of the plugin locale resource keys
    /// </summary>
    public static string LocaleKeyPrefix => "MelveVo.BulkOrderProcessing.";

    /// <summary>
    /// Gets the key group of the order generic attributes
    /// </summary>
    public static string OrderEntityName => "Order";

    /// <summary>
    /// Gets the system name of the permission to process orders
    /// </summary>
    public static string Permission => BulkOrderProcessingPermissionConfigManager.PROCESS_ORDERS;

    /// <summary>
    /// Gets the view path of the order card widget
    /// </summary>
    public static string OrderCardViewPath => $"~/Plugins/{PluginSystemName}/Views/Admin/OrderCard.cshtml";

    /// <summary>
    /// Gets the licence server address
    /// </summary>
    public static string LicenseServerUrl => "https://licence.bulkorderprocessing.invalid/";

    /// <summary>
    /// Gets the key of the setting keeping the trial period start; kept outside the plugin settings so uninstall leaves it
    /// </summary>
    public static string TrialStartSettingKey => "MelveVo.BulkOrderProcessing.TrialStartedOnUtc";

    /// <summary>
    /// Gets the length of the trial period in days
    /// </summary>
    public static int TrialPeriodDays => 30;

    /// <summary>
    /// Locale resource keys
    /// </summary>
    public static class Locales
    {
        public static string ShortagePreorder => "MelveVo.BulkOrderProcessing.Shortage.Preorder";
        public static string ShortageLine => "MelveVo.BulkOrderProcessing.Shortage.Line";
        public static string ShortageOutOfStock => "MelveVo.BulkOrderProcessing.Shortage.OutOfStock";
        public static string ShortageBackorder => "MelveVo.BulkOrderProcessing.Shortage.Backorder";
    }

    #endregion

    #region Refunds

    /// <summary>
    /// Gets the system name of the approved on order attribute
    /// </summary>
    public static string ApprovedOnAttribute => "MelveVo.BulkOrderProcessing.ApprovedOn";

    /// <summary>
    /// Gets the system name of the approved by order attribute
    /// </summary>
    public static string ApprovedByAttribute => "MelveVo.BulkOrderProcessing.ApprovedBy";

    #endregion

    #region Verdict

    /// <summary>
    /// Gets the system name of the avsCode order attribute
    /// </summary>
    public static string AvsCodeAttribute => "MelveVo.BulkOrderProcessing.AvsCode";

    /// <summary>
    /// Gets the system name of the carrier status order attribute
    /// </summary>
    public const string CarrierStatusAttribute = "MelveVo.BulkOrderProcessing.CarrierStatus";

    /// <summary>
    /// Gets the system name of the cvv2Code order attribute
    /// </summary>
    public static string Cvv2CodeAttribute => "MelveVo.BulkOrderProcessing.Cvv2Code";

    /// <summary>
    /// Gets the system name of the avsSource order attribute
    /// </summary>
    public static string AvsSourceAttribute => "MelveVo.BulkOrderProcessing.AvsSource";

    /// <summary>
    /// Gets the system name of the lastCaptureError order attribute
    /// </summary>
    public static string LastCaptureErrorAttribute => "MelveVo.BulkOrderProcessing.LastCaptureError";

    /// <summary>
    /// Gets the system name of the addressCheck order attribute
    /// </summary>
    public static string AddressCheckAttribute => "MelveVo.BulkOrderProcessing.AddressCheck";

    /// <summary>
    /// Gets the order attribute keys cached per order
    /// </summary>
    public static string[] OrderAttributeKeys => new[]
    {
        ApprovedOnAttribute,
        ApprovedByAttribute,
        AvsCodeAttribute,
        Cvv2CodeAttribute,
        AvsSourceAttribute,
        LastCaptureErrorAttribute
    };

    /// <summary>
    /// Gets the plugin system name of the built-in Address Validation System
    /// </summary>
    public static string AddressValidationSystemName => "MelveVo.AddressValidation";

    /// <summary>
    /// Gets the setting key indicating whether Address Validation System is enabled
    /// </summary>
    public static string AddressValidationEnabledSettingKey => "MelveVo.AddressValidation.EnableProcessor";

    /// <summary>
    /// Gets the HTTP context item key caching per order Address Validation System request health
    /// </summary>
    public static string AddressValidationRequestItemKey => "MelveVo.AddressValidation.Requests";

    /// <summary>
    /// Gets the HTTP context item key caching Address Validation System orders per request answers
    /// </summary>
    public static string AddressValidationResponseItemKey => "MelveVo.AddressValidation.Responses";

    /// <summary>
    /// Gets the Address Validation System orders validated per request
    /// </summary>
    public static int AddressValidationOrdersPerRequest => 10;

    #endregion

    #region Admin Notes

    /// <summary>
    /// Gets the system name of the adminNote order attribute
    /// </summary>
    public static string AdminNoteAttribute => "MelveVo.BulkOrderProcessing.AdminNote";

    /// <summary>
    /// Gets the adminNote attribute value marking a note written without an author
    /// </summary>
    public static string AdminNoteNoAuthorMarker => "MelveVo.BulkOrderProcessing.NoAuthor";

    /// <summary>
    /// Gets the maximum number of admin notes shown per order in the grid
    /// </summary>
    public static int MaxNotesInGrid => 3;

    /// <summary>
    /// Gets the maximum length of an admin note
    /// </summary>
    public static int MaxNoteLength => 4000;

    #endregion

    #region Hide orders

    /// <summary>
    /// Gets the system name of the hideOrderBlock order attribute
    /// </summary>
    public static string HideOrderBlockAttribute => "MelveVo.BulkOrderProcessing.HideOrderBlock";

    /// <summary>
    /// Gets the prefix of admin page attributes storing hidden blocks
    /// </summary>
    public static string AdminPageAttributePrefix => "MelveVo.BulkOrderProcessing.HiddenOrderBlocks_";

    #endregion

    #region Orders browser menus

    /// <summary>
    /// Gets the path of the plugin's payments page for the payment status menu
    /// </summary>
    public static string PaymentsUrl => "/Admin/BulkOrderActions/Payments";

    /// <summary>
    /// Gets the path of the plugin's shipments page for the shipping status menu
    /// </summary>
    public static string ShipmentsUrl => "/Admin/BulkOrderActions/Shipments";

    /// <summary>
    /// Gets the system name of the payment status admin menu
    /// </summary>
    public static string PaymentsMenuSystemName => "MelveVo.BulkOrderProcessing.PaymentStatus";

    /// <summary>
    /// Gets the system name of the shipping status admin menu
    /// </summary>
    public static string ShipmentsMenuSystemName => "MelveVo.BulkOrderProcessing.ShippingStatus";

    /// <summary>
    /// Gets the default grid page size
    /// </summary>
    public static int BulkGridPageSize => 50;

    /// <summary>
    /// Gets the available grid page sizes
    /// </summary>
    public static string BulkGridPageSizes => "10, 20, 50, 100";

    /// <summary>
    /// Gets the maximum matching orders for which the IP verdict is evaluated on the grid.
    /// Verdict evaluation reads order notes, so orders beyond this count are displayed without a verdict.
    /// </summary>
    public static int MaxOrdersForVerdictFilter => 5000;

    /// <summary>
    /// Gets the number of newest orders scanned when detecting payment sources.
    /// </summary>
    public static int PaymentSourceScanOrders => 2000;

    /// <summary>
    /// Gets the maximum stored length of a payment source name.
    /// </summary>
    public static int MaxPaymentSourceLength => 50;

    /// <summary>
    /// Gets the resource name of the "any" filter item
    /// </summary>
    public static string AnyResourceName => "Admin.Common.All";

    /// <summary>
    /// Gets the payment source filter value prefix followed by the payment source kind
    /// </summary>
    public static string PaymentSourceFilterPrefix => "source:";

    /// <summary>
    /// Gets the payment source and AVS filter value matching the orders without a value
    /// </summary>
    public static string PaymentSourceNone => "none";

    /// <summary>
    /// Gets the AVS filter value matching the orders whose AVS code is on hold
    /// </summary>
    public static string AvsHoldFilterValue => "hold";

    /// <summary>
    /// Gets the AVS filter value prefix followed by the exact AVS code
    /// </summary>
    public static string AvsFilterPrefix => "code:";

    /// <summary>
    /// Gets the verdict filter value matching the orders with no concerns (any good verdict)
    /// </summary>
    public static string VerdictNoneValue => "good";

    /// <summary>
    /// Gets the resource name of the state of a shipment not yet shipped
    /// </summary>
    public static string NotYetShippedLocaleResource => "MelveVo.BulkOrderProcessing.Shipments.NotYetShipped";

    /// <summary>
    /// Gets the resource name of the state of a delivered shipment without a delivery date ({0} = carrier check time)
    /// </summary>
    public static string DeliveredUnknownDateLocaleResource => "MelveVo.BulkOrderProcessing.Shipments.DeliveredUnknownDate";

    /// <summary>
    /// Gets the resource name of the state of a delivered shipment ({0} = delivery date)
    /// </summary>
    public static string DeliveredOnDateLocaleResource => "MelveVo.BulkOrderProcessing.Shipments.DeliveredOnDate";

    /// <summary>
    /// Gets the resource name of the state of a shipped shipment without a ship date
    /// </summary>
    public static string ShippedUnknownDateLocaleResource => "MelveVo.BulkOrderProcessing.Shipments.ShippedUnknownDate";

    /// <summary>
    /// Gets the resource name of the state of a shipped shipment ({0} = ship date)
    /// </summary>
    public static string ShippedOnDateLocaleResource => "MelveVo.BulkOrderProcessing.Shipments.ShippedOnDate";

    #endregion

    #region Blacklist

    /// <summary>
    /// Gets the IPQualityScore IP address details endpoint
    /// </summary>
    public static string IpDetailsUrl => "https://ipqualityscore.com/api/json/ip/";

    /// <summary>
    /// Gets the IPQualityScore device transaction check endpoint
    /// </summary>
    public static string BlacklistCheckUrl => "https://ipqualityscore.com/api/json/device/";

    /// <summary>
    /// Gets the field pairs used by the blacklist check
    /// </summary>
    public static (string, string)[] BlacklistCheckFields => new[]
    {
        ("", ""),
        ("", "")
    };
    #endregion

    #region City lookup

    /// <summary>
    /// Gets the main plugin database directory relative to the web root
    /// </summary>
    public static string CityDatabasePath => "Plugins/Misc.BulkOrderProcessing/Databases";

    /// <summary>
    /// Gets the File name of the City level database
    /// </summary>
    public static string CityDatabaseFileName => "GeoLite2-City.mmdb";

    /// <summary>
    /// Gets the City level database MaxMind download URL
    /// </summary>
    public static string CityDatabaseDownloadUrl => "https://download.maxmind.com/app/geoip_download?edition_id=GeoLite2-City&license_key={0}&suffix=tar.gz";

    /// <summary>
    /// Gets the HttpClient timeout Database download in seconds
    /// </summary>
    public static int CityDatabaseDownloadTimeoutSeconds => 300;

    /// <summary>
    /// Gets the minutes after a failed download before a retry is attempted (e.g. when IP lookup is opened)
    /// </summary>
    public static int CityDatabaseRetryMinutes => 10;

    /// <summary>
    /// Gets the minimum seconds between startup checks of the database file on disk
    /// </summary>
    public static int CityDatabaseCheckSeconds => 60;

    /// <summary>
    /// Gets the maximum number of cached IP resolutions (a full, unfiltered export can exceed 15k IPs)
    /// </summary>
    public static int MaxCachedIpLocations => 20000;

    #endregion

    #region AVS recheck

    /// <summary>
    /// Gets the minutes before a failed IPQualityScore response may be retried
    /// </summary>
    public static int AvsRecheckMinutes => 10;

    /// <summary>
    /// Gets the age in days before an order AVS may be rechecked for account changes
    /// </summary>
    public static int AvsRecheckDays => 7;

    /// <summary>
    /// Gets the maximum number of cached AVS-checked orders (the detail queries a full export's orders)
    /// </summary>
    public static int MaxAvsCheckedOrders => 20000;

    #endregion

    #region Misc

    /// <summary>
    /// Gets the maximum length for a user-supplied message
    /// </summary>
    public static int MaxMessageLength => 2000;

    /// <summary>
    /// Gets the maximum length of a report group code
    /// </summary>
    public static int MaxCodeLength => 10;

    /// <summary>
    /// Gets the timeout in milliseconds applied to user-supplied regex evaluation
    /// </summary>
    public static int RegexTimeoutMilliseconds => 250;

    /// <summary>
    /// Gets the table name used by the legacy 4.10 plugin for its background task lock
    /// </summary>
    public static string LegacyLockTableName => "Plugin_BulkOrderProcessing_Lock";

    /// <summary>
    /// Gets the task type used by the legacy 4.10 plugin
    /// </summary>
    public static string LegacyTaskType => "MelveVo.BulkOrderProcessing.Services.BulkOrderProcessingCheckTask";

    /// <summary>
    /// Gets the table name used by the legacy 4.10 plugin for its verdict logs
    /// </summary>
    public static string LegacyLogTableName => "Plugin_BulkOrderProcessing_Log";

    /// <summary>
    /// Gets the table name used by the legacy 4.10 plugin for its print queue
    /// </summary>
    public static string LegacyPrintQueueTableName => "BulkOrderProcessing_PrintQueue";

    /// <summary>
    /// Gets the table name used by the legacy 4.10 plugin for AVS tracking
    /// </summary>
    public static string LegacyOrderStateTableName => "BulkOrderProcessing_OrderState";

    /// <summary>
    /// Gets the setting names left behind by former versions of the plugin
    /// </summary>
    public static string[] ObsoleteSettingKeys => new[]
    {
        "MelveVo.BulkOrderProcessing.OrdersUrl",
        "MelveVo.BulkOrderProcessing.CarrierUrl",
        "MelveVo.BulkOrderProcessing.PaymentSource",
        "MelveVo.BulkOrderProcessing.EnableBlacklistCheck",
        "MelveVo.BulkOrderProcessing.BlacklistThreshold",
        "MelveVo.BulkOrderProcessing.BaseBackground",
        "MelveVo.BulkOrderProcessing.SellerIn",
        "MelveVo.BulkOrderProcessing.RequireManualCapture",
        "MelveVo.BulkOrderProcessing.AvsMatchCodes",
        "MelveVo.BulkOrderProcessing.PrivateProxy",
        "MelveVo.BulkOrderProcessing.PublicProxy",
        "MelveVo.BulkOrderProcessing.RequestAttempts",
        "MelveVo.BulkOrderProcessing.BackgroundDelayMilliseconds",
        "MelveVo.BulkOrderProcessing.ApprovedOn",
        "MelveVo.BulkOrderProcessing.PageSizes",
        "MelveVo.BulkOrderProcessing.DefaultAvsRegex",
        "MelveVo.BulkOrderProcessing.DefaultCvv2Regex"
    };

    #endregion

    #region Validation defaults

    /// <summary>
    /// Gets the default set of approved AVS match codes
    /// </summary>
    public static string DefaultAvsMatchCodes => MatchCodeSettingConverter.GetString(BulkOrderProcessingSettings.DefaultAvsMatchCodes);

    /// <summary>
    /// Gets the default custom values inspected to detect the payment section
    /// </summary>
    public static string DefaultPaymentSourceCustomValueNames => BulkOrderProcessingSettings.DefaultPaymentSourceCustomValueNames;

    /// <summary>
    /// Gets the default custom values inspected to detect the AVS section
    /// </summary>
    public static string DefaultAvsCustomValueNames => BulkOrderProcessingSettings.DefaultAvsCustomValueNames;

    /// <summary>
    /// Gets the default custom values inspected to detect the CVV2 section
    /// </summary>
    public static string DefaultCvv2CustomValueNames => BulkOrderProcessingSettings.DefaultCvv2CustomValueNames;

    /// <summary>
    /// Gets the default pattern used to extract the AVS code
    /// </summary>
    public static string DefaultAvsRegex => BulkOrderProcessingSettings.DefaultAvsRegex;

    /// <summary>
    /// Gets the default pattern used to extract the CVV2 code
    /// </summary>
    public static string DefaultCvv2Regex => BulkOrderProcessingSettings.DefaultCvv2Regex;

    #endregion
}
