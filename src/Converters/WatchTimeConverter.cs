/*
 * Builds "watched out of allowed" text from a seconds count and a Data object's
 * Max_watch_duration_in_minutes, for one-way multi-bindings.
 */
using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Converters {
    class WatchTimeConverter : Microsoft.Maui.Controls.IMultiValueConverter {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Needs at least two values; the casts throw if value[0] is not a boxed int or
            // value[1] is not Data.
            if (value != null && value.Length != 0 && value[0] != null && value[1] != null) {
                int totalSeconds = (int)value[0];
                Data data = (Data)value[1];

                // The first value is in seconds, e.g. 3725 gives 1h:2m:5s.
                int hours = totalSeconds / 3600;
                int minutes = (totalSeconds - (hours * 3600)) / 60;
                int seconds = totalSeconds % 60;

                // For example, 150 minutes gives 2h and 30m, and 45 minutes gives 0h and 45m.
                int maxWatchTimeHours = data.Max_watch_duration_in_minutes / 60;
                int maxWatchTimeMinutes = data.Max_watch_duration_in_minutes % 60;

                string returnString = "";

                // Under one minute shows "0m" and drops the seconds, so 45 seconds gives "0m".
                if (hours == 0 && minutes == 0) {
                    returnString = "0m";
                } else if (hours == 0 && minutes != 0) {
                    returnString = $"{minutes}m:{seconds}s";
                } else if (hours != 0) {
                    returnString = $"{hours}h:{minutes}m:{seconds}s";
                }

                if (maxWatchTimeHours > 0) {
                    returnString += $" out of {maxWatchTimeHours}h:{maxWatchTimeMinutes}m";
                } else if (maxWatchTimeMinutes > 0) {
                    returnString += $" out of {maxWatchTimeMinutes}m";
                }

                return returnString;
            }

            return "N/A";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
