// Stand-in for nopCommerce (written from the plug-in's calls): HTML formatter contract.
namespace Nop.Services.Html;

/// <summary>
/// Turns stored HTML fragments into plain text.
/// </summary>
public partial interface IHtmlFormatter
{
    string ConvertHtmlToPlainText(string text, bool decode = false, bool replaceAnchorTags = false);
}
