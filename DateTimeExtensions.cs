/*
 * Gives the current Pacific time as a DateTime. PstNow uses the system time zone when it can be
 * found, and otherwise adds a fixed UTC offset worked out from the current year's daylight-saving
 * switch dates. Truncate rounds a DateTime down to a multiple of a span.
 */
using System;

public static class DateTimeExtensions
{
    public const string PstZoneId = "Pacific Standard Time";
    private const int UtcToPstWinterHoursDiff = -8;
    private const int UtcToPstSummerHoursDiff = -7;
    private const int PstLocalTimeChangeHourAm = 02;

    private static DateTime SecondSundayOfMarch
    {
        get
        {
            // Days 8 to 14 of a month contain exactly one Sunday, so stepping forward from 8 March
            // to the first Sunday gives the second Sunday.
            var result = new DateTime((DateTime.UtcNow).Year, 3, 8);
            while (result.DayOfWeek != DayOfWeek.Sunday)
            {
                result = result.AddDays(1);
            }

            return result;
        }
    }

    private static DateTime FirstSundayOfNovember
    {
        get
        {
            var result = new DateTime((DateTime.UtcNow).Year, 11, 1);
            while (result.DayOfWeek != DayOfWeek.Sunday)
            {
                result = result.AddDays(1);
            }

            return result;
        }
    }
    
    public static int UtcToPstTimeDiff
    {
        get
        {
            // The switch dates fall at midnight. Adding 2 + 8 = 10 hours gives 10:00 UTC on the
            // March Sunday, which is 02:00 at UTC-8; for November, 2 + 7 = 9 hours gives 09:00
            // UTC.
            var winterHoursChangeMoment =
                SecondSundayOfMarch.AddHours(PstLocalTimeChangeHourAm + Math.Abs(UtcToPstWinterHoursDiff));

            var summerHoursChangeMoment =
                FirstSundayOfNovember.AddHours(PstLocalTimeChangeHourAm + Math.Abs(UtcToPstSummerHoursDiff));

            // Before the March moment, or from the November moment on, the offset is -8 hours;
            // between the two it is -7.
            return (DateTime.UtcNow <= winterHoursChangeMoment) || (DateTime.UtcNow >= summerHoursChangeMoment)
                ? UtcToPstWinterHoursDiff
                : UtcToPstSummerHoursDiff;
        }
    }
    
    public static DateTime PstNow
    {
        get
        {
            try
            {
                var timeZone = TimeZoneInfo.FindSystemTimeZoneById(PstZoneId);

                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
            }
            catch (TimeZoneNotFoundException)
            {
            }
            catch (InvalidTimeZoneException)
            {
            }

            // Reached when the zone id is not known on this platform or the zone data is invalid.
            return DateTime.UtcNow.AddHours(UtcToPstTimeDiff);
        }
    }
    
    public static DateTime Truncate(this DateTime dateTime, TimeSpan timeSpan)
    {
        // Removes the remainder of ticks, so 10:47:30 truncated by 15 minutes gives 10:45:00; a
        // zero span causes a divide by zero.
        return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
    }
}
