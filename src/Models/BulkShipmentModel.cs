/*
 * Carries one order's data for a bulk shipment view: status values both as numeric ids and as
 * display text, customer and address lines, totals, existing shipments, address-check results and
 * notes. It inherits the entity-model base, and BulkShipmentListModel pages a list of these
 * records.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

/// <summary>
/// Represents a BulkShipment model.
/// </summary>
public record BulkShipmentModel : BaseNopEntityModel
{
    #region Ctor

    /// <summary>
    /// Each collection starts empty so a new instance can be filled or rendered without null
    /// checks, though the public setters still allow null to be assigned later.
    /// </summary>
    public BulkShipmentModel()
    {
        BillingLines = [];
        ShippingLines = [];
        Shipments = [];
        Notes = [];
    }

    #endregion

    #region Properties

    public string CustomOrderNumber
    {
        get; set;
    }

    public int OrderStatusId
    {
        get; set;
    }

    public string OrderStatus
    {
        get; set;
    }

    public int PaymentStatusId
    {
        get; set;
    }

    public string PaymentStatus
    {
        get; set;
    }

    public int ShippingStatusId
    {
        get; set;
    }

    public string ShippingStatus
    {
        get; set;
    }

    public int CustomerId
    {
        get; set;
    }

    public string CustomerEmail
    {
        get; set;
    }

    public string CustomerFullName
    {
        get; set;
    }

    public IList<string> BillingLines
    {
        get; set;
    }

    public string BillingPhone
    {
        get; set;
    }

    public IList<string> ShippingLines
    {
        get; set;
    }

    public string ShippingPhone
    {
        get; set;
    }

    public string ShippingMethod
    {
        get; set;
    }

    public string ShippingInfo
    {
        get; set;
    }

    public int TotalOrders
    {
        get; set;
    }

    public string StoreName
    {
        get; set;
    }

    public DateTime CreatedOn
    {
        get; set;
    }

    /// <summary>
    /// The total is kept as text, so it is meant for display and not for arithmetic.
    /// </summary>
    public string OrderTotal
    {
        get; set;
    }

    public IList<BulkShipmentInfoModel> Shipments
    {
        get; set;
    }

    /// <summary>
    /// A plain flag that whoever builds the model must set, since nothing here computes it.
    /// </summary>
    public bool CanAddShipment
    {
        get; set;
    }

    public int AddressCheckId
    {
        get; set;
    }

    public string AddressCheckText
    {
        get; set;
    }

    public string AddressCheckMessage
    {
        get; set;
    }

    public bool AddressHasSuggestions
    {
        get; set;
    }

    public IList<BulkNoteModel> Notes
    {
        get; set;
    }

    /// <summary>
    /// Stored separately from Notes and not derived from its count in this record.
    /// </summary>
    public int MoreNotes
    {
        get; set;
    }

    #endregion
}
