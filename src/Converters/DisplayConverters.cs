using System.Globalization;
using System.Text.RegularExpressions;

namespace LantaVia.Converters {
    /// <summary>
    /// Formats a date as "day abbreviated-month year" in local time, or "N/A" for null or any
    /// other type.
    /// </summary>
    public class UTCDateToLocalConverter : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is string text && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var parsed)) {
                value = DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
            }
            if (value is DateTime dateTime) {
                return dateTime.ToLocalTime().ToString("d MMM yyyy", CultureInfo.CurrentCulture);
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A percentage for display, e.g. 42.5 gives "42.5%".
    /// </summary>
    public class DoubleToPercentage : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is IConvertible number ? $"{number.ToDouble(culture):0.##}%" : "0%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A percentage as a progress bar's value from 0 to 1, e.g. 42.5 gives 0.425.
    /// </summary>
    public class DoubleToProgressPercentage : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is IConvertible number ? Math.Clamp(number.ToDouble(culture) / 100, 0, 1) : 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// HTML as plain text: tags dropped, entities decoded.
    /// </summary>
    public class TextValueConverters : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is not string html) {
                return string.Empty;
            }

            return System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty)).Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A duration in minutes as hours and minutes, e.g. 90 gives "1h 30m" and 45 gives "45m".
    /// </summary>
    public class DurationConverter : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is not IConvertible number) {
                return "N/A";
            }

            int minutes = number.ToInt32(culture);
            return minutes >= 60 ? $"{minutes / 60}h {minutes % 60}m" : $"{minutes}m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A size in bytes as MB, or as GB from 1024 MB up, e.g. 1572864 gives "1.50 MB".
    /// </summary>
    public class BytesToMbConverter : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is not IConvertible number) {
                return "0 MB";
            }

            double megabytes = number.ToDouble(culture) / (1024 * 1024);
            return megabytes >= 1024 ? $"{megabytes / 1024:0.00} GB" : $"{megabytes:0.00} MB";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// How often an item was opened, e.g. 3 gives "Opened 3 times".
    /// </summary>
    public class OpenCountConverter : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            int count = value is IConvertible number ? number.ToInt32(culture) : 0;
            return count == 1 ? "Opened 1 time" : $"Opened {count} times";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
