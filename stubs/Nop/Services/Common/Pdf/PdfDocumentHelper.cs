// Stand-in for nopCommerce (written from the plug-in's calls): PDF document helpers.
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfRpt.Core.Contracts;

namespace Nop.Services.Common.Pdf;

/// <summary>
/// Fonts and tables for PDF documents.
/// </summary>
public static partial class PdfDocumentHelper
{
    /// <summary>
    /// The font file of that name in the application's "fonts" folder, else iText's Helvetica
    /// </summary>
    public static Font GetFont(string fontName, float size)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "fonts", fontName ?? string.Empty);
        var baseFont = File.Exists(path)
            ? BaseFont.CreateFont(path, BaseFont.IDENTITY_H, BaseFont.EMBEDDED)
            : BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);

        return new Font(baseFont, size);
    }

    /// <summary>
    /// A borderless full-width table
    /// </summary>
    public static PdfGrid BuildPdfGrid(int numColumns, int runDirection)
    {
        var grid = new PdfGrid(numColumns) { RunDirection = runDirection, WidthPercentage = 100 };
        grid.DefaultCell.Border = Rectangle.NO_BORDER;

        return grid;
    }
}
