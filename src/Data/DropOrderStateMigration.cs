/*
 * Copies each legacy order-state row into generic attributes on the order and then drops the
 * legacy table, doing nothing when that table no longer exists. GetStateGenericAttributes turns
 * one row into key/value pairs. MigrateLegacyStatesToGenericAttributes reads every row, skips
 * pairs the order already has, and bulk-inserts the rest with store 0. Up runs the copy before the
 * drop, and Down does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FluentMigrator;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Data;

/// <summary>
/// Moves order states and AVS fields from the legacy custom table into generic attributes
/// </summary>
[NopMigration("2026/11/17 19:26:53:4718392", "MelveVo.BulkOrderProcessing order states to generic attributes")]
public class DropOrderStateMigration : Migration
{
    #region Fields

    private readonly INopDataProvider _dataProvider;

    #endregion

    #region Ctor

    public DropOrderStateMigration(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    #endregion

    #region Nested classes

    /// <summary>
    /// Minimal legacy state representation used to copy values into generic attributes
    /// </summary>
    public class LegacyOrderState : BaseEntity
    {
        public int OrderId { get; set; }
        public bool Approved { get; set; }
        /// <summary>
        /// For approved rows a null value falls back to UpdatedOnUtc as the approval time.
        /// </summary>
        public DateTime? ApprovedOnUtc { get; set; }
        public int ApprovedByCustomerId { get; set; }
        public string AvsCode { get; set; }
        public string Cvv2Code { get; set; }
        /// <summary>
        /// Copied only when nonzero and at least one of the AVS or CVV2 codes is kept.
        /// </summary>
        public int AvsSourceId { get; set; }
        public string LastCaptureError { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Get generic attribute key/value pairs for a legacy state
    /// </summary>
    private static IEnumerable<(string Key, string Value)> GetStateGenericAttributes(LegacyOrderState state)
    {
        // Unapproved rows yield no approval attributes, even when ApprovedOnUtc is set.
        if (state.Approved)
        {
            yield return (BulkOrderProcessingDefaults.ApprovedOnAttribute,
                CommonHelper.To<string>(state.ApprovedOnUtc ?? state.UpdatedOnUtc));

            // Ids of zero or less yield no approved-by attribute.
            if (state.ApprovedByCustomerId > 0)
                yield return (BulkOrderProcessingDefaults.ApprovedByAttribute,
                    CommonHelper.To<string>(state.ApprovedByCustomerId));
        }

        // Codes are trimmed and upper-cased, so " y " becomes "Y", and a whitespace-only code
        // becomes empty and is skipped below.
        var avsCode = state.AvsCode?.Trim().ToUpperInvariant();
        var cvv2Code = state.Cvv2Code?.Trim().ToUpperInvariant();

        if (!string.IsNullOrEmpty(avsCode))
            yield return (BulkOrderProcessingDefaults.AvsCodeAttribute, avsCode);

        if (!string.IsNullOrEmpty(cvv2Code))
            yield return (BulkOrderProcessingDefaults.Cvv2CodeAttribute, cvv2Code);

        // For example, AvsCode "Y", Cvv2Code null and AvsSourceId 2 yield the AVS code and source
        // pairs, while the same row with both codes empty yields neither.
        if ((!string.IsNullOrEmpty(avsCode) || !string.IsNullOrEmpty(cvv2Code)) && state.AvsSourceId != 0)
            yield return (BulkOrderProcessingDefaults.AvsSourceAttribute,
                CommonHelper.To<string>(state.AvsSourceId));

        if (!string.IsNullOrWhiteSpace(state.LastCaptureError))
            yield return (BulkOrderProcessingDefaults.LastCaptureErrorAttribute, state.LastCaptureError.Trim());
    }

    /// <summary>
    /// Copy legacy state fields into generic attributes
    /// </summary>
    private void MigrateLegacyStatesToGenericAttributes()
    {
        // Loads the whole legacy table into memory in one query.
        var legacyStates = _dataProvider
            .GetTable<LegacyOrderState>()
            .ToList();

        // With no rows there is nothing to copy, so the attribute query is skipped.
        if (!legacyStates.Any())
            return;

        var keys = BulkOrderProcessingDefaults.OrderAttributeKeys;
        // Builds the set of existing store-0 order attributes for the plugin's keys as (order id,
        // lower-cased key), so a key differing only in case counts as present.
        var existing = _dataProvider
            .GetTable<GenericAttribute>()
            .Where(attribute => attribute.KeyGroup == BulkOrderProcessingDefaults.OrderEntityName &&
                                attribute.StoreId == 0 &&
                                keys.Contains(attribute.Key))
            .Select(attribute => new
            {
                attribute.EntityId,
                attribute.Key
            })
            .ToList()
            .Select(attribute => (attribute.EntityId, Key: attribute.Key.ToLowerInvariant()))
            .ToHashSet();

        var now = DateTime.UtcNow;
        var attributesToInsert = new List<GenericAttribute>();

        // Ignores order ids of zero or less and keeps only the first row per order, so several
        // legacy rows for one order give one set of values.
        foreach (var state in legacyStates.Where(state => state.OrderId > 0).GroupBy(state => state.OrderId).Select(group => group.First()))
        {
            foreach (var (key, value) in GetStateGenericAttributes(state))
            {
                // HashSet.Add returns false for a pair already in the set, which skips both
                // attributes in the database and repeats within this run.
                if (!existing.Add((state.OrderId, key.ToLowerInvariant())))
                    continue;

                attributesToInsert.Add(new GenericAttribute
                {
                    EntityId = state.OrderId,
                    KeyGroup = BulkOrderProcessingDefaults.OrderEntityName,
                    Key = key,
                    Value = value,
                    StoreId = 0,
                    CreatedOrUpdatedDateUTC = now
                });
            }
        }

        // The insert is skipped when every pair already existed or no row yielded any.
        if (attributesToInsert.Any())
            _dataProvider.BulkInsertEntities(attributesToInsert);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Apply database migration
    /// </summary>
    public override void Up()
    {
        if (!Schema.Table(BulkOrderProcessingDefaults.LegacyOrderStateTableName).Exists())
            return;

        MigrateLegacyStatesToGenericAttributes();

        // The drop must follow the copy, which reads from this table.
        Delete.Table(BulkOrderProcessingDefaults.LegacyOrderStateTableName);
    }

    /// <summary>
    /// Revert database migration
    /// </summary>
    public override void Down()
    {
        //nothing
    }

    #endregion
}
