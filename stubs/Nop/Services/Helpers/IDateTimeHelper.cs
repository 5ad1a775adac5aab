// Stand-in for nopCommerce (written from the plug-in's calls): date/time helper contract.
namespace Nop.Services.Helpers;

/// <summary>
/// Converts between UTC and the user's time zone.
/// </summary>
public partial interface IDateTimeHelper
{
    Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);

    Task<TimeZoneInfo> GetCurrentTimeZoneAsync();

    DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
}
