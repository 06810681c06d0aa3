using System;

namespace Matrix.Util
{
  public class Time
  {
    /// <summary>
    /// Expects yyyyMMddTHH:mm:ss, with year at offset 0, month 4, day 6, hour 9, minute 12 and
    /// second 15. Null, empty, short or invalid input yields DateTime.MinValue.
    /// </summary>
    internal static DateTime ParseLocalDateTime(string stamp)
    {
      if (String.IsNullOrEmpty(stamp))
        return DateTime.MinValue;

      try
      {
        DateTime dateTime = new DateTime(
            Int32.Parse(stamp.Substring(0, 4)),
            Int32.Parse(stamp.Substring(4, 2)),
            Int32.Parse(stamp.Substring(6, 2)),
            Int32.Parse(stamp.Substring(9, 2)),
            Int32.Parse(stamp.Substring(12, 2)),
            Int32.Parse(stamp.Substring(15, 2)));

        // The stamp is local time, as FormatLocalDateTime writes it, so it is returned as read.
        return dateTime;
      }
      catch
      {
        return DateTime.MinValue;
      }
    }

    internal static string FormatLocalDateTime(DateTime dateTime)
    {
      return dateTime.ToString("yyyyMMdd'T'HH':'mm':'ss");
    }

    /// <summary>
    /// Static method that converts a ISO8601 date to DateTime.
    /// </summary>
    public static DateTime Iso8601Date(string date)
    {
      try
      {
        // DateTime.Parse follows the current culture. Any parse failure yields DateTime.MinValue.
        return DateTime.Parse(date);
      }
      catch
      {
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Static method that converts a DateTime to a ISO8601 date.
    /// </summary>
    public static string Iso8601Date(DateTime date)
    {
      return FormatUtcTimestamp(date.ToUniversalTime());
    }


    /// <summary>
    /// Converts a DateTime value to a ISO8601 Date.
    /// </summary>
    internal static string FormatUtcTimestamp(DateTime dateTime)
    {
      return dateTime.ToString("yyyy-MM-dd'T'HH':'mm':'ss'Z'");
    }


    /// <summary>
    /// Returns the current UTC Offset.
    /// </summary>
    public static TimeSpan UtcOffset()
    {
      TimeZone tz = TimeZone.CurrentTimeZone;
      DateTime dt = DateTime.Now;
      return tz.GetUtcOffset(dt);
    }


    /// <summary>
    /// Returns the specified UTC Offset in the format "+05:00".
    /// </summary>
    internal static string FormatUtcOffset(TimeSpan timeSpan)
    {
      // For example, -5h30m gives "-05:30". Zero uses the first section and gives "+00:00".
      return string.Format("{0:+00;-00}:{1:00}", timeSpan.Hours, Math.Abs(timeSpan.Minutes));
    }
  }
}
