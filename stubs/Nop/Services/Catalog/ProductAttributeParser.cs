// Stand-in for nopCommerce (written from the plug-in's calls): product attribute parser.
using System.Xml.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Attributes XML: &lt;Attributes&gt;&lt;ProductAttribute ID="mapping id"&gt;&lt;ProductAttributeValue&gt;&lt;Value&gt;value id or text&lt;/Value&gt;…
/// No attributes give no combination and no values.
/// </summary>
public partial class ProductAttributeParser : IProductAttributeParser
{
    #region Fields

    private readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    private readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;

    #endregion

    #region Ctor

    public ProductAttributeParser(IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductAttributeValue> productAttributeValueRepository)
    {
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _productAttributeValueRepository = productAttributeValueRepository;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// The "mapping id:value" pairs of an attributes XML, sorted
    /// </summary>
    private static List<string> ParsePairs(string attributesXml)
    {
        if (string.IsNullOrWhiteSpace(attributesXml))
            return new List<string>();

        // Malformed XML throws here; nopCommerce's parser catches such errors and returns no
        // values.
        return XDocument.Parse(attributesXml).Descendants("ProductAttribute")
            .SelectMany(attribute => attribute.Descendants("Value").Select(value => $"{(string)attribute.Attribute("ID")}:{value.Value.Trim()}"))
            .Order()
            .ToList();
    }

    #endregion

    #region Methods

    public virtual async Task<ProductAttributeCombination> FindProductAttributeCombinationAsync(Product product, string attributesXml)
    {
        ArgumentNullException.ThrowIfNull(product);

        var pairs = ParsePairs(attributesXml);
        if (!pairs.Any())
            return null;

        var combinations = await _productAttributeCombinationRepository.Table.Where(combination => combination.ProductId == product.Id).ToListAsync();

        // Requires exactly the same pairs; by default nopCommerce ignores attributes that are not
        // part of combinations when it matches.
        return combinations.FirstOrDefault(combination => ParsePairs(combination.AttributesXml).SequenceEqual(pairs));
    }

    public virtual async Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml)
    {
        var ids = ParsePairs(attributesXml)
            .Select(pair => int.TryParse(pair[(pair.IndexOf(':') + 1)..], out var id) ? id : 0)
            .Where(id => id > 0)
            .ToArray();
        if (ids.Length == 0)
            return new List<ProductAttributeValue>();

        return await _productAttributeValueRepository.Table.Where(value => ids.Contains(value.Id)).ToListAsync();
    }

    #endregion
}
