// Stand-in for nopCommerce (written from the plug-in's calls): PDF settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Common;

/// <summary>
/// PDF settings.
/// </summary>
public partial class PdfSettings : ISettings
{
    public bool LetterPageSizeEnabled { get; set; }
    public string LtrFontName { get; set; }
    public string RtlFontName { get; set; }
    public float BaseFontSize { get; set; } = 10;
    public int ImageTargetSize { get; set; } = 200;
}
