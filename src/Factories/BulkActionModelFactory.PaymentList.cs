/*
 * Builds the payments grid from a database query narrowed by status, store, date, search text,
 * payment method, payment source and AVS code, sorted newest first. Without a verdict filter, the
 * database pages the rows directly. With one, verdicts are computed in memory, so a capped number
 * of the newest matching orders are reviewed, filtered by verdict and paged in memory. The
 * computed reviews are handed to the row builder so those orders are not reviewed again.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Payments;
using Nop.Web.Framework.Models.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;

public partial class BulkActionModelFactory
{
   public virtual async Task<BulkPaymentListModel> PrepareBulkPaymentListModelAsync(BulkPaymentSearchModel searchModel)
   {
      ArgumentNullException.ThrowIfNull(searchModel);

      var settings = await _settingService.LoadSettingAsync<BulkOrderProcessingSettings>();
      // Missing filter values become empty strings, so the trims and comparisons below never see
      // null.
      var avsFilter = searchModel.AvsFilter?.Trim() ?? string.Empty;
      var paymentSource = searchModel.PaymentSource?.Trim() ?? string.Empty;
      var verdictFilter = searchModel.VerdictFilter?.Trim() ?? string.Empty;

      if (!string.IsNullOrEmpty(avsFilter))
         await EnsureRecentCodesAsync(settings);

      var query = _orderRepository.Table.Where(o => !o.Deleted);
      query = FilterByStatuses(query, searchModel.OrderStatusId, searchModel.PaymentStatusId, searchModel.ShippingStatusId);
      query = await FilterOrdersAsync(query, searchModel.StoreId, searchModel.StartDate, searchModel.EndDate);
      query = FilterBySearch(query, searchModel.SearchOrderNumber, searchModel.SearchBillingAddress, searchModel.SearchShippingAddress, searchModel.SearchNotes);

      var paymentMethodSystemName = searchModel.PaymentMethodSystemName?.Trim();
      // The payment method filter is an exact match on the trimmed system name.
      if (!string.IsNullOrEmpty(paymentMethodSystemName))
         query = query.Where(o => o.PaymentMethodSystemName == paymentMethodSystemName);

      Expression<Func<Order, bool>> sourcePredicate = null;
      // The none value selects orders with no known payment source, and the prefix followed by a
      // name selects that source. The bare prefix applies no filter because of the length check.
      if (paymentSource.Equals(BulkOrderProcessingDefaults.PaymentSourceNone, StringComparison.InvariantCultureIgnoreCase))
      {
         sourcePredicate = GetPaymentSourcePredicate(null, GetPaymentSourceNames(settings));
      }
      else if (paymentSource.StartsWith(BulkOrderProcessingDefaults.PaymentSourceFilterPrefix, StringComparison.InvariantCultureIgnoreCase) && paymentSource.Length > BulkOrderProcessingDefaults.PaymentSourceFilterPrefix.Length)
      {
         sourcePredicate = GetPaymentSourcePredicate(paymentSource.Substring(BulkOrderProcessingDefaults.PaymentSourceFilterPrefix.Length).Trim(), GetPaymentSourceNames(settings));
      }

      if (sourcePredicate != null)
         query = query.Where(sourcePredicate);

      var avsCodes = GetAvsCodeAttributes();
      // The none value keeps orders with no non-empty AVS code attribute. The hold value keeps
      // orders whose stored code is one of the hold codes. The prefix followed by a code keeps
      // orders whose code equals it upper-cased. Any other value applies no AVS filter.
      if (avsFilter.Equals(BulkOrderProcessingDefaults.PaymentSourceNone, StringComparison.InvariantCultureIgnoreCase))
      {
         query = query.Where(o => !avsCodes.Any(a => a.EntityId == o.Id && a.Value != null && a.Value != string.Empty));
      }
      else if (avsFilter.Equals(BulkOrderProcessingDefaults.AvsHoldFilterValue, StringComparison.InvariantCultureIgnoreCase))
      {
         var holdCodes = GetHoldCodes(settings).ToArray();
         query = query.Where(o => avsCodes.Any(a => a.EntityId == o.Id && holdCodes.Contains(a.Value)));
      }
      else if (avsFilter.StartsWith(BulkOrderProcessingDefaults.AvsFilterPrefix, StringComparison.InvariantCultureIgnoreCase) && avsFilter.Length > BulkOrderProcessingDefaults.AvsFilterPrefix.Length)
      {
         var code = avsFilter.Substring(BulkOrderProcessingDefaults.AvsFilterPrefix.Length).Trim().ToUpperInvariant();
         query = query.Where(o => avsCodes.Any(a => a.EntityId == o.Id && a.Value == code));
      }

      var orderedQuery = query.OrderByDescending(o => o.CreatedOnUtc).ThenByDescending(o => o.Id);

      if (string.IsNullOrEmpty(verdictFilter))
      {
         // The grid page is 1-based, so page 1 maps to index 0.
         var orders = await orderedQuery.ToPagedListAsync(searchModel.Page - 1, searchModel.PageSize);
         var context = await LoadRowContextAsync(orders, settings);
         var rows = await PreparePaymentRowsAsync(orders, context, null, settings);
         return new BulkPaymentListModel().PrepareToGrid(searchModel, orders, () => rows);
      }

      // Only the newest MaxOrdersForVerdictFilter orders are reviewed; a matching order beyond
      // that cap is neither shown nor counted.
      var candidates = await orderedQuery.Take(BulkOrderProcessingDefaults.MaxOrdersForVerdictFilter).ToListAsync();
      var rowContext = await LoadRowContextAsync(candidates, settings);
      var reviews = new Dictionary<int, PaymentReview>();
      foreach (var order in candidates)
         reviews[order.Id] = await ReviewPaymentAsync(order, rowContext, settings);

      // The total count is the number of matches among the candidates. Page index and size are
      // clamped, so page 0 is read as the first page and a size of 0 as 1. Page 3 with size 20
      // skips 40 rows and takes 20.
      var matched = candidates.Where(o => reviews.TryGetValue(o.Id, out var review) && MatchesVerdictFilter(review.Verdict, verdictFilter)).ToList();
      var pageIndex = Math.Max(0, searchModel.Page - 1);
      var pageSize = Math.Max(1, searchModel.PageSize);
      var pagedOrders = new PagedList<Order>(matched.Skip(pageIndex * pageSize).Take(pageSize).ToList(), pageIndex, pageSize, matched.Count);
      // The row context loaded for all candidates and the reviews already computed are reused for
      // the page rows.
      var pageRows = await PreparePaymentRowsAsync(pagedOrders, rowContext, reviews, settings);
      return new BulkPaymentListModel().PrepareToGrid(searchModel, pagedOrders, () => pageRows);
   }
}
