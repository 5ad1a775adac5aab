using System.Linq.Expressions;
using FluentValidation;
using FluentValidation.Validators;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Models.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Factories
{
    /// <summary>
    /// Represents the bulk action model factory implementation.
    /// </summary>
    public partial class BulkActionModelFactory
    {
        #region Fields

        private readonly Dictionary<string, string> _paymentNames = new(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, bool> _captureCapability = new(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, bool> _voidCapability = new(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, string> _displayNames = new();
        private readonly ZENDATRALogger _zendatraLogger;
        private readonly IAvsResultService _avsResultService;
        private readonly IBulkOrderDataService _orderDataService;
        private readonly ICountryService _countryService;
        private readonly ICustomerService _customerService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IEncryptionService _encryptionService;
        private readonly IHtmlFormatter _htmlFormatter;
        private readonly IIpLocationService _ipLocationService;
        private readonly ILocalizationService _localizationService;
        private readonly IOrderModelFactory _orderModelFactory;
        private readonly IOrderService _orderService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IPaymentService _paymentService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IProductService _productService;
        private readonly IRepository<Address> _addressRepository;
        private readonly IRepository<Country> _countryRepository;
        private readonly IRepository<GenericAttribute> _genericAttributeRepository;
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<OrderNote> _orderNoteRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<Shipment> _shipmentRepository;
        private readonly IRepository<ShipmentItem> _shipmentItemRepository;
        private readonly IRepository<StateProvince> _stateProvinceRepository;
        private readonly IReviewRuleService _reviewRuleService;
        private readonly ISettingService _settingService;
        private readonly IShipmentService _shipmentService;
        private readonly IStateProvinceService _stateProvinceService;
        private readonly IStoreService _storeService;
        private const int AddressLength = 1000;
        private const string NonePaymentSource = "none";
        private const string PaymentSourcePrefix = "source:";
        private const string ReviewGoodValue = "good";
        private const int MaxPaymentSourceLength = 6;
        private const int MaxSearchWordsCount = 500;

        #endregion

        #region Ctor

        public BulkActionModelFactory(
            ZENDATRALogger zendatraLogger,
            IAvsResultService avsResultService,
            IBulkOrderDataService orderDataService,
            ICountryService countryService,
            ICustomerService customerService,
            IDateTimeHelper dateTimeHelper,
            IEncryptionService encryptionService,
            IHtmlFormatter htmlFormatter,
            IIpLocationService ipLocationService,
            ILocalizationService localizationService,
            IOrderModelFactory orderModelFactory,
            IOrderService orderService,
            IPaymentPluginManager paymentPluginManager,
            IPaymentService paymentService,
            IPriceFormatter priceFormatter,
            IProductService productService,
            IRepository<Address> addressRepository,
            IRepository<Country> countryRepository,
            IRepository<GenericAttribute> genericAttributeRepository,
            IRepository<Order> orderRepository,
            IRepository<OrderItem> orderItemRepository,
            IRepository<OrderNote> orderNoteRepository,
            IRepository<Product> productRepository,
            IRepository<Shipment> shipmentRepository,
            IRepository<ShipmentItem> shipmentItemRepository,
            IRepository<StateProvince> stateProvinceRepository,
            IReviewRuleService reviewRuleService,
            ISettingService settingService,
            IShipmentService shipmentService,
            IStateProvinceService stateProvinceService,
            IStoreService storeService)
        {
            _zendatraLogger = zendatraLogger;
            _avsResultService = avsResultService;
            _orderDataService = orderDataService;
            _countryService = countryService;
            _customerService = customerService;
            _dateTimeHelper = dateTimeHelper;
            _encryptionService = encryptionService;
            _htmlFormatter = htmlFormatter;
            _ipLocationService = ipLocationService;
            _localizationService = localizationService;
            _orderModelFactory = orderModelFactory;
            _orderService = orderService;
            _paymentPluginManager = paymentPluginManager;
            _paymentService = paymentService;
            _priceFormatter = priceFormatter;
            _productService = productService;
            _addressRepository = addressRepository;
            _countryRepository = countryRepository;
            _genericAttributeRepository = genericAttributeRepository;
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _orderNoteRepository = orderNoteRepository;
            _productRepository = productRepository;
            _shipmentRepository = shipmentRepository;
            _shipmentItemRepository = shipmentItemRepository;
            _stateProvinceRepository = stateProvinceRepository;
            _reviewRuleService = reviewRuleService;
            _settingService = settingService;
            _shipmentService = shipmentService;
            _stateProvinceService = stateProvinceService;
            _storeService = storeService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get localized name for enum value
        /// </summary>
        /// <typeparam name="TEnum">Type of enum</typeparam>
        /// <param name="value">Enum value</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the localized enum name.</returns>
        protected virtual async Task<string> GetEnumNameAsync<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            var key = $"{typeof(TEnum).Name}:{value}";

            if (_displayNames.TryGetValue(key, out var cachedName))
            {
                return cachedName;
            }

            var displayName = await _localizationService.GetLocalizedEnumAsync(value);
            _displayNames[key] = displayName;

            return displayName;
        }

        /// <summary>
        /// Get friendly name for payment method
        /// </summary>
        /// <param name="systemName">Payment method system name</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the friendly name of payment method.</returns>
        protected virtual async Task<string> GetPaymentMethodNameAsync(string systemName)
        {
            if (string.IsNullOrWhiteSpace(systemName))
            {
                return string.Empty;
            }

            if (_paymentNames.TryGetValue(systemName, out var cachedName))
            {
                return cachedName;
            }

            try
            {
                var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(systemName);

                cachedName = paymentMethod?.PluginDescriptor?.FriendlyName;
            }
            catch
            {
                cachedName = null;
            }

            cachedName = string.IsNullOrWhiteSpace(cachedName) ? systemName : cachedName;
            _paymentNames[systemName] = cachedName;

            return cachedName;
        }

        /// <summary>
        /// Indicate whether payment method supports capture
        /// </summary>
        /// <param name="systemName">Payment method system name</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the value indicating whether payment method supports capture.</returns>
        protected virtual async Task<bool> SupportCaptureAsync(string systemName)
        {
            if (string.IsNullOrWhiteSpace(systemName))
            {
                return false;
            }

            if (_captureCapability.TryGetValue(systemName, out var cachedValue))
            {
                return cachedValue;
            }

            try
            {
                cachedValue = await _paymentService.SupportCaptureAsync(systemName);
            }
            catch
            {
                cachedValue = false;
            }

            _captureCapability[systemName] = cachedValue;

            return cachedValue;
        }

        /// <summary>
        /// Indicate whether payment method supports void
        /// </summary>
        /// <param name="systemName">Payment method system name</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the value indicating whether payment method supports void.</returns>
        protected virtual async Task<bool> SupportVoidAsync(string systemName)
        {
            if (string.IsNullOrWhiteSpace(systemName))
            {
                return false;
            }

            if (_voidCapability.TryGetValue(systemName, out var cachedValue))
            {
                return cachedValue;
            }

            try
            {
                cachedValue = await _paymentService.SupportVoidAsync(systemName);
            }
            catch
            {
                cachedValue = false;
            }

            _voidCapability[systemName] = cachedValue;

            return cachedValue;
        }

        /// <summary>
        /// Format a price in the primary store currency
        /// </summary>
        /// <param name="price">Price</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the formatted price.</returns>
        protected virtual async Task<string> FormatPriceAsync(decimal price)
        {
            return await _priceFormatter.FormatPriceAsync(price, true, false);
        }

        /// <summary>
        /// Gets the list of automatic AVS hold codes configured for plugin settings.
        /// </summary>
        /// <param name="settings">Plugin settings.</param>
        /// <returns>List of normalized AVS hold codes.</returns>
        protected static IList<string> GetHoldCodes(BulkOrderProcessingSettings settings)
        {
            return (settings.AvsHoldCodes ?? string.Empty)
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(code => code.ToUpperInvariant())
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Gets the ordered list of payment-source custom-value names configured for plugin settings.
        /// </summary>
        /// <param name="settings">Plugin settings.</param>
        /// <returns>List of distinct custom-value names, in configured order.</returns>
        protected static IList<string> GetPaymentSourceNames(BulkOrderProcessingSettings settings)
        {
            return (settings.PaymentSourceCustomValueNames ?? string.Empty)
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Extracts the payment source value from an order's custom values.
        /// </summary>
        /// <param name="customValuesXml">Order custom values XML.</param>
        /// <param name="names">Ordered list of custom-value names to try (first match wins).</param>
        /// <returns>Payment source value, or null if none is found.</returns>
        protected static string GetPaymentSource(string customValuesXml, IList<string> names)
        {
            if (string.IsNullOrWhiteSpace(customValuesXml) || !names.Any())
                return null;

            try
            {
                var customValues = new CustomValues();
                customValues.FillByXml(customValuesXml);

                foreach (var name in names)
                {
                    var value = customValues.FirstOrDefault(customValue => string.Equals(customValue.Name?.Trim(), name, StringComparison.InvariantCultureIgnoreCase))?.Value;

                    if (!string.IsNullOrWhiteSpace(value))
                        return value.Trim();
                }
            }
            catch
            {
                //invalid values are treated as no value
            }

            return null;
        }

        /// <summary>
        /// Extracts the leading single-token payment-source kind (e.g., IP, WEB) from a value that may include a detail segment.
        /// </summary>
        /// <param name="paymentSource">Payment source value.</param>
        /// <returns>The kind token, or null when none is present.</returns>
        protected static string GetPaymentSourceKind(string paymentSource)
        {
            if (string.IsNullOrWhiteSpace(paymentSource))
                return null;

            var value = paymentSource.Trim();
            var separator = value.IndexOf(':', StringComparison.Ordinal);

            if (separator > 0)
                value = value.Substring(0, separator).Trim();

            return value.Length <= BulkOrderProcessingDefaults.MaxPaymentSourceLength ? value : null;
        }

        /// <summary>
        /// Gets the payment-source kind of an order from its custom values.
        /// </summary>
        /// <param name="customValuesXml">Order custom values XML.</param>
        /// <param name="names">Ordered list of custom-value names to try (first match wins).</param>
        /// <param name="kind">The kind token, or null when none is present.</param>
        /// <returns>True when the order has a payment-source kind.</returns>
        protected static bool TryGetPaymentSourceKind(string customValuesXml, IList<string> names, out string kind)
        {
            kind = GetPaymentSourceKind(GetPaymentSource(customValuesXml, names));

            return kind != null;
        }

        /// <summary>
        /// Escapes a value so it can be matched as a literal substring inside the stored XML.
        /// </summary>
        /// <param name="text">Text to escape.</param>
        /// <returns>Escaped text.</returns>
        protected static string EscapeXml(string text)
        {
            return (text ?? string.Empty)
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }

        /// <summary>
        /// Builds an OR expression matching orders whose custom values contain any of the configured names, optionally with a specific kind.
        /// </summary>
        /// <param name="kind">Payment-source kind, or null for the literal value only.</param>
        /// <param name="names">Configured custom-value names.</param>
        /// <returns>The match expression, or null when no names are configured.</returns>
        protected static Expression<Func<Order, bool>> GetPaymentSourcePredicate(string kind, IList<string> names)
        {
            if (!names.Any())
                return null;

            var parameter = Expression.Parameter(typeof(Order), "o");
            var property = Expression.Property(parameter, nameof(Order.CustomValuesXml));
            var containsMethod = typeof(string).GetMethod(nameof(string.Contains), [typeof(string)]);
            Expression expression = null;

            foreach (var name in names)
            {
                var literal = $"<CustomValue><Name>{EscapeXml(name)}</Name><Value>";

                foreach (var pattern in kind == null
                    ? [literal]
                    : new[] { $"{literal}{EscapeXml(kind)}</Value>", $"{literal}{EscapeXml(kind)}:" })
                {
                    var condition = Expression.Call(property, containsMethod, Expression.Constant(pattern));
                    expression = expression == null ? condition : Expression.OrElse(expression, condition);
                }
            }

            return Expression.Lambda<Func<Order, bool>>(
                kind == null
                    ? Expression.OrElse(Expression.Equal(property, Expression.Constant(null, typeof(string))), Expression.Not(expression))
                    : expression,
                parameter);
        }

        /// <summary>
        /// Filter order list
        /// </summary>
        /// <param name="query">Orders query</param>
        /// <param name="orderStatusId">Order status identifier; 0 to load all records</param>
        /// <param name="paymentStatusId">Order payment status identifier; 0 to load all records</param>
        /// <param name="shippingStatusId">Order shipping status identifier; 0 to load all records</param>
        /// <returns>Filtered order list</returns>
        protected static IQueryable<Order> FilterByStatuses(IQueryable<Order> query, int orderStatusId, int paymentStatusId, int shippingStatusId)
        {
            if (orderStatusId > 0)
                query = query.Where(order => order.OrderStatusId == orderStatusId);

            if (paymentStatusId > 0)
                query = query.Where(order => order.PaymentStatusId == paymentStatusId);

            if (shippingStatusId > 0)
                query = query.Where(order => order.ShippingStatusId == shippingStatusId);

            return query;
        }

        /// <summary>
        /// Returns distinct non-empty words extracted from <paramref name="text"/>,
        /// limited to <paramref name="maxCount"/> entries.
        /// </summary>
        /// <param name="text">Text to break apart.</param>
        /// <param name="maxCount">Maximum number of words to return.</param>
        protected static IList<string> GetSearchWords(string text, int maxCount)
        {
            if (string.IsNullOrWhiteSpace(text))
                return [];

            return text
                .Split(_listSeparators, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .Take(maxCount)
                .ToList();
        }

        #endregion
    }
}
