using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services
{
    /// <summary>
    /// Implements the bulk order data service.
    /// </summary>
    public class BulkOrderDataService : IBulkOrderDataService
    {
        #region Constants

        /// <summary>
        /// Represents the Order key group.
        /// </summary>
        private const string OrderKeyGroup = "Order";

        /// <summary>
        /// Represents the maximum number of entity identifiers sent in a single query.
        /// </summary>
        private const int MaxChunkSize = 1000;

        #endregion

        #region Fields

        /// <summary>
        /// Represents the generic attribute repository.
        /// </summary>
        private readonly IRepository<GenericAttribute> _genericAttributeRepository;

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="BulkOrderDataService"/> class.
        /// </summary>
        /// <param name="genericAttributeRepository">The generic attribute repository.</param>
        public BulkOrderDataService(IRepository<GenericAttribute> genericAttributeRepository)
        {
            _genericAttributeRepository = genericAttributeRepository;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Converts the raw stored value into the requested type.
        /// </summary>
        /// <typeparam name="TValue">The requested value type.</typeparam>
        /// <param name="value">The raw attribute value.</param>
        /// <returns>The converted value, or default if conversion is not possible.</returns>
        private static TValue? ConvertValue<TValue>(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return default;

            try
            {
                return CommonHelper.To<TValue>(value.Trim());
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Applies a single generic attribute onto the aggregated bulk order data.
        /// </summary>
        /// <param name="bulkOrderData">The target bulk order data.</param>
        /// <param name="attribute">The generic attribute.</param>
        private static void Apply(BulkOrderData bulkOrderData, GenericAttribute attribute)
        {
            var key = attribute.Key;

            if (key.Equals(BulkOrderProcessingDefaults.ApprovedOnAttribute, StringComparison.InvariantCultureIgnoreCase))
                bulkOrderData.ApprovedOnUtc = ConvertValue<DateTime?>(attribute.Value);
            else if (key.Equals(BulkOrderProcessingDefaults.ApprovedByAttribute, StringComparison.InvariantCultureIgnoreCase))
                bulkOrderData.ApprovedByCustomerId = ConvertValue<int>(attribute.Value);
            else if (key.Equals(BulkOrderProcessingDefaults.AvsCodeAttribute, StringComparison.InvariantCultureIgnoreCase))
                bulkOrderData.AvsCode = string.IsNullOrWhiteSpace(attribute.Value) ? null : attribute.Value.Trim().ToUpperInvariant();
            else if (key.Equals(BulkOrderProcessingDefaults.Cvv2CodeAttribute, StringComparison.InvariantCultureIgnoreCase))
                bulkOrderData.Cvv2Code = string.IsNullOrWhiteSpace(attribute.Value) ? null : attribute.Value.Trim().ToUpperInvariant();
            else if (key.Equals(BulkOrderProcessingDefaults.AvsSourceAttribute, StringComparison.InvariantCultureIgnoreCase))
                bulkOrderData.AvsSource = (AvsSource)ConvertValue<int>(attribute.Value);
            else if (key.Equals(BulkOrderProcessingDefaults.LastCaptureErrorAttribute, StringComparison.InvariantCultureIgnoreCase))
                bulkOrderData.LastCaptureError = string.IsNullOrWhiteSpace(attribute.Value) ? null : attribute.Value;
        }

        /// <summary>
        /// Sets the generic attribute values on the specified order.
        /// </summary>
        /// <param name="order">The order entity.</param>
        /// <param name="values">The generic attribute values (value = null deletes the attribute).</param>
        /// <returns>A task that resolves once all attributes have been persisted.</returns>
        private async Task SetAttributesAsync(Order order, IDictionary<string, string> values)
        {
            ArgumentNullException.ThrowIfNull(order);

            var keys = values.Keys.ToArray();

            var attributes = await _genericAttributeRepository.Table
                .Where(attribute => attribute.EntityId == order.Id
                    && attribute.KeyGroup == OrderKeyGroup
                    && attribute.StoreId == 0
                    && keys.Contains(attribute.Key))
                .OrderBy(attribute => attribute.Id)
                .ToListAsync();

            var createdOrUpdatedDateUtc = DateTime.UtcNow;

            foreach (var (key, value) in values)
            {
                //remove duplicate entries
                var matchingAttributes = attributes.Where(attribute => attribute.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase)).ToList();
                foreach (var duplicateAttribute in matchingAttributes.Skip(1))
                    await _genericAttributeRepository.DeleteAsync(duplicateAttribute);

                var attribute = matchingAttributes.FirstOrDefault();

                if (string.IsNullOrWhiteSpace(value))
                {
                    if (attribute is not null)
                        await _genericAttributeRepository.DeleteAsync(attribute);

                    continue;
                }

                if (attribute is null)
                    await _genericAttributeRepository.InsertAsync(new GenericAttribute
                    {
                        EntityId = order.Id,
                        KeyGroup = OrderKeyGroup,
                        Key = key,
                        Value = value,
                        StoreId = 0,
                        CreatedOrUpdatedDateUTC = createdOrUpdatedDateUtc
                    });
                else if (!string.Equals(attribute.Value, value, StringComparison.Ordinal))
                {
                    attribute.Value = value;
                    attribute.CreatedOrUpdatedDateUTC = createdOrUpdatedDateUtc;
                    await _genericAttributeRepository.UpdateAsync(attribute);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the bulk order data for the specified orders.
        /// </summary>
        /// <param name="orders">The list of orders.</param>
        /// <returns>A task that resolves to a dictionary keyed by order identifier.</returns>
        public virtual async Task<IDictionary<int, BulkOrderData>> GetByOrdersAsync(IList<Order> orders)
        {
            var result = new Dictionary<int, BulkOrderData>();
            if (orders is null || !orders.Any())
                return result;

            foreach (var order in orders)
                result[order.Id] = new BulkOrderData { OrderId = order.Id };

            var keys = BulkOrderProcessingDefaults.OrderAttributeKeys;

            //read in chunks so the IN clause never exceeds the database parameter limit
            foreach (var chunk in result.Keys.Chunk(MaxChunkSize))
            {
                var attributes = await _genericAttributeRepository.Table
                    .Where(attribute => attribute.KeyGroup == OrderKeyGroup
                        && attribute.StoreId == 0
                        && chunk.Contains(attribute.EntityId)
                        && keys.Contains(attribute.Key))
                    .OrderBy(attribute => attribute.Id)
                    .ToListAsync();

                foreach (var attribute in attributes)
                {
                    if (result.TryGetValue(attribute.EntityId, out var bulkOrderData))
                        Apply(bulkOrderData, attribute);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the bulk order data for the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>A task that resolves to the <see cref="BulkOrderData"/> instance.</returns>
        public virtual async Task<BulkOrderData> GetByOrderAsync(Order order)
        {
            ArgumentNullException.ThrowIfNull(order);

            return (await GetByOrdersAsync(new[] { order }))[order.Id];
        }

        /// <summary>
        /// Marks the specified order as approved.
        /// </summary>
        /// <param name="order">The order to approve.</param>
        /// <param name="customerId">The approving customer identifier. Set to <c>0</c> when the current customer is unknown.</param>
        /// <returns>A task that resolves once the approval has been persisted.</returns>
        public virtual async Task SaveApprovalAsync(Order order, int customerId)
        {
            await SetAttributesAsync(order, new Dictionary<string, string>
            {
                [BulkOrderProcessingDefaults.ApprovedOnAttribute] = CommonHelper.To<string>(DateTime.UtcNow),
                [BulkOrderProcessingDefaults.ApprovedByAttribute] = customerId > 0 ? CommonHelper.To<string>(customerId) : null
            });
        }

        /// <summary>
        /// Removes the approval from the specified order.
        /// </summary>
        /// <param name="order">The order to de-approve.</param>
        /// <returns>A task that resolves once the approval has been removed.</returns>
        public virtual async Task RemoveApprovalAsync(Order order)
        {
            await SetAttributesAsync(order, new Dictionary<string, string>
            {
                [BulkOrderProcessingDefaults.ApprovedOnAttribute] = null,
                [BulkOrderProcessingDefaults.ApprovedByAttribute] = null
            });
        }

        /// <summary>
        /// Saves the AVS/CVV2 verification codes on the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <param name="avsCode">The address verification system response code.</param>
        /// <param name="cvv2Code">The card verification value response code.</param>
        /// <param name="source">The source of the values.</param>
        /// <returns>A task that resolves once the codes have been persisted.</returns>
        public virtual async Task SaveCodesAsync(Order order, string avsCode, string cvv2Code, AvsSource source)
        {
            //only persist the values that are present: absent values must not
            //wipe the codes previously stored
            var values = new Dictionary<string, string>();

            if (!string.IsNullOrWhiteSpace(avsCode))
                values[BulkOrderProcessingDefaults.AvsCodeAttribute] = avsCode.Trim().ToUpperInvariant();

            if (!string.IsNullOrWhiteSpace(cvv2Code))
                values[BulkOrderProcessingDefaults.Cvv2CodeAttribute] = cvv2Code.Trim().ToUpperInvariant();

            if (!values.Any())
                return;

            if (source != AvsSource.None)
                values[BulkOrderProcessingDefaults.AvsSourceAttribute] = CommonHelper.To<string>((int)source);

            await SetAttributesAsync(order, values);
        }

        /// <summary>
        /// Saves the capture error message on the specified order.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <param name="error">The error message or <c>null</c> to clear.</param>
        /// <returns>A task that resolves once the error has been persisted.</returns>
        public virtual async Task SaveCaptureErrorAsync(Order order, string error)
        {
            await SetAttributesAsync(order, new Dictionary<string, string>
            {
                [BulkOrderProcessingDefaults.LastCaptureErrorAttribute] =
                    string.IsNullOrWhiteSpace(error) ? null : CommonHelper.EnsureMaximumLength(error.Trim(), BulkOrderProcessingDefaults.MaxMessageLength)
            });
        }

        /// <summary>
        /// Marks the specified order note as an internal bulk order processing note.
        /// </summary>
        /// <param name="orderNote">The order note.</param>
        /// <param name="author">The author's display name.</param>
        /// <returns>A task that resolves once the attribute has been persisted.</returns>
        public virtual async Task MarkAdminNoteAsync(OrderNote orderNote, string author)
        {
            ArgumentNullException.ThrowIfNull(orderNote);

            await _genericAttributeRepository.InsertAsync(new GenericAttribute
            {
                EntityId = orderNote.Id,
                KeyGroup = nameof(OrderNote),
                Key = BulkOrderProcessingDefaults.AdminNoteAttribute,
                Value = string.IsNullOrWhiteSpace(author) ? BulkOrderProcessingDefaults.AdminNoteNoAuthorMarker : CommonHelper.EnsureMaximumLength(author.Trim(), 400),
                StoreId = 0,
                CreatedOrUpdatedDateUTC = DateTime.UtcNow
            });
        }

        #endregion
    }
}
