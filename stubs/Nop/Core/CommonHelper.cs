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
        return To(value, typeof(T)) is T result ? result : default;
    }

    private static object To(object value, Type destinationType)
    {
        if (value == null)
            return null;

        var sourceType = value.GetType();
        if (destinationType.IsAssignableFrom(sourceType))
            return value;

        var destinationConverter = TypeDescriptor.GetConverter(destinationType);
        if (destinationConverter.CanConvertFrom(sourceType))
            return destinationConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);

        var sourceConverter = TypeDescriptor.GetConverter(sourceType);
        if (sourceConverter.CanConvertTo(destinationType))
            return sourceConverter.ConvertTo(null, CultureInfo.InvariantCulture, value, destinationType);

        if (destinationType.IsEnum && value is int)
            return Enum.ToObject(destinationType, value);

        return Convert.ChangeType(value, Nullable.GetUnderlyingType(destinationType) ?? destinationType, CultureInfo.InvariantCulture);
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
