/*
 * Parses date strings into local DateTime values. It also formats DateTime and TimeSpan values as
 * Japanese remaining-time labels, HTTP date headers and ISO-style stamps. Every member is static
 * and keeps no state; the unit constants drive RemainTime's day, hour and minute split.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// 時間フォーマットを作る
/// </summary>
public class TimeFormatter
{
    /// <summary>
    /// １日の秒数
    /// </summary>
    const int SecondsOfDay = 60 * 60 * 24;
    /// <summary>
    /// １時間の秒数
    /// </summary>
    const int SecondsOfHour = 60 * 60;
    /// <summary>
    /// １分の秒数
    /// </summary>
    const int SecondsOfMinute = 60;

    /// <summary>
    /// TryParseExact tries these forms. The first has no zone and is read as UTC because of
    /// AssumeUniversal. Seven f digits is the longest fraction listed, which is why TryParse first
    /// cuts longer fractions down.
    /// </summary>
    private static readonly string[] _RFC3339_TimeFormat = new[]
    {
        "yyyy-MM-dd HH:mm:ss",
        "yyyy-MM-ddTHH:mm:ssZ",
        "yyyy-MM-ddTHH:mm:ss.ffZ",
        "yyyy-MM-ddTHH:mm:ss.fffffffZ",
        "yyyy-MM-ddTHH:mm:sszzz",
        "yyyy-MM-ddTHH:mm:ss.fffzzz",
        "yyyy-MM-ddTHH:mm:ss.fffffffzzz"
    };

    /// <summary>
    /// Captures the date-time, a fraction of seven or more digits, and a Z or +hh:mm zone. The
    /// character before the fraction can be any character, and negative offsets don't match.
    /// </summary>
    private static readonly string _RFC3339_TimeFormatRegEx = @"(\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}).(\d{7,})(Z|\+\d{2}:\d{2})";

    public static DateTime Parse(string datestr)
    {
        DateTime dt;
        // On failure TryParse has already logged and set DateTime.Now, so Parse returns the
        // current time rather than throwing.
        TryParse(datestr, out dt);
        return dt;
    }

    public static bool TryParse(string datestr, out DateTime datetime)
    {
        // A null datestr makes Regex.Match throw ArgumentNullException. On a match, a nine-digit
        // fraction such as .123456789 is cut to .1234567, which the fffffffZ format can read.
        Match rfcMatch = Regex.Match(datestr, _RFC3339_TimeFormatRegEx);
        if (rfcMatch != null && rfcMatch.Success)
        {
            datestr = rfcMatch.Groups[1].Value + "." +
                      rfcMatch.Groups[2].Value.Substring(0, 7) +
                      rfcMatch.Groups[3].Value;
        }

        DateTimeOffset offset;
        if (DateTimeOffset.TryParseExact(datestr, _RFC3339_TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out offset))
        {
            // The value is local clock time, but its Kind is Unspecified because it comes from
            // DateTimeOffset.DateTime.
            datetime = offset.ToLocalTime().DateTime;
            return true;
        }

        if (DateTimeOffset.TryParse(datestr, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out offset))
        {
            datetime = offset.ToLocalTime().DateTime;
            return true;
        }

        // This last fallback uses the current culture and no UTC assumption, so its result is not
        // shifted the way the two above are.
        if (DateTime.TryParse(datestr, out datetime))
        {
            return true;
        }

        UnityEngine.Debug.LogError("TimeFormatter.TryParse FAILED => " + datestr);
        datetime = DateTime.Now;
        return false;
    }

    /// <summary>
    /// (yyyy/mm/dd)という書式で返す.
    /// </summary>
    public static string DateString(DateTime time)
    {
        return time.ToString("yyyy/MM/dd");
    }

    public static string RemainTimeShort(TimeSpan timespan)
    {
        // Only the largest non-zero unit is shown: 1 day 5 hours gives "1日", and 59 seconds gives
        // "59秒". Zero or negative spans fall through to the seconds line.
        if (timespan.Days > 0)
        {
            int days = timespan.Days;
            return days.ToString() + "日";
        }
        if (timespan.Hours > 0)
        {
            int hour = timespan.Hours;
            return hour.ToString() + "時間";
        }
        if (timespan.Minutes > 0)
        {
            int seconde = timespan.Minutes;
            return seconde.ToString() + "分";
        }

        return timespan.Seconds.ToString() + "秒";
    }

    public static string RemainTimeSecond(TimeSpan timespan)
    {
        // N1 gives one decimal place with the current culture's separators, so 1234.56 seconds
        // shows as about "1,234.6秒".
        return timespan.TotalSeconds.ToString("N1") + "秒";
    }

    static public string RemainTime(TimeSpan timespan, bool needSecond = false)
    {
        // The int cast drops fractional seconds.
        return RemainTime((int)timespan.TotalSeconds, needSecond);
    }

    static public string RemainHourShort(TimeSpan timespan)
    {
        if (timespan.Days > 0)
        {
            int days = timespan.Days;
            return days.ToString() + "日";
        }
        if (timespan.Hours > 0)
        {
            int hour = timespan.Hours;
            return hour.ToString() + "時間";
        }

        // Anything under one hour, including zero, is shown as one hour.
        return "1時間";
    }

    static public string RemainTime(int second, bool needSecond)
    {
        string result = string.Empty;

        // 日
        if (second >= SecondsOfDay)
        {
            // A span of a day or more returns whole days only and ignores needSecond, so 90000
            // gives "1日".
            int day = second / SecondsOfDay;
            second -= day * SecondsOfDay;
            result += day.ToString() + "日";

            return result;
        }

        bool isHour = false;
        // 時
        if (second >= SecondsOfHour)
        {
            int hour = second / SecondsOfHour;
            second -= hour * SecondsOfHour;
            result += hour.ToString() + "時間";
            isHour = true;
        }

        // 分
        if (second >= SecondsOfMinute)
        {
            int minute = second / SecondsOfMinute;
            second -= minute * SecondsOfMinute;
            // Only this branch pads minutes to two digits; an exact hour gets "0分" from the else
            // branch. For example, 3725 with needSecond gives "1時間", then "02分", then "5秒", making
            // "1時間02分5秒". 3600 without seconds gives "1時間0分".
            result += minute.ToString("D2") + "分";
        }
        else if (isHour)
        {
            result += "0分";
        }

        // 秒
        if (needSecond)
        {
            if (second > 0)
            {
                result += second.ToString();
                result += "秒";
            }
            else
            {
                result += "0秒";
            }
        }
        else if (string.IsNullOrEmpty(result))
        {
            // Without seconds, anything under a minute, such as 45, has no text yet and becomes
            // "0分".
            result = "0分";
        }

        return result;
    }

    /// <summary>
    /// "mm:ss"でリターンする.
    /// </summary>
    public static string DigitalMinute(TimeSpan timespan)
    {
        // Minutes are total minutes and do not wrap at 60, so 75 minutes 30 seconds gives "75:30".
        return string.Format("{0:00}:{1:00}", (int)Math.Floor(timespan.TotalMinutes), timespan.Seconds);
    }

    public static string IfModifiedSince(DateTime time)
    {
        // Builds an HTTP date in UTC with fixed English day and month names, so the header does
        // not depend on culture. The form is "Ddd, dd Mmm yyyy HH:mm:ss GMT".
        DateTime universal = time.ToUniversalTime();

        string begin = string.Empty;
        switch (universal.DayOfWeek)
        {
            case DayOfWeek.Sunday:
                begin = "Sun, ";
                break;
            case DayOfWeek.Monday:
                begin = "Mon, ";
                break;
            case DayOfWeek.Tuesday:
                begin = "Tue, ";
                break;
            case DayOfWeek.Wednesday:
                begin = "Wed, ";
                break;
            case DayOfWeek.Thursday:
                begin = "Thu, ";
                break;
            case DayOfWeek.Friday:
                begin = "Fri, ";
                break;
            case DayOfWeek.Saturday:
                begin += "Sat, ";
                break;
        }

        begin += universal.Day.ToString("00");
        begin += " ";

        switch (universal.Month)
        {
            case 1:
                begin += "Jan ";
                break;
            case 2:
                begin += "Feb ";
                break;
            case 3:
                begin += "Mar ";
                break;
            case 4:
                begin += "Apr ";
                break;
            case 5:
                begin += "May ";
                break;
            case 6:
                begin += "Jun ";
                break;
            case 7:
                begin += "Jul ";
                break;
            case 8:
                begin += "Aug ";
                break;
            case 9:
                begin += "Sep ";
                break;
            case 10:
                begin += "Oct ";
                break;
            case 11:
                begin += "Nov ";
                break;
            case 12:
                begin += "Dec ";
                break;
        }

        begin += universal.Year.ToString("0000");
        begin += " ";
        begin += universal.Hour.ToString("00");
        begin += ":";
        begin += universal.Minute.ToString("00");
        begin += ":";
        begin += universal.Second.ToString("00");
        begin += " GMT";

        return begin;
    }

    public static string QueryDateTime(DateTime time)
    {
        // Z is a literal here; the value is converted to UTC first so the suffix holds.
        // ToUniversalTime treats an Unspecified kind as local.
        return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
    }

    // 2018-11-03T00:49:03+09:00
    public static string LocalTimeString(DateTime time)
    {
        // SpecifyKind relabels the value without shifting the clock time, so zzz prints this
        // machine's offset for that wall time.
        time = DateTime.SpecifyKind(time, DateTimeKind.Local);
        return time.ToString("yyyy-MM-ddTHH:mm:sszzz");
    }
}
