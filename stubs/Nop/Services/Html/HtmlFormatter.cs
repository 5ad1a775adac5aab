// Stand-in for nopCommerce (written from the plug-in's calls): HTML formatter.
using System.Net;
using System.Text.RegularExpressions;

namespace Nop.Services.Html;

/// <summary>
/// Line breaks become "\n", anchors become their text (and address) when asked, other tags go.
/// </summary>
public partial class HtmlFormatter : IHtmlFormatter
{
    public virtual string ConvertHtmlToPlainText(string text, bool decode = false, bool replaceAnchorTags = false)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase);
        if (replaceAnchorTags)
            text = Regex.Replace(text, @"<a\b[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", "$2 ($1)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        text = Regex.Replace(text, "<[^>]+>", string.Empty);

        return decode ? WebUtility.HtmlDecode(text) : text;
    }
}
