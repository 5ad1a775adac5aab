// Stand-in for the nopCommerce host program: creates the tables and seeds what a fresh store has (store, language, roles, admin, countries).
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Data.Mapping;

namespace HostApp.Infrastructure;

/// <summary>
/// The store's database: tables from the stand-in entities, and the data of a fresh store
/// </summary>
public static class HostDatabase
{
    #region Fields

    /// <summary>
    /// Only these nine countries are seeded, and states only for the United States and Canada; a
    /// nopCommerce install seeds its full country list.
    /// </summary>
    private static readonly (string Name, string Iso2, string Iso3, (string Abbreviation, string Name)[] States)[] _countries =
    [
        ("United States", "US", "USA",
        [
            ("AL", "Alabama"), ("AK", "Alaska"), ("AZ", "Arizona"), ("AR", "Arkansas"), ("CA", "California"), ("CO", "Colorado"),
            ("CT", "Connecticut"), ("DE", "Delaware"), ("DC", "District of Columbia"), ("FL", "Florida"), ("GA", "Georgia"),
            ("HI", "Hawaii"), ("ID", "Idaho"), ("IL", "Illinois"), ("IN", "Indiana"), ("IA", "Iowa"), ("KS", "Kansas"),
            ("KY", "Kentucky"), ("LA", "Louisiana"), ("ME", "Maine"), ("MD", "Maryland"), ("MA", "Massachusetts"),
            ("MI", "Michigan"), ("MN", "Minnesota"), ("MS", "Mississippi"), ("MO", "Missouri"), ("MT", "Montana"),
            ("NE", "Nebraska"), ("NV", "Nevada"), ("NH", "New Hampshire"), ("NJ", "New Jersey"), ("NM", "New Mexico"),
            ("NY", "New York"), ("NC", "North Carolina"), ("ND", "North Dakota"), ("OH", "Ohio"), ("OK", "Oklahoma"),
            ("OR", "Oregon"), ("PA", "Pennsylvania"), ("RI", "Rhode Island"), ("SC", "South Carolina"), ("SD", "South Dakota"),
            ("TN", "Tennessee"), ("TX", "Texas"), ("UT", "Utah"), ("VT", "Vermont"), ("VA", "Virginia"), ("WA", "Washington"),
            ("WV", "West Virginia"), ("WI", "Wisconsin"), ("WY", "Wyoming")
        ]),
        ("Canada", "CA", "CAN",
        [
            ("AB", "Alberta"), ("BC", "British Columbia"), ("MB", "Manitoba"), ("NB", "New Brunswick"),
            ("NL", "Newfoundland and Labrador"), ("NS", "Nova Scotia"), ("NT", "Northwest Territories"), ("NU", "Nunavut"),
            ("ON", "Ontario"), ("PE", "Prince Edward Island"), ("QC", "Quebec"), ("SK", "Saskatchewan"), ("YT", "Yukon")
        ]),
        ("United Kingdom", "GB", "GBR", []),
        ("Germany", "DE", "DEU", []),
        ("France", "FR", "FRA", []),
        ("Netherlands", "NL", "NLD", []),
        ("Ireland", "IE", "IRL", []),
        ("Australia", "AU", "AUS", []),
        ("Mexico", "MX", "MEX", [])
    ];

    #endregion

    #region Methods

    /// <summary>
    /// Gets the store's URL: the first URL the host listens on
    /// </summary>
    public static string GetStoreUrl(IConfiguration configuration)
    {
        var url = configuration["urls"]?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault();
        if (string.IsNullOrWhiteSpace(url))
            url = "http://127.0.0.1:5080/";

        return url.EndsWith('/') ? url : url + "/";
    }

    /// <summary>
    /// Creates (if missing) a table for every non-abstract entity of the stand-in library
    /// </summary>
    public static void CreateTables(IConfiguration configuration, IEnumerable<INameCompatibility> nameCompatibilities)
    {
        using var dataProvider = new NopDataProvider(configuration, nameCompatibilities);
        // Builds tables straight from the entity types; nopCommerce creates its schema through its
        // migrations.
        dataProvider.CreateTables(typeof(BaseEntity).Assembly.GetTypes()
            .Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type.IsSubclassOf(typeof(BaseEntity))));
    }

    /// <summary>
    /// Seeds a fresh store: one store, language en-US, the customer roles, the admin customer (Administrators) and countries
    /// </summary>
    public static async Task SeedAsync(IServiceProvider services)
    {
        var storeRepository = services.GetRequiredService<IRepository<Store>>();
        if (storeRepository.Table.Any())
            return;

        var configuration = services.GetRequiredService<IConfiguration>();
        await storeRepository.InsertAsync(new Store { Name = "Demo store", Url = GetStoreUrl(configuration), DisplayOrder = 1 });

        await services.GetRequiredService<IRepository<Language>>().InsertAsync(new Language
        {
            Name = "English",
            LanguageCulture = "en-US",
            Published = true,
            DisplayOrder = 1
        });

        var roleRepository = services.GetRequiredService<IRepository<CustomerRole>>();
        // Only these three roles are seeded; a nopCommerce install also adds Forum Moderators and
        // Vendors, and its admin belongs to Forum Moderators as well.
        var roles = new[]
        {
            new CustomerRole { Name = "Administrators", SystemName = NopCustomerDefaults.AdministratorsRoleName, Active = true },
            new CustomerRole { Name = "Registered", SystemName = NopCustomerDefaults.RegisteredRoleName, Active = true },
            new CustomerRole { Name = "Guests", SystemName = NopCustomerDefaults.GuestsRoleName, Active = true }
        };
        await roleRepository.InsertAsync(roles);

        var admin = new Customer
        {
            Email = configuration["Host:AdminEmail"] ?? "admin@example.com",
            FirstName = "John",
            LastName = "Smith",
            CreatedOnUtc = DateTime.UtcNow
        };
        await services.GetRequiredService<IRepository<Customer>>().InsertAsync(admin);
        await services.GetRequiredService<IRepository<CustomerCustomerRoleMapping>>().InsertAsync(roles
            .Where(role => role.SystemName != NopCustomerDefaults.GuestsRoleName)
            .Select(role => new CustomerCustomerRoleMapping { CustomerId = admin.Id, CustomerRoleId = role.Id })
            .ToList());

        var countryRepository = services.GetRequiredService<IRepository<Country>>();
        var stateRepository = services.GetRequiredService<IRepository<StateProvince>>();
        var displayOrder = 0;
        foreach (var (name, iso2, iso3, states) in _countries)
        {
            var country = new Country { Name = name, TwoLetterIsoCode = iso2, ThreeLetterIsoCode = iso3, Published = true, DisplayOrder = ++displayOrder };
            await countryRepository.InsertAsync(country);
            if (states.Length > 0)
                await stateRepository.InsertAsync(states
                    .Select((state, index) => new StateProvince { CountryId = country.Id, Abbreviation = state.Abbreviation, Name = state.Name, Published = true, DisplayOrder = index })
                    .ToList());
        }
    }

    #endregion
}
