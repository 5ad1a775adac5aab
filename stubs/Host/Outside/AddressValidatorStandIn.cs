// Stand-in for the address-validation plug-in MelveVo.AddressValidation: its address validator, checking an address from its own fields.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using FluentValidation;
using FluentValidation.Results;
using Nop.Core.Domain.Directory;
using Nop.Data;
using Nop.Web.Models.Common;

namespace HostApp.Outside;

/// <summary>
/// The validator the address-validation plug-in hooks into the address model. When the request item
/// <see cref="AddressValidationPlugin.RequestItemKey"/> is "true", it checks the address (required parts, postal-code shape for
/// US/CA/GB, known country and state) and writes the AddressCheck JSON (Valid, NotValid with message and suggestions, NotChecked)
/// into <see cref="AddressValidationPlugin.ResponseItemKey"/>.
/// </summary>
public partial class AddressValidatorStandIn : AbstractValidator<AddressModel>
{
    #region Fields

    private static readonly Dictionary<string, (Regex Shape, Func<string, string> Normalize)> _postalCodes = new()
    {
        ["US"] = (UsZipRegex(), zip =>
        {
            var digits = new string(zip.Where(char.IsDigit).ToArray());
            return digits.Length == 9 ? $"{digits[..5]}-{digits[5..]}" : digits.Length == 5 ? digits : zip;
        }),
        ["CA"] = (CaPostalCodeRegex(), zip =>
        {
            var compact = Regex.Replace(zip, @"\s+", string.Empty).ToUpperInvariant();
            return compact.Length == 6 ? $"{compact[..3]} {compact[3..]}" : zip.ToUpperInvariant();
        }),
        ["GB"] = (GbPostcodeRegex(), zip =>
        {
            var compact = Regex.Replace(zip, @"\s+", string.Empty).ToUpperInvariant();
            return compact.Length is >= 5 and <= 7 ? $"{compact[..^3]} {compact[^3..]}" : zip.ToUpperInvariant();
        })
    };

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IRepository<Country> _countryRepository;
    private readonly IRepository<StateProvince> _stateProvinceRepository;

    #endregion

    #region Ctor

    public AddressValidatorStandIn(IHttpContextAccessor httpContextAccessor,
        IRepository<Country> countryRepository,
        IRepository<StateProvince> stateProvinceRepository)
    {
        _httpContextAccessor = httpContextAccessor;
        _countryRepository = countryRepository;
        _stateProvinceRepository = stateProvinceRepository;
    }

    #endregion

    #region Utilities

    [GeneratedRegex(@"^\d{5}(-\d{4})?$")]
    private static partial Regex UsZipRegex();

    [GeneratedRegex(@"^[ABCEGHJ-NPRSTVXY]\d[ABCEGHJ-NPRSTV-Z] \d[ABCEGHJ-NPRSTV-Z]\d$")]
    private static partial Regex CaPostalCodeRegex();

    [GeneratedRegex(@"^(GIR 0AA|[A-Z]{1,2}\d[A-Z\d]? \d[A-Z]{2})$")]
    private static partial Regex GbPostcodeRegex();

    private static string Clean(string value) =>
        Regex.Replace(value ?? string.Empty, @"\s+", " ").Trim();

    private static string CleanCity(string value)
    {
        var city = Clean(value);
        return city.Length > 0 && (city == city.ToLowerInvariant() || city == city.ToUpperInvariant())
            ? CultureInfo.InvariantCulture.TextInfo.ToTitleCase(city.ToLowerInvariant())
            : city;
    }

    private static AddressCheckResult NotValid(string message, params AddressCheckSuggestion[] suggestions) =>
        new() { Result = "NotValid", Message = message, Suggestions = suggestions.ToList() };

