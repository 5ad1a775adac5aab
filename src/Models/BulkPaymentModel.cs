/*
 * Carries one order's payment, card check, address, IP and verdict details as a view model, with
 * most statuses stored both as a numeric id and as display text. The constructor starts all four
 * collections empty, so readers see no null there unless a caller later assigns one.
 */
using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models
{
    /// <summary>
    /// As a record, two instances compare by their property values, and the list properties compare
    /// by reference rather than by their contents.
    /// </summary>
    public record BulkPaymentModel : BaseNopEntityModel
    {
        #region Ctor

        public BulkPaymentModel()
        {
            BillingLines = new List<string>();
            ShippingLines = new List<string>();
            VerdictNotes = new List<string>(); 
            Notes = new List<BulkNoteModel>();
        }

        #endregion

        #region Properties

        public string CustomOrderNumber { get; set; }
        
        /// <summary>
        /// Each status id and its text are independent properties; nothing here keeps them in step,
        /// so whoever fills the model must set both.
        /// </summary>
        public int OrderStatusId { get; set; }

        public string OrderStatus { get; set; }

        public int PaymentStatusId { get; set; }

        public string PaymentStatus { get; set; }

        public int ShippingStatusId { get; set; }

        public string ShippingStatus { get; set; }

        public int CustomerId { get; set; }

        public int TotalOrders { get; set; }

        public string StoreName { get; set; }

        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// The total is held as text, so it cannot be summed or compared as a number without
        /// parsing.
        /// </summary>
        public string OrderTotal { get; set; }

        public string PaymentMethod { get; set; }

        public string PaymentSource { get; set; }

        public string CardType { get; set; }

        public string CardName { get; set; }

        public string MaskedCardNumber { get; set; }

        public string AvsCode { get; set; }

        public string AvsText { get; set; }

        public bool AvsHold { get; set; }

        public string Cvv2Code { get; set; }

        public string Cvv2Text { get; set; }

        public string TransactionId { get; set; }

        public bool CanCapture { get; set; }

        /// <summary>
        /// This reason is not tied to CanCapture by the model, so the two can disagree if set
        /// separately.
        /// </summary>
        public string CaptureDisabledReason { get; set; }

        public bool CanVoid { get; set; }

        public string LastCaptureError { get; set; }

        public IList<string> BillingLines { get; set; }

        public string BillingEmail { get; set; }

        public string BillingPhone { get; set; }

        public IList<string> ShippingLines { get; set; }

        public string ShippingInfo { get; set; }

        public string ShippingMethod { get; set; }

        public bool ZipMismatch { get; set; }

        public int AddressCheckId { get; set; }

        public string AddressCheckText { get; set; }

        public string AddressCheckMessage { get; set; }

        public bool AddressHasSuggestions { get; set; }

        public string CustomerIp { get; set; }

        public string IpLocation { get; set; }

        /// <summary>
        /// Stored as an integer, unlike the boolean ZipMismatch, so it can hold more than two
        /// values.
        /// </summary>
        public int IpMismatch { get; set; }

        public int VerdictId { get; set; }

        public string VerdictText { get; set; }

        public IList<string> VerdictNotes { get; set; }

        public IList<BulkNoteModel> Notes { get; set; }

        /// <summary>
        /// A separate count that is not derived from Notes.Count.
        /// </summary>
        public int MoreNotes { get; set; }

        #endregion
    }
}
