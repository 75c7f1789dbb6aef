/*
 * Collects app-wide route, component, client and URL fragment strings. These are static fields,
 * not const, so any code can reassign them at runtime. MCQ_TEST_SUB_URL has no slashes, unlike the
 * two mains sub URLs.
 */
namespace LantaVia.Constants {
    public class AppConstants {
        public AppConstants() { }
        public static string COURSE_ROUTE = "//Course";
        public static string PLAYER_NAME = "UnderstandLorverixPlayer";
        public static string VIEWER_NAME = "UnderstandPdfViewer";
        public static string CLIENT_NAME = "Civic Prep Academy";
        public static Boolean HAVE_COURSES_IN_NAME = false;
        public static string LIVE_CLASS_NAME = "LiveClasses";
        public static string INEGRATION_TYPE_ON_LORVERIX = "ON_LORVERIX";
        public static string INEGRATION_TYPE_CLIENT_WRAPPER = "CLIENT_WRAPPER";
        public static string MAINS_TEST_SUB_URL = "/mains-test-series/";
        public static string MAINS_TEST_PRACTICE_SUB_URL = "/mains-practice/";
        public static string MCQ_TEST_SUB_URL = "mcq-test";
    }
}
