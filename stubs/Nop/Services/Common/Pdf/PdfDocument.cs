// Stand-in for nopCommerce (written from the plug-in's calls): base of PdfRpt documents.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core.Domain.Localization;
using PdfRpt;
using PdfRpt.Core.Contracts;
using PdfRpt.FluentInterface;

namespace Nop.Services.Common.Pdf;

/// <summary>
/// A PdfRpt report whose page size, run direction and font come from the settable properties;
/// labels are the [DisplayName] resource keys of the properties, localized with GetResourceAsync.
/// Set the properties before the derived Generate touches <see cref="Document"/>.
/// </summary>
/// <typeparam name="TItem">Row type of the main table</typeparam>
public abstract partial class PdfDocument<TItem>
{
    #region Fields

    private PdfReport _document;

    #endregion

    #region Properties

    public PdfPageSize PageSize { get; set; } = PdfPageSize.A4;

    public Language Language { get; set; }

    public Font Font { get; set; }

    public int ImageTargetSize { get; set; }

    public List<TItem> Products { get; set; } = new();

    public Func<string, int, Task<string>> GetResourceAsync { get; set; }

    protected int DocumentRunDirection => Language?.Rtl == true ? PdfWriter.RUN_DIRECTION_RTL : PdfWriter.RUN_DIRECTION_LTR;

    protected PdfReport Document => _document ??= CreateDocument();

    #endregion

    #region Utilities

    private PdfReport CreateDocument()
    {
        var report = new PdfReport();
        report.DocumentPreferences(preferences =>
        {
            preferences.RunDirection(Language?.Rtl == true ? PdfRunDirection.RightToLeft : PdfRunDirection.LeftToRight);
            preferences.Orientation(PageOrientation.Portrait);
            preferences.PageSize(PageSize);
        });
        report.PdfRptDataBuilder.PdfFont = new GenericFontProvider(Font, Font);
        report.MainTableTemplate(template => template.BasicTemplate(BasicTemplate.SimpleTemplate));

        return report;
    }

    /// <summary>
    /// Localized [DisplayName] of the property a selector names (the property name when it has none)
    /// </summary>
    protected string GetLabel<TModel>(Expression<Func<TModel, object>> selector)
    {
        var body = selector.Body is UnaryExpression unary ? unary.Operand : selector.Body;
        var member = (body as MemberExpression)?.Member;
        var key = member?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? member?.Name ?? string.Empty;

        return GetResourceAsync(key, Language?.Id ?? 0).GetAwaiter().GetResult();
    }

    protected PdfPCell BuildPdfPCell<TModel>(Expression<Func<TModel, object>> selector, string text, int horizontalAlignment)
    {
        return new PdfPCell(new Phrase($"{GetLabel(selector)} {text}", new Font(Font.BaseFont, Font.Size + 4, Font.BOLD)))
        {
            Border = Rectangle.NO_BORDER,
            HorizontalAlignment = horizontalAlignment,
            RunDirection = DocumentRunDirection
        };
    }

    /// <summary>
    /// The labelled address block: company, name, phone, address line, shipping method, custom values
    /// </summary>
    protected PdfPTable BuildAddressTable<TModel>(Expression<Func<TModel, object>> selector, AddressItem address)
    {
        var table = PdfDocumentHelper.BuildPdfGrid(1, DocumentRunDirection);
        table.SpacingAfter = 12;
        table.AddCell(new Phrase(GetLabel(selector), new Font(Font.BaseFont, Font.Size + 2, Font.BOLD)));

        var lines = new List<string> { address?.Company, address?.Name, address?.Phone, address?.AddressLine };
        if (!string.IsNullOrEmpty(address?.ShippingMethod))
            lines.Add($"{GetLabel<AddressItem>(item => item.ShippingMethod)}: {address.ShippingMethod}");
        lines.AddRange(address?.CustomValues.Select(value => $"{value.Name}: {value.Value}") ?? []);

        foreach (var line in lines.Where(line => !string.IsNullOrWhiteSpace(line)))
            table.AddCell(new Phrase(line, Font));

        return table;
    }

    /// <summary>
    /// A column of the main table; with printAttributes the row's ProductAttributes follow the value, one per line
    /// </summary>
    protected void ConfigureProductColumn(ColumnAttributesBuilder column, Expression<Func<TItem, object>> selector, float width, bool printAttributes)
    {
        column.PropertyName(selector);
        column.IsVisible(true);
        column.HeaderCell(GetLabel(selector), horizontalAlignment: HorizontalAlignment.Center);
        column.Width(width);
        column.CellsHorizontalAlignment(printAttributes ? HorizontalAlignment.Left : HorizontalAlignment.Center);

        if (!printAttributes)
            return;

        var propertyName = ((selector.Body as UnaryExpression)?.Operand as MemberExpression ?? selector.Body as MemberExpression)?.Member.Name;
        column.CalculatedField(row =>
        {
            var value = row.FirstOrDefault(cell => cell.PropertyName == propertyName)?.PropertyValue?.ToString();
            var attributes = row.FirstOrDefault(cell => cell.PropertyName == nameof(ProductItem.ProductAttributes))?.PropertyValue as IEnumerable<string>;

            return string.Join(Environment.NewLine, new[] { value }.Concat(attributes ?? []));
        });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Write the document to a stream
    /// </summary>
    public abstract void Generate(Stream pdfStreamOutput);

    #endregion
}
