// Stand-in for the nopCommerce storefront's order placement: POST /checkout places an order from posted JSON (payment, insert, OrderPlacedEvent).
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;

namespace HostApp.Controllers;

/// <summary>
/// The storefront's part of placing an order
/// </summary>
public class CheckoutController : Controller
{
    #region Fields

    private readonly IEncryptionService _encryptionService;
    private readonly IEventPublisher _eventPublisher;
    private readonly IOrderService _orderService;
    private readonly IPaymentService _paymentService;
    private readonly IRepository<Address> _addressRepository;
    private readonly IRepository<Country> _countryRepository;
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<CustomerCustomerRoleMapping> _customerRoleMappingRepository;
    private readonly IRepository<CustomerRole> _customerRoleRepository;
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<Product> _productRepository;
    private readonly IRepository<StateProvince> _stateProvinceRepository;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;

    #endregion

    #region Ctor

    public CheckoutController(IEncryptionService encryptionService,
        IEventPublisher eventPublisher,
        IOrderService orderService,
        IPaymentService paymentService,
        IRepository<Address> addressRepository,
        IRepository<Country> countryRepository,
        IRepository<Customer> customerRepository,
        IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository,
        IRepository<CustomerRole> customerRoleRepository,
        IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository,
        IRepository<Product> productRepository,
        IRepository<StateProvince> stateProvinceRepository,
        IStoreContext storeContext,
        IWorkContext workContext)
    {
        _encryptionService = encryptionService;
        _eventPublisher = eventPublisher;
        _orderService = orderService;
        _paymentService = paymentService;
        _addressRepository = addressRepository;
        _countryRepository = countryRepository;
        _customerRepository = customerRepository;
        _customerRoleMappingRepository = customerRoleMappingRepository;
        _customerRoleRepository = customerRoleRepository;
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _productRepository = productRepository;
        _stateProvinceRepository = stateProvinceRepository;
        _storeContext = storeContext;
        _workContext = workContext;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Builds the address (country by ISO code, state by abbreviation or name within it); adds to errors what cannot be found
    /// </summary>
    private async Task<Address> PrepareAddressAsync(CheckoutAddress model, string kind, IList<string> errors)
    {
        var address = new Address
        {
            FirstName = model.FirstName,
            LastName = model.LastName,
            Email = model.Email,
            Company = model.Company,
            County = model.County,
            City = model.City,
            Address1 = model.Address1,
            Address2 = model.Address2,
            ZipPostalCode = model.ZipPostalCode,
            PhoneNumber = model.PhoneNumber,
            FaxNumber = model.FaxNumber,
            CreatedOnUtc = DateTime.UtcNow
        };

        if (!string.IsNullOrWhiteSpace(model.Country))
        {
            var iso = model.Country.Trim().ToUpperInvariant();
            var country = await _countryRepository.Table.Where(c => c.TwoLetterIsoCode == iso || c.ThreeLetterIsoCode == iso).FirstOrDefaultAsync();
            if (country == null)
                errors.Add($"{kind} address: unknown country '{model.Country}'.");
            address.CountryId = country?.Id;

            if (country != null && !string.IsNullOrWhiteSpace(model.StateProvince))
            {
                var abbreviation = model.StateProvince.Trim().ToUpperInvariant();
                var state = await _stateProvinceRepository.Table
                    .Where(s => s.CountryId == country.Id && (s.Abbreviation == abbreviation || s.Name == model.StateProvince.Trim()))
                    .FirstOrDefaultAsync();
                if (state == null)
                    errors.Add($"{kind} address: unknown state/province '{model.StateProvince}' in {country.Name}.");
                address.StateProvinceId = state?.Id;
            }
        }

        return address;
    }

    /// <summary>
    /// Finds the customer by e-mail, or registers one (a guest when no e-mail is given)
    /// </summary>
    private async Task<Customer> GetOrCreateCustomerAsync(CheckoutRequest model)
    {
        var email = (model.CustomerEmail ?? model.BillingAddress?.Email)?.Trim();
        if (!string.IsNullOrEmpty(email))
        {
            // An existing customer is matched by e-mail here, unlike the nopCommerce storefront,
            // which places the order for the current customer of the work context.
            var existing = await _customerRepository.Table.Where(c => !c.Deleted && c.Email == email).FirstOrDefaultAsync();
            if (existing != null)
                return existing;
        }

        var customer = new Customer
        {
            Email = email,
            FirstName = model.BillingAddress?.FirstName,
            LastName = model.BillingAddress?.LastName,
            CreatedOnUtc = DateTime.UtcNow
        };
        await _customerRepository.InsertAsync(customer);

        var roleName = string.IsNullOrEmpty(email) ? NopCustomerDefaults.GuestsRoleName : NopCustomerDefaults.RegisteredRoleName;
        var role = await _customerRoleRepository.Table.Where(r => r.SystemName == roleName).FirstOrDefaultAsync();
        if (role != null)
            await _customerRoleMappingRepository.InsertAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = role.Id });

