/*
 * Display converter: a Unix-seconds expiry becomes a local yyyy-MM-dd date string, while null or 0
 * becomes "--"; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CommonRegister.Converters
{
    /// <summary>
    /// Formats an expire_time (Unix seconds, 0 = never expires) as a local date, or "--".
    /// </summary>
    public class ExpiredTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ulong seconds = System.Convert.ToUInt64(value ?? 0UL);
            if (seconds == 0)
            {
                return "--";
            }
            // Example: 86400 is 1970-01-02 00:00 UTC, which is shifted into the local time zone
            // before the date is formatted.
            return DateTimeOffset.FromUnixTimeSeconds((long)seconds).LocalDateTime.ToString("yyyy-MM-dd");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
