// Stand-in for nopCommerce (written from the plug-in's calls): order custom values and their XML form.
using System.Xml;
using System.Xml.Linq;

namespace Nop.Core.Domain.Orders;

/// <summary>
/// Where a custom value is shown.
/// </summary>
public enum CustomValueDisplayLocation
{
    Payment,
    ShippingAddress,
    ShippingMethod
}

/// <summary>
/// One custom value of an order.
/// </summary>
public partial class CustomValue
{
    public string Name { get; set; }
    public string Value { get; set; }
    public bool DisplayToCustomer { get; set; }
    public CustomValueDisplayLocation DisplayLocation { get; set; }
}

/// <summary>
/// The custom values of an order, stored as XML in Order.CustomValuesXml:
/// &lt;CustomValues&gt;&lt;CustomValue&gt;&lt;Name/&gt;&lt;Value/&gt;&lt;DisplayToCustomer/&gt;&lt;DisplayLocation/&gt;&lt;/CustomValue&gt;…
/// </summary>
public partial class CustomValues : List<CustomValue>
{
    /// <summary>
    /// Adds the values read from the XML (only those shown to the customer when displayToCustomerOnly).
    /// </summary>
    public void FillByXml(string customValuesXml, bool displayToCustomerOnly = false)
    {
        if (string.IsNullOrWhiteSpace(customValuesXml))
            return;

        foreach (var element in XElement.Parse(customValuesXml).Elements(nameof(CustomValue)))
        {
            var value = new CustomValue
            {
                Name = (string)element.Element(nameof(CustomValue.Name)),
                Value = (string)element.Element(nameof(CustomValue.Value)),
                DisplayToCustomer = (bool?)element.Element(nameof(CustomValue.DisplayToCustomer)) ?? false,
                DisplayLocation = Enum.TryParse<CustomValueDisplayLocation>((string)element.Element(nameof(CustomValue.DisplayLocation)), out var location)
                    ? location
                    : CustomValueDisplayLocation.Payment
            };

            if (!displayToCustomerOnly || value.DisplayToCustomer)
                Add(value);
        }
    }

    /// <summary>
    /// Gets the XML form of the values (null when there are none).
    /// </summary>
    public string SerializeToXml()
    {
        if (Count == 0)
            return null;

        return new XElement(nameof(CustomValues), this.Select(value => new XElement(nameof(CustomValue),
            new XElement(nameof(CustomValue.Name), value.Name),
            new XElement(nameof(CustomValue.Value), value.Value),
            new XElement(nameof(CustomValue.DisplayToCustomer), XmlConvert.ToString(value.DisplayToCustomer)),
            new XElement(nameof(CustomValue.DisplayLocation), value.DisplayLocation)))).ToString(SaveOptions.DisableFormatting);
    }
}
