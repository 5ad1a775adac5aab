/*
 * Carries the label texts of the order information PDF as one settable string per caption, message
 * or column heading, grouped by the part of the document they belong to: header, order and payment
 * details, review warnings, addresses, product table and shipments. It holds no logic and sets no
 * defaults, so any label not assigned stays null until the caller fills it.
 */
namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services.Pdf
{
    /// <summary>
    /// Localized labels of the order information PDF
    /// </summary>
    public class BulkOrderInfoTexts
    {
        public string Title { get; set; }
        public string Printed { get; set; }
        public string OrderNumber { get; set; }
        public string CreatedOn { get; set; }
        public string Store { get; set; }
        public string Customer { get; set; }
        public string TotalOrders { get; set; }
        public string OrderStatus { get; set; }
        public string PaymentStatus { get; set; }
        public string ShippingStatus { get; set; }
        public string OrderTotal { get; set; }
        public string Payment { get; set; }
        public string PaymentSource { get; set; }
        public string CardNumber { get; set; }
        public string CardName { get; set; }
        public string Avs { get; set; }
        public string Cvv2 { get; set; }
        public string Transaction { get; set; }
        public string LastCaptureError { get; set; }
        public string CaptureNotSupported { get; set; }
        public string VoidNotSupported { get; set; }
        public string Review { get; set; }
        public string Ip { get; set; }
        public string IpCountryMismatch { get; set; }
        public string IpStateMismatch { get; set; }
        public string IpUnknown { get; set; }
        public string ZipDiffers { get; set; }
        public string BillingAddress { get; set; }
        public string ShippingAddress { get; set; }
        public string ShippingMethod { get; set; }
        public string Products { get; set; }
        public string ProductName { get; set; }
        public string Sku { get; set; }
        public string Price { get; set; }
        public string Quantity { get; set; }
        public string Total { get; set; }
        public string CheckoutAttributes { get; set; }
        public string Shipments { get; set; }
        public string NoTrackingNumber { get; set; }
        public string EmptyValue { get; set; }
    }
}
