/*
 * Returns true when a CourseFolderItem's Item_type names the same video state as the string
 * parameter, so each template can show one of three video states.
 */
using LantaVia.ApiService.NetworkModels;
using LantaVia.Views.CorePages.CourseDetails;

namespace LantaVia.Converters {
    public class ViewTemplateConverters : Microsoft.Maui.Controls.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is CourseFolderItem item && parameter is string) {
                var item_type = item.Item_type;
                // Enum.Parse is case-sensitive and throws if Item_type is null or not a FileTypes
                // name; it runs three times on the same string.
                var isVideoDownloading = (FileTypes.VIDEO_DOWNLOADING.Equals(Enum.Parse<FileTypes>(item_type)));
                var isVideo = (FileTypes.VIDEO.Equals(Enum.Parse<FileTypes>(item_type)));
                var isVideoDownloaded = (FileTypes.VIDEO_DOWNLOADED.Equals(Enum.Parse<FileTypes>(item_type)));

                // Only the three video names are checked, so any other parameter gives false even
                // when it matches Item_type.
                if (parameter.Equals("VIDEO_DOWNLOADING") && isVideoDownloading) {
                    return true;
                } else if (parameter.Equals("VIDEO") && isVideo) {
                    return true;
                } else if (parameter.Equals("VIDEO_DOWNLOADED") && isVideoDownloaded) {
                    return true;
                }

                return false;
            }

            // Reached when the value is not a CourseFolderItem or the parameter is not a string.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