    /// <summary>
    /// Checks the address from its own fields
    /// </summary>
    private async Task<AddressCheckResult> CheckAsync(AddressModel address)
    {
        if (address == null)
            return new AddressCheckResult { Result = "NotChecked", Message = "No address to check." };

        var country = (address.CountryId ?? 0) > 0
            ? await _countryRepository.GetByIdAsync(address.CountryId.Value)
            : null;
        if (country == null)
            return NotValid((address.CountryId ?? 0) > 0 ? "The country is unknown." : "The country is missing.");

        var countryCode = (country.TwoLetterIsoCode ?? string.Empty).ToUpperInvariant();
        var states = await _stateProvinceRepository.Table.Where(s => s.CountryId == country.Id).ToListAsync();
        var problems = new List<string>();

        if (string.IsNullOrWhiteSpace(address.Address1))
            problems.Add("the street address is missing");
        if (string.IsNullOrWhiteSpace(address.City))
            problems.Add("the city is missing");

        StateProvince state = null;
        if ((address.StateProvinceId ?? 0) > 0)
        {
            state = states.FirstOrDefault(s => s.Id == address.StateProvinceId.Value);
            if (state == null)
                problems.Add($"the state/province is not one of {country.Name}");
        }
        else if (states.Any())
            problems.Add("the state/province is missing");

        var zip = Clean(address.ZipPostalCode);
        var normalizedZip = zip;
        var postalCodeChecked = _postalCodes.TryGetValue(countryCode, out var postalCode);
        if (postalCodeChecked)
        {
            normalizedZip = zip.Length > 0 ? postalCode.Normalize(zip) : zip;
            if (zip.Length == 0)
                problems.Add("the postal code is missing");
            else if (!postalCode.Shape.IsMatch(normalizedZip))
                problems.Add($"'{zip}' is not a {country.Name} postal code");
        }

        if (problems.Any())
            return NotValid($"The address is not valid: {string.Join("; ", problems)}.");

        if (!postalCodeChecked)
            return new AddressCheckResult
            {
                Result = "NotChecked",
                Message = $"Addresses in {country.Name} are not checked: postal-code rules are known for US, CA and GB only."
            };

        var suggestion = new AddressCheckSuggestion
        {
            Address1 = Clean(address.Address1),
            Address2 = Clean(address.Address2),
            City = CleanCity(address.City),
            StateProvinceId = state?.Id,
            StateAbbreviation = state?.Abbreviation,
            ZipPostalCode = normalizedZip,
            CountryId = country.Id,
            CountryCode = countryCode
        };
        suggestion.Text = string.Join(", ", new[]
            {
                suggestion.Address1, suggestion.Address2, suggestion.City,
                string.Join(" ", new[] { suggestion.StateAbbreviation, suggestion.ZipPostalCode }.Where(part => !string.IsNullOrEmpty(part))),
                suggestion.CountryCode
            }.Where(part => !string.IsNullOrEmpty(part)));

        var unchanged = suggestion.Address1 == (address.Address1 ?? string.Empty).Trim()
            && suggestion.Address2 == (address.Address2 ?? string.Empty).Trim()
            && suggestion.City == (address.City ?? string.Empty).Trim()
            && suggestion.ZipPostalCode == (address.ZipPostalCode ?? string.Empty).Trim();

        return unchanged
            ? new AddressCheckResult { Result = "Valid", Message = "The address is valid." }
            : NotValid("The address is not in its standard form.", suggestion);
    }

    #endregion

    #region Methods

    public override async Task<ValidationResult> ValidateAsync(ValidationContext<AddressModel> context, CancellationToken cancellation = default)
    {
        var result = await base.ValidateAsync(context, cancellation);

        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext?.Items.TryGetValue(AddressValidationPlugin.RequestItemKey, out var request) == true && request as string == "true")
        {
            var check = await CheckAsync(context.InstanceToValidate);
            httpContext.Items[AddressValidationPlugin.ResponseItemKey] = JsonSerializer.Serialize(check);
        }

        return result;
    }

    #endregion

    #region Nested classes

    /// <summary>
    /// The AddressCheck JSON the plug-in writes
    /// </summary>
    private class AddressCheckResult
    {
        [JsonPropertyName("result")]
        public string Result { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("suggestions")]
        public List<AddressCheckSuggestion> Suggestions { get; set; } = new();
    }

    private class AddressCheckSuggestion
    {
        [JsonPropertyName("address1")]
        public string Address1 { get; set; }

        [JsonPropertyName("address2")]
        public string Address2 { get; set; }

        [JsonPropertyName("city")]
        public string City { get; set; }

        [JsonPropertyName("stateProvinceId")]
        public int? StateProvinceId { get; set; }

        [JsonPropertyName("stateAbbreviation")]
        public string StateAbbreviation { get; set; }

        [JsonPropertyName("zipPostalCode")]
        public string ZipPostalCode { get; set; }

        [JsonPropertyName("countryId")]
        public int? CountryId { get; set; }

        [JsonPropertyName("countryCode")]
        public string CountryCode { get; set; }

        [JsonPropertyName("text")]
        public string Text { get; set; }
    }

    #endregion
}
