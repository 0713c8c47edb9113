/*
 * Stand-in for the CMS framework: the range of dates the storage keeps.
 */
namespace EPiServer.Data;

public static class DateTimeConverter
{
    public static DateTime MinValue { get; } = new(1753, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static DateTime MaxValue { get; } = new(9999, 12, 31, 23, 59, 59, DateTimeKind.Utc);
}
