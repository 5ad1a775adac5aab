// Stand-in for the address-validation plug-in MelveVo.AddressValidation (another plug-in, not served): its descriptor and its EnableProcessor setting.
using Nop.Services.Plugins;

namespace HostApp.Outside;

/// <summary>
/// What the host knows of the address-validation plug-in: its descriptor, its setting and the HttpContext item keys its validator uses
/// </summary>
public static class AddressValidationPlugin
{
    /// <summary>
    /// Gets the plug-in's system name
    /// </summary>
    public const string SystemName = "MelveVo.AddressValidation";

    /// <summary>
    /// Gets the key of the plug-in's setting that turns its processor on
    /// </summary>
    public const string EnableProcessorSettingKey = "MelveVo.AddressValidation.EnableProcessor";

    /// <summary>
    /// Gets the HttpContext item that asks the validator for a check ("true")
    /// </summary>
    public const string RequestItemKey = "MelveVo.AddressValidation.Requests";

    /// <summary>
    /// Gets the HttpContext item the validator writes its AddressCheck JSON to
    /// </summary>
    public const string ResponseItemKey = "MelveVo.AddressValidation.Responses";

    /// <summary>
    /// Creates the plug-in's descriptor (installed)
    /// </summary>
    public static PluginDescriptor CreateDescriptor() => new()
    {
        SystemName = SystemName,
        FriendlyName = "Address validation",
        Group = "Misc",
        Version = "1.00",
        Installed = true
    };
}
