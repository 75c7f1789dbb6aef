using System.Globalization;

namespace LantaVia.Converters {
    /// <summary>
    /// Formats "prefix day-month-year" with the month abbreviated in the binding's culture, e.g.
    /// "Requested 5-Mar-2024".
    /// </summary>
    public class DateOfRequestMultiConverter : Microsoft.Maui.Controls.IMultiValueConverter {
        // Converter to display "Prefix Day-Month-Year" using values from a MultiBinding.
        // Expected values: values[0] as the string prefix, values[1] as a DateTime object.
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // Ensure the correct number of values are provided by the MultiBinding.
            if (values == null || values.Length < 2) {
                Console.WriteLine("DateOfRequestMultiConverter: Not enough values provided. Expected prefix and DateTime.");
                return "Invalid Data";
            }

            // The first value should be the prefix string.
            string prefix = values[0]?.ToString() ?? string.Empty;

            // The second value should be the DateTime object.
            if (values[1] is DateTime dateTime) {
                // A DateTime with Unspecified Kind is assumed to be UTC and shifted to local time.
                DateTime localTime = dateTime.ToLocalTime(); // Convert to local time
                string day = localTime.Day.ToString(culture);
                string monthName = ToMonthName(localTime, culture); // Use provided culture for month name
                int year = localTime.Year;

                // Combine the prefix with the formatted date.
                return $"{prefix} {day}-{monthName}-{year}";
            } else if (values[1] == null) {
                // A null date keeps the prefix so the label still reads, e.g. "Requested N/A".
                return prefix + " N/A";
            } else {
                // Handle cases where the second value is not a DateTime.
                Console.WriteLine($"DateOfRequestMultiConverter: Second value is not a DateTime. Type: {values[1]?.GetType().Name}");
                return prefix + " Invalid Date";
            }
        }

        // Converter not needed for one-way binding.
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotImplementedException("ConvertBack not implemented for DateOfRequestMultiConverter.");
        }

        public string ToMonthName(DateTime dateTime, CultureInfo culture) {
            // Use culture provided by the converter, not CurrentCulture
            return culture.DateTimeFormat.GetAbbreviatedMonthName(dateTime.Month);
        }
    }
}
