// Stand-in for nopCommerce (written from the plug-in's calls): date/time helper (every user is on UTC).
namespace Nop.Services.Helpers;

/// <summary>
/// The user's time zone is UTC: user time equals UTC.
/// </summary>
public partial class DateTimeHelper : IDateTimeHelper
{
    public virtual Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind)
    {
        dt = DateTime.SpecifyKind(dt, sourceDateTimeKind);

        return Task.FromResult(sourceDateTimeKind == DateTimeKind.Local ? dt.ToUniversalTime() : dt);
    }

    public virtual Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Utc);

    public virtual DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone)
    {
        return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);
    }
}
