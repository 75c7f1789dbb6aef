/*
 * Formats a timestamp as local "day month year hh:mm AM/PM" text for one-way bindings. The
 * timestamp can be a string or a DateTime; null or any other type gives "N/A". Both branches
 * format the same way with CurrentCulture, and the culture argument is ignored. A local time of
 * 14:05 gives "02:05 PM" in an English culture.
 */
using System;
using System.Globalization;

namespace LantaVia.Converters {
    class UTCDateToLocalConverterWithTime : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // DateTime.Parse reads the string with the current culture. It throws FormatException
            // on text it cannot read, and the exception leaves the converter.
            if (value is string dateTimeString) {
                // A string without an offset is taken as UTC and shifted to local time, as in the
                // DateTime branch below.
                DateTime localTime = DateTime.Parse(dateTimeString).ToLocalTime();
                string monthName = ToMonthName(localTime);
                string day = localTime.Day.ToString(CultureInfo.CurrentCulture);
                string year = localTime.Year.ToString(CultureInfo.CurrentCulture);
                // "hh" is the 12-hour clock with a leading zero, so 14:05 gives "02"; "tt" may be
                // empty in cultures that have no AM/PM designator.
                string hour = localTime.ToString("hh", CultureInfo.CurrentCulture);
                string minute = localTime.Minute.ToString("D2", CultureInfo.CurrentCulture);
                string amPm = localTime.ToString("tt", CultureInfo.CurrentCulture);

                // Ensure minute is always two digits
                if (minute.Length == 1) {
                    minute = "0" + minute;
                }

                return $"{day} {monthName} {year} {hour}:{minute} {amPm}";
            } else if (value is DateTime dateTime) {
                // An Unspecified Kind is treated as UTC by ToLocalTime.
                DateTime localTime = dateTime.ToLocalTime();
                string monthName = ToMonthName(localTime);
                string day = localTime.Day.ToString(CultureInfo.CurrentCulture);
                string year = localTime.Year.ToString(CultureInfo.CurrentCulture);
                string hour = localTime.ToString("hh", CultureInfo.CurrentCulture);
                // "D2" pads single digits, so 7 minutes becomes "07".
                string minute = localTime.Minute.ToString("D2", CultureInfo.CurrentCulture);
                string amPm = localTime.ToString("tt", CultureInfo.CurrentCulture);

                // Ensure minute is always two digits
                if (minute.Length == 1) {
                    minute = "0" + minute;
                }

                return $"{day} {monthName} {year} {hour}:{minute} {amPm}";
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Uses CurrentCulture, not the culture that Convert receives.
        /// </summary>
        public string ToMonthName(DateTime dateTime) {
            return CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(dateTime.Month);
        }
    }
}
