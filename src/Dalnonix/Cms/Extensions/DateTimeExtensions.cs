/*
 * Converts stored date and time values to public time stamps. Stored values are UTC, so a value of
 * kind Utc or Unspecified is taken as UTC (a Local value is converted) and gets offset +00:00.
 */
namespace Dalnonix.Cms.Extensions;

public static class DateTimeExtensions
{
    public static DateTimeOffset ToTimeStamp(this DateTime value)
        => new(value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc), TimeSpan.Zero);

    public static DateTimeOffset? ToTimeStamp(this DateTime? value)
        => value?.ToTimeStamp();

    public static DateTimeOffset? ToDateTimeOffset(this DateTime? value)
        => value?.ToTimeStamp();
}
