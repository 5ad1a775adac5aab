/*
 * Paged list of bulk payment rows, using nopCommerce's paged list model.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Models;

public record BulkPaymentListModel : BasePagedListModel<BulkPaymentModel>;
