// Stand-in for nopCommerce (written from the plug-in's calls): display name taken from a locale resource.
using System.ComponentModel;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.ModelBinding;

/// <summary>
/// Display name of a model property given as a locale resource key; resolved at render time
/// through ILocalizationService (the key itself when no service can be had, e.g. before the host has started).
/// </summary>
public sealed class NopResourceDisplayNameAttribute : DisplayNameAttribute
{
    /// <param name="resourceKey">Locale resource key</param>
    public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
    {
    }

    public override string DisplayName
    {
        get
        {
            try
            {
                var localizationService = EngineContext.Current?.Resolve<ILocalizationService>();
                return localizationService?.GetResourceAsync(DisplayNameValue).GetAwaiter().GetResult() ?? DisplayNameValue;
            }
            catch (InvalidOperationException)
            {
                // the service cannot be had: show the key
                return DisplayNameValue;
            }
        }
    }
}
