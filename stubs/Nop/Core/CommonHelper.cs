// Stand-in for nopCommerce (written from the plug-in's calls): common helper.
using System.ComponentModel;
using System.Globalization;

namespace Nop.Core;

/// <summary>
/// Conversion and string helpers.
/// </summary>
public static partial class CommonHelper
{
    /// <summary>
    /// Converts a value to the type (invariant culture, through the type converters).
    /// </summary>
    public static T To<T>(object value)
    {
        if (value is T same)
            return same;
        if (value == null)
            return default;

        var destinationConverter = TypeDescriptor.GetConverter(typeof(T));

        return (T)(destinationConverter.CanConvertFrom(value.GetType())
            ? destinationConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value)
            : TypeDescriptor.GetConverter(value).ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(T)));
    }

    /// <summary>
    /// Cuts the string to the maximum length, ending it with the postfix when cut.
    /// </summary>
    public static string EnsureMaximumLength(string str, int maxLength, string postfix = null)
    {
        if (string.IsNullOrEmpty(str) || str.Length <= maxLength)
            return str;

        var pLen = postfix?.Length ?? 0;
        var result = str[..Math.Max(0, maxLength - pLen)];

        return string.IsNullOrEmpty(postfix) ? result : result + postfix;
    }
}
