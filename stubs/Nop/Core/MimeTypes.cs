// Stand-in for nopCommerce (written from the plug-in's calls): MIME type names.
namespace Nop.Core;

/// <summary>
/// MIME types.
/// </summary>
public static partial class MimeTypes
{
    public const string ApplicationPdf = "application/pdf";

    public const string TextPlain = "text/plain";
}