        return customer;
    }

    /// <summary>
    /// Finds the item's product by SKU; a SKU not yet in the catalog is added as a product
    /// </summary>
    private async Task<Product> GetOrCreateProductAsync(CheckoutItem item)
    {
        var sku = item.Sku.Trim();
        var found = await _productRepository.Table.Where(p => !p.Deleted && p.Sku == sku).FirstOrDefaultAsync();
        if (found != null)
            return found;

        // A SKU that is not in the catalog becomes a new product here, whereas the nopCommerce
        // storefront only orders catalog products already in the customer's cart.
        var created = new Product
        {
            Name = string.IsNullOrWhiteSpace(item.Name) ? sku : item.Name.Trim(),
            Sku = sku,
            IsShipEnabled = item.IsShipEnabled ?? true,
            ManageInventoryMethod = ManageInventoryMethod.DontManageStock,
            BackorderMode = BackorderMode.NoBackorders
        };
        await _productRepository.InsertAsync(created);
        return created;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Places an order: payment through IPaymentService, the order with its items and addresses, then OrderPlacedEvent
    /// </summary>
    [HttpPost("checkout")]
    [IgnoreAntiforgeryToken]
    public async Task<IActionResult> PlaceOrder([FromBody] CheckoutRequest model)
    {
        var errors = new List<string>();
        if (model == null)
            return BadRequest(new { errors = new[] { "The request body is not a checkout JSON." } });
        if (model.BillingAddress == null)
            errors.Add("A billing address is required.");
        if (model.Items == null || model.Items.Count == 0)
            errors.Add("At least one item is required.");
        if (model.Items?.Any(item => string.IsNullOrWhiteSpace(item.Sku) || item.Quantity <= 0 || item.Price < decimal.Zero) == true)
            errors.Add("Every item needs a sku, a positive quantity and a price that is not negative.");
        if (errors.Any())
            return BadRequest(new { errors });

        var store = await _storeContext.GetCurrentStoreAsync();
        var products = new List<(CheckoutItem Item, Product Product)>();
        foreach (var item in model.Items)
            products.Add((item, await GetOrCreateProductAsync(item)));

        var billingAddress = await PrepareAddressAsync(model.BillingAddress, "Billing", errors);
        var shippingRequired = !model.PickupInStore && products.Any(p => p.Product.IsShipEnabled);
        var shippingAddress = shippingRequired
            ? await PrepareAddressAsync(model.ShippingAddress ?? model.BillingAddress, "Shipping", errors)
            : null;
        if (errors.Any())
            return BadRequest(new { errors });

        var customer = await GetOrCreateCustomerAsync(model);
        // Totals are taken from the posted prices, shipping and tax, unlike nopCommerce, which
        // computes them with its price, tax and order total calculation services.
        var subtotal = model.Items.Sum(item => item.Price * item.Quantity);
        var orderTotal = subtotal + model.OrderShipping + model.OrderTax;

        var customValues = (model.CustomValues ?? new Dictionary<string, object>())
            .ToDictionary(pair => pair.Key, pair => (object)pair.Value?.ToString());
        var paymentRequest = new ProcessPaymentRequest
        {
            OrderGuid = Guid.NewGuid(),
            OrderTotal = orderTotal,
            PaymentMethodSystemName = model.PaymentMethodSystemName,
            CustomerId = customer.Id,
            StoreId = store.Id,
            CustomValues = customValues
        };

        ProcessPaymentResult paymentResult;
        try
        {
            paymentResult = await _paymentService.ProcessPaymentAsync(paymentRequest);
        }
        catch (Exception exception)
        {
            return BadRequest(new { errors = new[] { exception.Message } });
        }

        if (!paymentResult.Success)
            return BadRequest(new { errors = paymentResult.Errors });

        await _addressRepository.InsertAsync(billingAddress);
        if (shippingAddress != null)
            await _addressRepository.InsertAsync(shippingAddress);

        var language = await _workContext.GetWorkingLanguageAsync();
        var customValuesXml = new CustomValues();
        customValuesXml.AddRange(customValues.Select(pair => new CustomValue
        {
            Name = pair.Key,
            Value = pair.Value as string,
            DisplayLocation = CustomValueDisplayLocation.Payment
        }));

        var cardDigits = new string((model.CardNumber ?? string.Empty).Where(char.IsDigit).ToArray());
        // Amounts are stored equal including and excluding tax under a fixed IncludingTax display
        // type. The shipping method defaults to Ground and the rate computation method name is
        // fixed. nopCommerce instead stores the amounts its tax service computed and the shipping
        // option chosen at checkout.
        var order = new Order
        {
            OrderGuid = paymentRequest.OrderGuid,
            StoreId = store.Id,
            CustomerId = customer.Id,
            BillingAddressId = billingAddress.Id,
            ShippingAddressId = shippingAddress?.Id,
            PickupInStore = model.PickupInStore,
            OrderStatus = paymentResult.NewPaymentStatus is PaymentStatus.Paid or PaymentStatus.Authorized ? OrderStatus.Processing : OrderStatus.Pending,
            ShippingStatus = shippingRequired ? ShippingStatus.NotYetShipped : ShippingStatus.ShippingNotRequired,
            PaymentStatus = paymentResult.NewPaymentStatus,
            PaidDateUtc = paymentResult.NewPaymentStatus == PaymentStatus.Paid ? DateTime.UtcNow : null,
            PaymentMethodSystemName = model.PaymentMethodSystemName,
            CustomerTaxDisplayType = TaxDisplayType.IncludingTax,
            OrderSubtotalInclTax = subtotal,
            OrderSubtotalExclTax = subtotal,
            OrderShippingInclTax = model.OrderShipping,
            OrderShippingExclTax = model.OrderShipping,
            OrderTax = model.OrderTax,
            OrderTotal = orderTotal,
            CustomerLanguageId = language?.Id ?? 0,
            CustomerIp = model.CustomerIp,
            CardType = string.IsNullOrEmpty(model.CardType) ? null : _encryptionService.EncryptText(model.CardType),
            CardName = string.IsNullOrEmpty(model.CardName) ? null : _encryptionService.EncryptText(model.CardName),
            MaskedCreditCardNumber = cardDigits.Length < 4 ? null
                : _encryptionService.EncryptText(new string('*', cardDigits.Length - 4) + cardDigits[^4..]),
            AuthorizationTransactionId = paymentResult.AuthorizationTransactionId,
            AuthorizationTransactionResult = paymentResult.AuthorizationTransactionResult,
            CaptureTransactionId = paymentResult.CaptureTransactionId,
            CaptureTransactionResult = paymentResult.CaptureTransactionResult,
            ShippingMethod = shippingRequired ? model.ShippingMethod ?? "Ground" : null,
            ShippingRateComputationMethodSystemName = shippingRequired ? "Shipping.StandIn" : null,
            CustomValuesXml = customValuesXml.SerializeToXml(),
            CreatedOnUtc = DateTime.UtcNow
        };
        // The custom order number is always the Id here. nopCommerce formats it with the
        // configured custom order number mask, which gives the Id only when the mask is empty.
        await _orderRepository.InsertAsync(order);
        order.CustomOrderNumber = order.Id.ToString();
        await _orderRepository.UpdateAsync(order);

        await _orderItemRepository.InsertAsync(products.Select(p => new OrderItem
        {
            OrderId = order.Id,
            ProductId = p.Product.Id,
            Quantity = p.Item.Quantity,
            UnitPriceInclTax = p.Item.Price,
            UnitPriceExclTax = p.Item.Price,
            PriceInclTax = p.Item.Price * p.Item.Quantity,
            PriceExclTax = p.Item.Price * p.Item.Quantity,
            AttributeDescription = string.Empty,
            AttributesXml = string.Empty
        }).ToList());

        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = order.Id,
            Note = "Order placed",
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });

        await _eventPublisher.PublishAsync(new OrderPlacedEvent(order));

        return Json(new { orderId = order.Id, customOrderNumber = order.CustomOrderNumber, paymentStatus = order.PaymentStatus.ToString() });
    }

    #endregion

    #region Nested classes

    /// <summary>
    /// The posted checkout
    /// </summary>
    public class CheckoutRequest
    {
        public string CustomerEmail { get; set; }
        public string CustomerIp { get; set; }
        public CheckoutAddress BillingAddress { get; set; }
        public CheckoutAddress ShippingAddress { get; set; }
        public bool PickupInStore { get; set; }
        public string ShippingMethod { get; set; }
        public decimal OrderShipping { get; set; }
        public decimal OrderTax { get; set; }
        public List<CheckoutItem> Items { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public string CardType { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public Dictionary<string, object> CustomValues { get; set; }
    }

    public class CheckoutAddress
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string Country { get; set; }
        public string StateProvince { get; set; }
        public string County { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
    }

    public class CheckoutItem
    {
        public string Sku { get; set; }
        public string Name { get; set; }
        public bool? IsShipEnabled { get; set; }
        public int Quantity { get; set; } = 1;
        public decimal Price { get; set; }
    }

    #endregion
}
