/*
 * Declares one permission that the plugin's admin menu checks before showing the bulk processing
 * entries, and assigns it by default to the Administrators role.
 */
using Nop.Core.Domain.Customers;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Infrastructure
{
    public class BulkOrderProcessingPermissionConfigManager : IPermissionConfigManager
    {
        /// <summary>
        /// The admin menu consumer checks this same name, so renaming it changes which permission
        /// hides or shows those entries.
        /// </summary>
        public const string PROCESS_ORDERS = "MelveVo.BulkOrderProcessing.ProcessOrders";

        public IList<PermissionConfig> AllConfigs
        {
            get
            {
                return new List<PermissionConfig>
                {
                    new PermissionConfig("Admin area. Bulk Order Processing. Approve, capture and cancel orders in bulk", PROCESS_ORDERS, "Orders", new[] { NopCustomerDefaults.AdministratorsRoleName })
                };
            }
        }
    }
}
