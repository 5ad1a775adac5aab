// Stand-in for nopCommerce (written from the plug-in's calls): address settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Common;

/// <summary>
/// Address settings.
/// </summary>
public partial class AddressSettings : ISettings
{
    public bool PhoneEnabled { get; set; } = true;
}
