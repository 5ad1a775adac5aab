// Stand-in for nopCommerce (written from the plug-in's calls): admin system warning.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Common;

/// <summary>
/// A warning shown on the admin home page.
/// </summary>
public record SystemWarningModel : BaseNopModel
{
    public SystemWarningLevel Level { get; set; }

    public string Text { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the text is HTML to be shown as is.
    /// </summary>
    public bool DontEncode { get; set; }
}
