/*
 * Carries one bulk payment search request: the chosen filter values, the option lists offered for
 * each filter, and several flags for the page. Each filter pairs a selected value with an
 * Available list of SelectListItem choices, and the labels are localized through the resource keys
 * in the NopResourceDisplayName attributes. The constructor creates every option list empty. The
 * code that builds the model fills those lists and sets the flags.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models
{
    /// <summary>
    /// As a record, instances compare by their property values, but the IList properties compare by
    /// reference, so two models with separately built but identical option lists are not equal.
    /// </summary>
    public record BulkPaymentSearchModel : BaseSearchModel
    {
        #region Properties

        /// <summary>
        /// The integer status ids match their Available lists only if the items' Value strings hold
        /// the same ids.
        /// </summary>
        [NopResourceDisplayName("Admin.Orders.Fields.OrderStatus")]
        public int OrderStatusId { get; set; }
        public IList<SelectListItem> AvailableOrderStatuses { get; set; }

        [NopResourceDisplayName("Admin.Orders.Fields.PaymentStatus")]
        public int PaymentStatusId { get; set; }
        public IList<SelectListItem> AvailablePaymentStatuses { get; set; }

        [NopResourceDisplayName("Admin.Orders.Fields.ShippingStatus")]
        public int ShippingStatusId { get; set; }
        public IList<SelectListItem> AvailableShippingStatuses { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Filter.StartDate")]
        public DateTime? StartDate { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Filter.EndDate")]
        public DateTime? EndDate { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Filter.Store")]
        public int StoreId { get; set; }
        public IList<SelectListItem> AvailableStores { get; set; }

        public bool MultipleStores { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.PaymentMethod")]
        public string PaymentMethodSystemName { get; set; }
        public IList<SelectListItem> AvailablePaymentMethods { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.PaymentSource")]
        public string PaymentSource { get; set; }
        public IList<SelectListItem> AvailablePaymentSources { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.Avs")]
        public string AvsFilter { get; set; }
        public IList<SelectListItem> AvailableAvsFilters { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.Verdict")]
        public string VerdictFilter { get; set; }
        public IList<SelectListItem> AvailableVerdicts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.Column.OrderNumber")]
        public string SearchOrderNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.Column.BillingAddress")]
        public string SearchBillingAddress { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.Column.ShippingAddress")]
        public string SearchShippingAddress { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Column.Notes")]
        public string SearchNotes { get; set; }

        /// <summary>
        /// The model has no logic for this value or the flags below it; they are plain settable
        /// values for whatever renders or handles the search.
        /// </summary>
        public int OrdersPerRequest { get; set; }

        public bool PluginDisabled { get; set; }

        public bool LicenseExpired { get; set; }

        public bool AddressValidationAvailable { get; set; }

        public bool ApproveOnCapture { get; set; }

        #endregion

        #region Ctor

        /// <summary>
        /// Every Available list starts empty rather than null, so a view can enumerate it before it
        /// is filled; the public setters still allow a caller to replace a list with null
        /// afterwards.
        /// </summary>
        public BulkPaymentSearchModel()
        {
            AvailableStores = [];
            AvailablePaymentMethods = [];
            AvailablePaymentSources = [];
            AvailableAvsFilters = [];
            AvailableVerdicts = [];
            AvailableOrderStatuses = [];
            AvailablePaymentStatuses = [];
            AvailableShippingStatuses = [];
        }

        #endregion
    }
}
