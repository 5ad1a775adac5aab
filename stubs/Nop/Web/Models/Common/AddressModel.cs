// Stand-in for nopCommerce (written from the plug-in's calls): public address model (validated by IValidator<AddressModel>).
using Nop.Web.Framework.Models;

namespace Nop.Web.Models.Common;

/// <summary>
/// Address form model.
/// </summary>
public record AddressModel : BaseNopEntityModel
{
    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string Email { get; set; }

    public string Company { get; set; }

    public int? CountryId { get; set; }

    public int? StateProvinceId { get; set; }

    public string County { get; set; }

    public string City { get; set; }

    public string Address1 { get; set; }

    public string Address2 { get; set; }

    public string ZipPostalCode { get; set; }

    public string PhoneNumber { get; set; }

    public string FaxNumber { get; set; }
}
