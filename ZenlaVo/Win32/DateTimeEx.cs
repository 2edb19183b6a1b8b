/*
 * Time zone of the machine in the form of the Win32 GetTimeZoneInformation call: Bias is the
 * number of minutes to add to local time to get UTC.
 */
using System;

namespace ZenlaVo.Win32
{
    public class DateTimeEx
    {
        public static void GetTimeZoneInformation(ref TimeZoneInformation tzi)
        {
            tzi.Bias = -(int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
            tzi.StandardName = TimeZoneInfo.Local.StandardName;
        }
    }
}
