/*
 * Carries the filters for a bulk shipment search: an optional date range, store and order, payment
 * and shipping status ids, free-text fields, and the dropdown option lists and flags a view can
 * read alongside them.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

/// <summary>
/// Represents a search model for bulk shipments.
/// </summary>
public record BulkShipmentSearchModel : BaseSearchModel
{
	/// <summary>
	/// Starts every option list empty rather than null, so code can add items or bind a view
	/// without a null check.
	/// </summary>
	public BulkShipmentSearchModel()
	{
		AvailableStores = new List<SelectListItem>();
		AvailableOrderStatuses = new List<SelectListItem>();
		AvailablePaymentStatuses = new List<SelectListItem>();
		AvailableShippingStatuses = new List<SelectListItem>();
	}

	/// <summary>
	/// Nullable, so either end of the date range can be left unset.
	/// </summary>
	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Filter.StartDate")]
	public DateTime? StartDate { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Filter.EndDate")]
	public DateTime? EndDate { get; set; }

	/// <summary>
	/// Holds the id of the entry chosen from AvailableStores; each status id below pairs the same
	/// way with its own list.
	/// </summary>
	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Filter.Store")]
	public int StoreId { get; set; }

	public IList<SelectListItem> AvailableStores { get; set; }

	[NopResourceDisplayName("Admin.Orders.Fields.OrderStatus")]
	public int OrderStatusId { get; set; }

	public IList<SelectListItem> AvailableOrderStatuses { get; set; }

	[NopResourceDisplayName("Admin.Orders.Fields.PaymentStatus")]
	public int PaymentStatusId { get; set; }

	public IList<SelectListItem> AvailablePaymentStatuses { get; set; }

	[NopResourceDisplayName("Admin.Orders.Fields.ShippingStatus")]
	public int ShippingStatusId { get; set; }

	public IList<SelectListItem> AvailableShippingStatuses { get; set; }

	/// <summary>
	/// The text filters reuse the payments screen's column label keys and are nullable, so a field
	/// left unset stays null.
	/// </summary>
	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.Column.OrderNumber")]
	public string? SearchOrderNumber { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.Column.BillingAddress")]
	public string? SearchBillingAddress { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Payments.Column.ShippingAddress")]
	public string? SearchShippingAddress { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.BulkOrderProcessing.Column.Notes")]
	public string? SearchNotes { get; set; }

	/// <summary>
	/// These settings and state flags are plain values; nothing in this model sets or checks them.
	/// </summary>
	public bool MultipleStores { get; set; }

	public int OrdersPerRequest { get; set; }

	public bool PluginDisabled { get; set; }

	public bool LicenseExpired { get; set; }

	public bool AddressValidationAvailable { get; set; }
}
