// Stand-in for nopCommerce (written from the plug-in's calls): common defaults.
namespace Nop.Services.Common;

/// <summary>
/// Default PDF fonts: iText's built-in Helvetica (a font file of that name in the application's
/// "fonts" folder is used instead when present).
/// </summary>
public static partial class NopCommonDefaults
{
    public static string PdfLtrFontName => "Helvetica";

    public static string PdfRtlFontName => "Helvetica";
}
